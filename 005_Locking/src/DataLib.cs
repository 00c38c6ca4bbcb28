using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using Locking.API;

namespace Locking
{
    /// <summary>
    /// Data helpers of the licence library: text and byte conversions, the wire encoding, the
    /// key/value store format and field checks.
    /// </summary>
    internal static class DataLib
    {
        /// <summary>
        /// Trims and drops control characters, so a value can never break the line layout of a
        /// request. Null gives "".
        /// </summary>
        public static string Clean(this string s) => s == null ? "" : new string(s.Where(c => !char.IsControl(c)).ToArray()).Trim();
        public static bool IsBlank(this string s) => string.IsNullOrWhiteSpace(s);
        public static bool IsOK(this ERR err) => err == ERR.OK;
        public static bool IsOK<T>(this Tuple<ERR, T> res) => res != null && res.Item1 == ERR.OK;
        public static bool IsErr<T>(this Tuple<ERR, T> res, ERR err) => res != null && res.Item1 == err;
        public static bool IsNullOrEmpty<T>(T[] arr) => arr == null || arr.Length == 0;
        public static bool StartsWithIC(this string s, string prefix) => s != null && s.StartsWith(prefix, StringComparison.OrdinalIgnoreCase);

        public static byte[] ToB(this string s) => s == null ? null : Encoding.UTF8.GetBytes(s);
        public static byte[] ToB(this int n) => BitConverter.GetBytes(n);
        public static string ToS(this byte[] data) => data == null ? null : Encoding.UTF8.GetString(data);
        public static int ToN(this byte[] data) => data?.Length >= 4 ? BitConverter.ToInt32(data, 0) : 0;
        public static long ToL(this byte[] data) => data?.Length >= 8 ? BitConverter.ToInt64(data, 0) : 0;

        /// <summary>
        /// Splits at \n, \r\n or \r. Blank lines are kept, since fields are read by position; a
        /// final line break adds no empty line. Null gives no lines.
        /// </summary>
        public static string[] ToLines(this string s)
        {
            var ls = new List<string>();
            if (s != null) using (var rd = new StringReader(s)) for (string l; (l = rd.ReadLine()) != null;) ls.Add(l);
            return ls.ToArray();
        }

        /// <summary>
        /// A serial is its letters and digits, 16 or 20 of them, in groups that may be parted by
        /// '-', ':' or spaces, for a product with an id.
        /// </summary>
        public static bool CheckSerial(this string serial, Product product)
        {
            if (product.ProductID <= 0 || serial.IsBlank()) return false;
            var s = serial.Clean();
            if (!s.All(c => char.IsLetterOrDigit(c) || c == '-' || c == ':' || c == ' ')) return false;
            int n = s.Count(char.IsLetterOrDigit);
            return n == 16 || n == 20;
        }

        /// <summary>
        /// Wire form of a message: one mode byte, then the data as is (mode 0) or gzip-compressed
        /// (any other mode). Null stays null.
        /// </summary>
        public static byte[] EncodeC(this byte[] data, int mode)
        {
            if (data == null) return null;
            using var mem = new MemoryStream();
            mem.WriteByte((byte)mode);
            if (mode == 0) mem.Write(data, 0, data.Length);
            else using (var zs = new GZipStream(mem, CompressionMode.Compress, true)) zs.Write(data, 0, data.Length);
            return mem.ToArray();
        }

        public static byte[] DecodeC(this byte[] data)
        {
            if (IsNullOrEmpty(data)) return data;
            if (data[0] == 0) return data.Skip(1).ToArray();
            using var zs = new GZipStream(new MemoryStream(data, 1, data.Length - 1), CompressionMode.Decompress);
            using var mem = new MemoryStream();
            zs.CopyTo(mem);
            return mem.ToArray();
        }

        /// <summary>
        /// 64-bit FNV-1a of the UTF-8 text: the same value in every run and on every machine
        /// (string.GetHashCode is not), as it names stored files.
        /// </summary>
        public static long GetLongHash(string s)
        {
            ulong h = 14695981039346656037UL;
            foreach (var b in Encoding.UTF8.GetBytes(s ?? "")) { h ^= b; h *= 1099511628211UL; }
            return (long)h;
        }

        /// <summary>
        /// Store format: the count, then each key and its value as invariant text (dates
        /// round-trip). Values come back as text; Cast turns them into the type asked for.
        /// </summary>
        public static byte[] Serialize(Dictionary<string, object> d)
        {
            using var mem = new MemoryStream();
            using (var w = new BinaryWriter(mem, Encoding.UTF8, true))
            {
                w.Write(d.Count);
                foreach (var kv in d) { w.Write(kv.Key); w.Write(kv.Value is DateTime dt ? dt.ToString("o") : Convert.ToString(kv.Value, CultureInfo.InvariantCulture) ?? ""); }
            }
            return mem.ToArray();
        }

        public static object Deserialize(byte[] data)
        {
            using var r = new BinaryReader(new MemoryStream(data), Encoding.UTF8);
            var d = new Dictionary<string, object>();
            for (int n = r.ReadInt32(); n > 0; n--) d[r.ReadString()] = r.ReadString();
            return d;
        }

        public static T Cast<T>(object obj, T def)
        {
            if (obj is T t) return t;
            if (obj == null) return def;
            try
            {
                var s = Convert.ToString(obj, CultureInfo.InvariantCulture);
                if (typeof(T).IsEnum) return (T)Enum.Parse(typeof(T), s);
                if (typeof(T) == typeof(DateTime)) return (T)(object)DateTime.Parse(s, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
                return (T)Convert.ChangeType(s, typeof(T), CultureInfo.InvariantCulture);
            }
            catch { return def; }
        }

        /// <summary>
        /// Writes an activation request for sending by hand. Failures are ignored: callers check
        /// that the file exists.
        /// </summary>
        public static void SaveRequest(this byte[] data, string path)
        {
            try { if (data != null) File.WriteAllBytes(path, data); } catch { }
        }

        /// <summary>
        /// Joins the values with sep; a value holding sep, qt or a line break is put in qt, with
        /// any qt inside doubled.
        /// </summary>
        public static string ToCSV(this object[] items, string sep = ",", string qt = "\"")
        {
            return string.Join(sep, items.Select(o =>
            {
                var s = Convert.ToString(o, CultureInfo.InvariantCulture) ?? "";
                return s.Contains(sep) || s.Contains(qt) || s.Contains('\n') ? qt + s.Replace(qt, qt + qt) + qt : s;
            }));
        }
    }

    /// <summary>
    /// The registry-held machine ID: its format version and GUID text ("" when there is none).
    /// </summary>
    internal struct IID
    {
        public int Version;
        public string ID;
        public IID(int version, string id) { Version = version; ID = id; }
        public bool OK => !string.IsNullOrEmpty(ID);
    }

    internal static class Extensions
    {
        /// <summary>
        /// A user name is required; an e-mail address may be left out, but one that is given must
        /// be well formed.
        /// </summary>
        public static bool CheckUser(string user, string email) => !user.IsBlank() && (email.IsBlank() || System.Net.Mail.MailAddress.TryCreate(email.Trim(), out _));
    }
}

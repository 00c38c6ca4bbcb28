/*
 * Client-side licensing: it asks a license service to activate, renew or release serials, verifies
 * the signed license files that come back, and enforces them locally or through a remote session
 * server. A machine fingerprint built from WMI hardware values and a per-serial installation ID
 * kept in the registry ties each license file to one machine. LocalLock reads a signed file,
 * matches the fingerprint against its machine list, then checks expiry and lease and may renew
 * online, after which GetLicense reads the file again. RemoteLock forwards every check to a server
 * through a session token that it starts lazily and restarts when the server rejects it.
 * Exceptions that are not LockException are kept in an in-memory list that RunEmailPopup can
 * compress and attach to a support mail.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Management;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using Microsoft.Win32;
using Locking;
using Locking.API;
using Locking.Net;

namespace Locking
{
    internal static class LUtil
    {
        /// <summary>
        /// Grace period in days: LeaseExpiry adds it to now, and CheckLease allows this many days
        /// past an expired lease before the license counts as failed.
        /// </summary>
        public const int LeasePeriod = 15; // days
        /// <summary>
        /// Zero point for the int timestamps made by DT2TS and read by TS2DT; an int of seconds
        /// from here reaches about 68 years ahead.
        /// </summary>
        static readonly DateTime Epoch = new DateTime(2016, 1, 1, 0, 0, 0);
        private static readonly int IDVersion = 2;
        /// <summary>
        /// Network time from the license service as a long; any failed call gives 0 instead of
        /// throwing.
        /// </summary>
        public static long TSNow { get { var res = Client.Perform(OP.TSNow, null); return res.IsOK() ? res.Item2.ToL() : 0; } }
        /// <summary>
        /// Today's date as a yyyyMMdd int, so later days always compare as larger numbers;
        /// LocalLock compares feature expiry stamps against it.
        /// </summary>
        public static int Today { get => System.DateTime.Now.DStamp(); }
        public static int LeaseExpiry { get => System.DateTime.Now.AddDays(LeasePeriod).DT2TS(); }
        /// <summary>
        /// DateTime.MinValue maps to 0, which lets an unset date compare below every real stamp;
        /// invariant culture keeps the digits independent of the user's locale.
        /// </summary>
        public static int DStamp(this DateTime dt) => (dt == DateTime.MinValue) ? 0 : int.TryParse(dt.ToString("yyyyMMdd", System.Globalization.CultureInfo.InvariantCulture), out int n) ? n : 0;
        /// <summary>
        /// Seconds since Epoch, truncated to int; a date before Epoch gives a negative value.
        /// </summary>
        public static int DT2TS(this DateTime dt) => (int)(dt - Epoch).TotalSeconds;
        /// <summary>
        /// Epoch has an unspecified kind, so ToLocalTime treats the sum as UTC and shifts it into
        /// the local zone; 0.TS2DT() therefore gives Epoch in local time.
        /// </summary>
        public static DateTime TS2DT(this int ts) => Epoch.AddSeconds(ts).ToLocalTime();

        /// <summary>
        /// Accepts exactly eight digits as yyyyMMdd, or the literal "0", which succeeds and leaves
        /// dt at MinValue; any other length fails. Digits that form no valid calendar date make the
        /// DateTime constructor throw rather than return false.
        /// </summary>
        public static bool ParseDate(this string ds, out DateTime dt)
        {
            dt = DateTime.MinValue;
            if (ds.Length != 8) return ds == "0";
            if (!int.TryParse(ds.Substring(0, 4), out int y)) return false;
            if (!int.TryParse(ds.Substring(4, 2), out int m)) return false;
            if (!int.TryParse(ds.Substring(6, 2), out int d)) return false;
            dt = new DateTime(y, m, d); return true;
        }

        public static bool Ping() => Client.Perform(OP.GetVersion).IsOK();
        public static bool Activate(byte[] data, LockFile file) => ProcessActivationResult(Client.Perform(OP.Activate, data), file);
        public static async Task<bool> ActivateAsync(byte[] data, LockFile file) => ProcessActivationResult(await Client.PerformAsync(OP.Activate, data), file);

        /// <summary>
        /// Turns a service reply into success or a LockException: no reply gives "Error 100", a
        /// transport failure gives "Error 104", and any other non-OK code is mapped through St with
        /// the server's text as the message. Only a verified file is written, so a bad signature
        /// throws before anything reaches disk.
        /// </summary>
        private static bool ProcessActivationResult(Tuple<ERR, byte[]> res, LockFile file)
        {
            if (res == null) throw new LockException(ELockError.CommunicationError, "Error 100");
            if (res.IsErr(ERR.Communication)) throw new LockException(ELockError.CommunicationError, "Error 104");
            if (!res.IsOK()) { string strErr = res.Item2.ToS(); throw new LockException(res.Item1.St(), strErr); }
            WriteLicenseFile(res, file);
            return true;
        }

        /// <summary>
        /// Remote variant: no file is involved; every check goes to the session server at url.
        /// </summary>
        internal static ILock GetLicense(LockUrl url, ELockSession session) => new RemoteLock(url, session);

        /// <summary>
        /// check starts at 1, so the file is normally read once. When LoadFrom reports
        /// LicenseUpdated, a lease renewal has just rewritten the file, so check becomes 2 and the
        /// loop reads and parses the new file a second time. validateOnly is forced on for that
        /// pass, which keeps CheckLease from renewing again.
        /// </summary>
        internal static ILock GetLicense(LockFile file, bool validateOnly = false)
        {
            int check = 1;
            LocalLock L = new LocalLock(file);
            for (int i = 0; i < check; i++)
            {
                byte[] data = file.Read();
                // A missing file is reported as a status on the returned lock, not thrown; callers
                // always get a LocalLock back.
                if (data == null) { L.Status = ELockError.MissingLicenseFile; return L; }
                try
                {
                    using var stm = new MemoryStream(data);
                    L.LoadFrom(stm, validateOnly);
                    if (L.Status == ELockError.LicenseUpdated)
                    {
                        check = 2;
                        validateOnly = true;
                    }
                }
                catch (LockException ex) { L.Status = ex.Error; }
                catch (Exception) { L.Status = ELockError.InvalidOrDamagedData; }
            }
            return L;
        }

        /// <summary>
        /// Builds the newline-separated activation request: request version, product, user, email,
        /// serial, fingerprint, installation ID and local file time, in the order the service
        /// expects.
        /// </summary>
        public static byte[] MakeLicenseRequest(int product, string user, string email, string serialno)
        {
            TimeSpan del = NetTime.Now(true) - DateTime.Now;
            // Refuses when network time is more than 48 hours ahead of the local clock, i.e. the
            // system clock has been set back.
            if (del.TotalHours > 48) throw new LockException(ELockError.SystemClockRegressed);
            var sb = new StringBuilder();
            sb.AppendLine(Client.ReqVersion(1));
            // Creates (or renews, if marked expired) the registry installation ID before
            // Fingerprint runs below, because the fingerprint embeds that ID; in the other order
            // the request would carry an empty or stale ID.
            IID srid = GetID(serialno, true, out _);
            sb.AppendLine(product.ToString());
            sb.AppendLine(Locking.DataLib.Clean(user));
            sb.AppendLine(Locking.DataLib.Clean(email));
            sb.AppendLine(Locking.DataLib.Clean(serialno));
            sb.AppendLine(Locking.DataLib.Clean(Fingerprint(serialno)));
            sb.AppendLine(srid.ID);
            sb.AppendLine(DateTime.Now.ToFileTime().ToString());
            return sb.ToString().ToB();
        }

        /// <summary>
        /// With sync true the body reaches no await, so the returned task is already complete and
        /// GetResult just unwraps the result or rethrows its LockException.
        /// </summary>
        public static bool Renew(string serialno, LockFile licfile) => Locking.LUtil.RenewOrRelease(serialno, licfile, true, false, null, true).GetAwaiter().GetResult();
        public static async Task<bool> RenewAsync(string serialno, LockFile licfile) => await Locking.LUtil.RenewOrRelease(serialno, licfile, true, false, null, false);
        public static bool Release(string serialno, LockFile licfile) => Locking.LUtil.RenewOrRelease(serialno, licfile, false, false, null, true).GetAwaiter().GetResult();
        public static async Task<bool> ReleaseAsync(string serialno, LockFile licfile) => await Locking.LUtil.RenewOrRelease(serialno, licfile, false, false, null, false);

        /// <summary>
        /// Shared path for renew (iRenew), online release and offline release (iOffline). The
        /// request carries version and serial, plus fingerprint and lease lines when online. On
        /// success the old license file is deleted; a renew writes the newly signed file, an online
        /// release removes the registry ID, and the stored lease state is reset either way.
        /// </summary>
        public static async Task<bool> RenewOrRelease(string serialno, LockFile licfile, bool iRenew, bool iOffline, Locking.API.Lock auth, bool sync = false)
        {
            StringBuilder reqdata = new StringBuilder();
            reqdata.AppendLine(Locking.Net.Client.ReqVersion(1));
            reqdata.AppendLine(Locking.DataLib.Clean(serialno));
            Tuple<ERR, byte[]> res = null;
            // Default message for unexpected failures; an ApplicationException's message replaces
            // it in the catch below.
            string strErr = "Error 104";
            try
            {
                bool admin = false;
                OP op = OP.Release;
                if (iRenew) op = OP.Renew;
                else if (!iOffline)
                {
                    // The machine-hive ID decides which hive gets marked and later cleared: if it
                    // exists, the release works on HKLM too.
                    var sid = GetID(serialno, false, out _, true);
                    if (sid.OK) admin = true;
                    // The local ID is marked expired before the server is contacted, so a release
                    // that fails halfway still leaves this machine unable to keep using the old
                    // ID; if marking fails the release stops with AuthorizationError.
                    bool ok = SetIDExpired(serialno, ref strErr, admin);
                    if (!ok) throw new LockException(ELockError.AuthorizationError);
                }
                if (!iOffline) reqdata.AppendSerialAuthentication(serialno);
                res = sync ? Locking.Net.Client.Perform(op, reqdata.ToString().ToB()) : (await Locking.Net.Client.PerformAsync(op, reqdata.ToString().ToB()));
                if (res == null) throw new LockException(ELockError.CommunicationError, "Error 100");
                if (!res.IsOK()) throw new LockException(res.Item1.St(), res.Item2.ToS());
                // Runs only after the server accepted the request, so a failed renew leaves the
                // existing file in place.
                licfile?.Delete();
                if (iRenew) WriteLicenseFile(res, licfile);
                else if (!iOffline) ReleaseID(serialno, admin);
                Stg.ResetLeaseRegistry(serialno);
                // Re-reads the freshly written file in validate-only mode; the returned lock is
                // discarded, but loading it goes through LoadFrom and Stg.UpdateLease with the new
                // file's lease values.
                if (iRenew) GetLicense(licfile, true);
                strErr = string.Empty;
                return true;
            }
            catch (LockException) { throw; }
            catch (Exception ex)
            {
                RecordError(ex);
                if (ex is System.ApplicationException aex) strErr = aex.Message;
                throw new LockException(ELockError.Unknown, strErr);
            }
        }

        /// <summary>
        /// Clears the local registry ID for a serial without contacting the service. The license
        /// file must exist, and is deleted only when some ID key was removed; the method returns
        /// true even when none was.
        /// </summary>
        public static bool ReleaseOffline(string serialno, string licfile)
        {
            try
            {
                if (!System.IO.File.Exists(licfile)) throw new LockException(ELockError.MissingLicenseFile);
                bool ok = ReleaseID(serialno);
                // A file that cannot be deleted is ignored, since the ID is already gone.
                if (ok) { try { System.IO.File.Delete(licfile); } catch { } }
                return true;
            }
            catch (LockException) { throw; }
            catch (Exception ex) { throw new LockException(ELockError.Unknown, ex.Message); }
        }

        /// <summary>
        /// Asks the service for the serial's current revision, authenticating with fingerprint and
        /// lease. The reply's second line is the revision; with fewer than two lines rv stays 0 and
        /// the result is still OK. Errors are returned as codes, never thrown.
        /// </summary>
        internal static ELockError GetLicenseRevision(string serialno, out int rv)
        {
            rv = 0;
            var sb = new StringBuilder();
            sb.AppendLine(Locking.Net.Client.ReqVersion(1));
            sb.AppendLine(serialno);
            try
            {
                sb.AppendSerialAuthentication(serialno);
                var tup = Client.Perform(OP.GetSerialTimestamp, sb.ToString().ToB());
                if (tup == null) return ELockError.CommunicationError;
                var res = tup.Item1.St();
                if (!res.OK()) return res;
                string[] data = tup.Item2.ToS().ToLines();
                // The first line is parsed and discarded; only the second is kept as rv.
                if (data.Length >= 2) { _ = int.TryParse(data[0], out _); _ = int.TryParse(data[1], out rv); }
                return ELockError.OK;
            }
            catch (LockException ex) { return ex.Error; }
            catch { return ELockError.Unknown; }
        }

        /// <summary>
        /// Starts exe with stdout redirected and no shell; the caller owns the returned Process and
        /// its disposal.
        /// </summary>
        public static Process RunApp(string exe, string args, bool showwindow, string workdir)
        {
            var startinfo = new ProcessStartInfo(exe, args) { CreateNoWindow = !showwindow, UseShellExecute = false };
            startinfo.RedirectStandardOutput = true;
            if (!Locking.DataLib.IsBlank(workdir)) startinfo.WorkingDirectory = workdir;
            var p = Process.Start(startinfo);
            p.OutputDataReceived += (_, _) => { };
            return p;
        }

        /// <summary>
        /// Opens a MAPI compose window addressed to emailid, optionally copying cc and attaching
        /// files. With iSendErrors, recorded errors are first written to errors.dat beside the
        /// application assembly and attached, and the in-memory list is then emptied so they are
        /// not sent twice.
        /// </summary>
        public static string RunEmailPopup(string emailid, string subject, string body, nint parentWinHandle, string cc = null, bool iSendErrors = false, params string[] attachments)
        {
            var mapi = new Locking.Net.MAPI();
            mapi.AddRecipientTo(emailid);
            if (cc != null) mapi.AddRecipientCC(cc);
            if (attachments?.Length > 0) { for (int i = 0; i < attachments.Length; i++) mapi.AddAttachment(attachments[i]); }
            if (iSendErrors && Errors.Count > 0)
            {
                var ass = Assembly.GetEntryAssembly();
                // The entry assembly can be null or have no location (for example when hosted or
                // loaded from memory), so calling and then executing assemblies are tried for a
                // directory to put errors.dat in.
                if (ass == null || string.IsNullOrEmpty(ass.Location)) ass = Assembly.GetCallingAssembly();
                if (ass == null || string.IsNullOrEmpty(ass.Location)) ass = Assembly.GetExecutingAssembly();
                string path = Path.Combine(Path.GetDirectoryName(ass.Location), "errors.dat");
                using (var fs = File.Open(path, FileMode.Create))
                {
                    // One uncompressed marker byte precedes the gzip data, the same leading-byte
                    // layout the license files use.
                    fs.WriteByte(1);
                    using (var xfs = new GZipStream(fs, CompressionMode.Compress))
                    {
                        using (var writer = new StreamWriter(xfs))
                        { int n = 0; Errors.ForEach(e => writer.WriteLine((++n).ToString() + ". " + e)); }
                    }
                }
                mapi.AddAttachment(path);
                Errors.Clear();
            }
            return mapi.SendMailPopup(subject, body, parentWinHandle);
        }

        /// <summary>
        /// Filled by RecordError, emptied only by RunEmailPopup; nothing else caps its size.
        /// </summary>
        private static List<string> Errors = [];

        /// <summary>
        /// License reply layout: one format byte equal to 1, a 256-byte RSA signature, then a gzip
        /// payload. The signature is checked with SHA-512 against the decompressed payload, but the
        /// whole reply, still compressed and signed, is what gets saved; LoadData reads that same
        /// layout back.
        /// </summary>
        private static void WriteLicenseFile(Tuple<ERR, byte[]> tup, LockFile outfile)
        {
            var rd = new MemoryStream(tup.Item2);
            // 260 bytes is the minimum sensible size: 1 format byte, 256 signature bytes and a few
            // bytes of gzip data.
            if (tup.Item2.Length < 260) throw new LockException(ELockError.ActivationError, "Error 101");
            if (rd.ReadByte() != 1) throw new LockException(ELockError.ActivationError, "Error 102");
            var sign = new byte[256]; rd.Read(sign, 0, sign.Length);
            byte[] data;
            using (var stm = new GZipStream(rd, CompressionMode.Decompress))
            {
                var ls = new List<byte>();
                while (true) { int b = stm.ReadByte(); if (b == -1) break; ls.Add((byte)b); }
                data = ls.ToArray();
            }
            var rsa = GetRSA();
            if (!rsa.VerifyData(data, SHA512.Create(), sign))
                throw new LockException(ELockError.ActivationError, "Error 103");
            // Write happens only after verification, so an unsigned or tampered reply never
            // replaces the file.
            outfile.Write(tup.Item2);
        }

        /// <summary>
        /// Adds the two authentication lines the service expects after the request body: this
        /// machine's fingerprint and the lease token held in Stg for the serial. LoadFrom calls
        /// Stg.UpdateLease with true after reading a file's lease, while this call passes false.
        /// </summary>
        private static void AppendSerialAuthentication(this StringBuilder sb, string serialno)
        {
            sb.AppendLine(Fingerprint(serialno));
            string lease = "";
            int expiry = 0;
            Stg.UpdateLease(serialno, ref lease, ref expiry, false);
            sb.AppendLine(lease);
        }

        /// <summary>
        /// Holds only a public modulus and exponent, so this provider can verify signatures but not
        /// create them.
        /// </summary>
        private static System.Security.Cryptography.RSACryptoServiceProvider GetRSA()
        {
            var rsa = new System.Security.Cryptography.RSACryptoServiceProvider();
            string xml = "<RSAKeyValue><Modulus>rQ4Kb1HuHTYlMBqGsbtvt6aLfHWk0wCjLl73Ermpo/TJFhYqvcSimhPMWVzpuGbEHtXRqYd5zvRnKMN982ruC2m1pJS16b3DL1XzBEvzoxJRZh2gtG9H2O3hNUjoZpsqiuS9MXnUhVbU1MvSpM23tlrymX+71N8a+DCP1b9YEuvhEO86TQUW9te1LKfVKAjT3pAcnHQCQNnYRi9RSLUT7r8Raymm3yRkusqsMnleNBhD3CsJi0FZRQovSwhQbbuOUkRclAflxP+C32XbKidLJzydn9Gr+RjWamZk9SZCWWAMlG6izdwdYl0AT0tG6zPe0pje6NDa2QvLJk3KlSXCuw==</Modulus><Exponent>AQAB</Exponent></RSAKeyValue>";
            rsa.FromXmlString(xml);
            return rsa;
        }

        private static string Fingerprint(string serial) => Fingerprint(serial, out _);

        /// <summary>
        /// The fingerprint must equal, character for character after Clean, one entry in a license
        /// file's machine list, so any change to this format makes every existing license report
        /// SignatureChanged. Board serial is preferred, with the BIOS value as fallback; the disk
        /// serial is added for version-2 IDs or when neither board nor BIOS gave a value, and
        /// version-2 fingerprints get a "V2:" style prefix.
        /// </summary>
        private static string Fingerprint(string serial, out bool iExpired)
        {
            string s0 = BaseBoard;
            if (string.IsNullOrEmpty(s0)) s0 = BIOS;
            // Also reports whether the ID is marked expired, which LoadFrom turns into IDExpired.
            IID iid = GetID(serial, false, out iExpired);
            string s = $"MBR=[{s0}] CPU=[{CPU}] ID=[{iid.ID}]";
            if (iid.Version >= 2 || string.IsNullOrWhiteSpace(s0)) s += $" HD=[{HardDisk}]";
            if (iid.Version >= 2) s = $"V{iid.Version}:{s}";
            return s.Clean();
        }

        private static string GetValue(string wClass, string property) => GetValues(wClass, property).FirstOrDefault();
        /// <summary>
        /// Runs a WMI query for a comma-separated property list and flattens the results: each
        /// object contributes one value per property in list order. With nullcheck false, null
        /// values become "" so positions stay aligned, which HardDisk relies on to read records in
        /// groups of three. The list is never empty; with no values it holds a single "".
        /// </summary>
        private static List<string> GetValues(string wClass, string property, bool nullcheck = true)
        {
            List<string> ret = [];
            var arr = property.Split(',').Select(x => x.Trim()).ToArray();
            using var searcher = new ManagementObjectSearcher($"SELECT {property} FROM {wClass}");
            using var coll = searcher.Get();
            foreach (var info in coll)
            {
                using (info)
                {
                    try
                    {
                        foreach (var prop in arr)
                        {
                            var obj = info[prop];
                            if (!nullcheck) ret.Add(obj?.ToString() ?? "");
                            else if (obj != null) ret.Add(obj.ToString());
                        }
                    }
                    catch { }
                }
            }
            if (ret.Count == 0) ret.Add("");
            return ret;
        }

        /// <summary>
        /// Picks one disk serial. With exactly one entry that serial is used; otherwise fixed disks
        /// with Status "OK" are preferred on the first pass, and any fixed disk with a serial is
        /// accepted on the second. For example, entries (S1, Removable Media, OK) and (S2, Fixed
        /// hard disk media, Degraded) pick nothing on pass 0 and S2 on pass 1.
        /// </summary>
        public static string HardDisk
        {
            get
            {
                string hd = "";
                var drives = GetValues("Win32_DiskDrive", "SerialNumber", false);
                // With nullcheck false a single entry can be "" (no disk, or a disk without a
                // serial); the fallbacks below then apply.
                if (drives.Count == 1) hd = drives[0];
                else
                {
                    var drvs = GetValues("Win32_DiskDrive", "SerialNumber,MediaType,Status", false);
                    for (int loop = 0; loop < 2; loop++)
                    {
                        for (int i = 0; i < drvs.Count; i += 3)
                        {
                            var sno = drvs[i];
                            var mt = drvs[i + 1].ToUpper();
                            var sts = drvs[i + 2].ToUpper().Trim();
                            if (!string.IsNullOrWhiteSpace(sno) && mt.Contains("FIXED") && (loop == 1 || sts == "OK")) { hd = sno; break; }
                        }
                        if (!string.IsNullOrWhiteSpace(hd)) break;
                    }
                }
                // Last resorts: the first non-null disk serial, then a serial from
                // Win32_PhysicalMedia.
                if (string.IsNullOrWhiteSpace(hd)) hd = GetValue("Win32_DiskDrive", "SerialNumber");
                if (string.IsNullOrWhiteSpace(hd)) hd = GetValue("Win32_PhysicalMedia", "SerialNumber");
                return hd;
            }
        }

        private static string BaseBoard => GetValue("Win32_BaseBoard", "SerialNumber");

        /// <summary>
        /// BIOS serial, falling back to the BIOS version string joined with its identification code
        /// when the serial is empty.
        /// </summary>
        private static string BIOS
        {
            get
            {
                string val = GetValue("Win32_BIOS", "SerialNumber");
                if (val == "") val = GetValue("Win32_BIOS", "SMBIOSBIOSVersion") + GetValue("Win32_BIOS", "IdentificationCode");
                if (val == "") val = GetValue("Win32_BIOS", "SerialNumber");
                return val;
            }
        }

        /// <summary>
        /// Prefers a unique CPU ID, then the processor ID, then a name-and-clock-speed string; the
        /// chosen value must stay stable, since it feeds the fingerprint.
        /// </summary>
        private static string CPU
        {
            get
            {
                string val = GetValue("Win32_Processor", "UniqueId");
                if (val == "") val = GetValue("Win32_Processor", "ProcessorId");
                if (val == "") val = GetValue("Win32_Processor", "Name") + ":" + GetValue("Win32_Processor", "MaxClockSpeed");
                if (val == "") val = GetValue("Win32_Processor", "Manufacturer") + ":" + GetValue("Win32_Processor", "MaxClockSpeed");
                return val;
            }
        }

        /// <summary>
        /// Any exception while marking becomes false, which RenewOrRelease turns into
        /// AuthorizationError.
        /// </summary>
        private static bool SetIDExpired(string serial, ref string msg, bool admin)
        {
            try { return MarkIDExpired(serial, ref msg, admin); } catch { }
            return false;
        }

        /// <summary>
        /// Marks the serial's ID expired by writing the current file time as the default value of
        /// its first-segment key; GetID treats a non-empty default there as expired. A missing key
        /// means no ID was ever created in that hive; any registry exception, usually missing
        /// rights on HKLM, gives "Admin rights denied".
        /// </summary>
        internal static bool MarkIDExpired(string serialno, ref string errmsg, bool machine)
        {
            var hive = machine ? RegistryHive.LocalMachine : RegistryHive.CurrentUser;
            bool ret = false;
            string subkey = @"Software\Microsoft\Win32_DBDriver\x86Binding\" + RegPath(serialno)[0];
            try
            {
                // An empty machine name opens the local registry; the 32-bit view keeps 32-bit and
                // 64-bit processes on the same keys.
                using (var root = RegistryKey.OpenRemoteBaseKey(hive, "", RegistryView.Registry32))
                {
                    var key = root.OpenSubKey(subkey, true);
                    if (key == null)
                    {
                        errmsg = "Invalid or incomplete installation";
                        return false;
                    }
                    using (key) key.SetValue("", DateTime.Now.ToFileTime().ToString());
                }
                ret = true;
            }
            catch { errmsg = "Admin rights denied"; }
            return ret;
        }

        /// <summary>
        /// Tries the machine and user hives first and falls back to the user hive alone if that
        /// removes nothing or throws.
        /// </summary>
        private static bool ReleaseID(string serial)
        {
            try { if (ReleaseID(serial, true)) return true; } catch { }
            return ReleaseID(serial, false);
        }

        /// <summary>
        /// Deletes the whole first-segment subtree, which holds both the expiry marker and the
        /// nested ID key. Failures in either hive are swallowed; the result is true when at least
        /// one deletion succeeded.
        /// </summary>
        private static bool ReleaseID(string serial, bool admin)
        {
            string subkey = @"Software\Microsoft\Win32_DBDriver\x86Binding\" + RegPath(serial)[0];
            bool ret = false;

            using (var hklm = RegistryKey.OpenRemoteBaseKey(RegistryHive.CurrentUser, "", RegistryView.Registry32))
            {
                try
                {
                    hklm.DeleteSubKeyTree(subkey);
                    ret = true;
                }
                catch { }
            }

            // With admin, the machine hive is cleared too; the result is true when either hive's ID
            // was removed.
            if (admin)
            {
                using (var hklm = RegistryKey.OpenRemoteBaseKey(RegistryHive.LocalMachine, "", RegistryView.Registry32))
                {
                    try
                    {
                        hklm.DeleteSubKeyTree(subkey);
                        ret = true;
                    }
                    catch { }
                }
            }
            return ret;
        }

        /// <summary>
        /// Looks in HKLM first and returns that ID when present; otherwise, or if HKLM throws (for
        /// instance when creation there is denied), the user hive is used.
        /// </summary>
        private static IID GetID(string serial, bool iCreateNew, out bool iExpired)
        {
            try { var x = GetID(serial, iCreateNew, out iExpired, true); if (x.OK) return x; }
            catch { }
            return GetID(serial, iCreateNew, out iExpired, false);
        }

        /// <summary>
        /// Registry layout per serial: the first RegPath segment is a marker key whose non-empty
        /// default value means expired, and the full segment path below it holds the ID as a Base64
        /// GUID in the default value plus its format version in "V". With iCreateNewRenew, a
        /// missing, blank or expired ID is replaced by a new GUID at the current IDVersion and the
        /// marker is cleared.
        /// </summary>
        private static IID GetID(string serial, bool iCreateNewRenew, out bool iExpired, bool machine)
        {
            int version = 1;
            var reghive = machine ? RegistryHive.LocalMachine : RegistryHive.CurrentUser;
            List<string> paths = RegPath(serial);
            object value = "";
            string basepath = @"Software\Microsoft\Win32_DBDriver\x86Binding\";
            string subkey = basepath + paths[0];
            string keyname = basepath + string.Join("\\", paths);
            using (var hklm = RegistryKey.OpenRemoteBaseKey(reghive, "", RegistryView.Registry32))
            {
                RegistryKey key = null;
                try { key = hklm.OpenSubKey(keyname); } catch { }
                if (key != null)
                {
                    value = key.GetValue("");
                    // A blank stored ID counts as missing, so the create branch below replaces it.
                    if (value != null && value.ToString().Trim().Length == 0) value = null;
                    string sValue = key.GetValue("V")?.ToString() ?? "";
                    if (!sValue.IsBlank())
                    {
                        version = Convert.FromBase64String(sValue).ToN();
                        // A stored version outside 1..IDVersion falls back to 1 rather than
                        // failing.
                        if (version <= 0 || version > IDVersion) version = 1;
                    }
                }
                iExpired = false;
                using (var subKey = hklm.OpenSubKey(subkey))
                {
                    // Without the marker key the ID is treated as absent even if the nested key
                    // exists.
                    if (subKey == null) value = null;
                    else using (subKey) iExpired = !string.IsNullOrEmpty(subKey.GetValue("", "")?.ToString() ?? "");
                }
                // An expired ID is discarded only when creating; plain lookups still return it,
                // with iExpired set.
                if (iExpired && iCreateNewRenew) value = null;
                if (iCreateNewRenew)
                {
                    if ((key == null) || (value == null))
                    {
                        version = IDVersion;
                        try
                        {
                            if (key != null) hklm.DeleteSubKey(keyname, false);
                            // CreateSubKey also creates the missing parent keys, so the marker key
                            // opened for writing below exists at that point.
                            key = hklm.CreateSubKey(keyname);
                            key.SetValue("", Convert.ToBase64String(Guid.NewGuid().ToByteArray()));
                            key.SetValue("V", Convert.ToBase64String(version.ToB()));
                            using var subKey = hklm.OpenSubKey(subkey, true);
                            // Resets the marker to empty, which is what GetID reads as not
                            // expired.
                            subKey.SetValue("", "");
                            iExpired = false;
                        }
                        catch { throw new LockException(ELockError.AuthorizationError, "Please run this application as system administrator to (re)activate licensing."); }
                    }
                }
                // Reads the value again, so a freshly created ID is returned; a missing ID yields
                // an empty string instead of a GUID.
                if (key != null) using (key) value = key.GetValue("");
                string s = (value == null) ? "" : new Guid(Convert.FromBase64String(value.ToString())).ToString();
                return new IID(version, s);
            }
        }

        /// <summary>
        /// Splits the uppercase Base64 of the serial into 10-character key names and drops a
        /// shorter tail; a 24-character encoding, for example, gives two segments and discards the
        /// last 4 characters. An empty or null serial throws InvalidSerial.
        /// </summary>
        private static List<string> RegPath(string serial)
        {
            if (string.IsNullOrEmpty(serial)) throw new LockException(ELockError.InvalidSerial);
            var paths = new List<string>();
            var s = Convert.ToBase64String(DataLib.ToB(serial)).ToUpper();
            int i = 0, len = 10;
            int n = s.Length / len;
            for (int j = 0; j < n; j++) { paths.Add(s.Substring(i, len)); i += len; }
            return paths;
        }

        /// <summary>
        /// Saves a readable entry for the support mail: exception type, message, first inner
        /// exception and up to 2048 characters of stack trace.
        /// </summary>
        private static void RecordError(Exception ex)
        {
            if (ex == null) return;
            var sb = new StringBuilder();
            sb.AppendLine("Exception: " + ex.GetType()?.ToString());
            sb.AppendLine("Msg: " + ex.Message);
            if (ex.InnerException != null) sb.AppendLine("Inner: " + ex.InnerException.GetType()?.ToString() + ", " + ex.InnerException.Message);
            string stack = ex.StackTrace;
            if (stack.Length > 2048) stack = stack.Substring(0, 2048);
            sb.AppendLine("Trace: " + stack);
            sb.AppendLine();
            Errors.Add(sb.ToString());
        }

        /// <summary>
        /// Maps service result codes to client error codes; both session failures become
        /// SessionError, and any code not listed becomes Unknown.
        /// </summary>
        internal static ELockError St(this ERR err)
        {
            return err switch
            {
                ERR.OK => ELockError.OK,
                ERR.IncorrectProduct => ELockError.InvalidProductName,
                ERR.InvalidSession => ELockError.SessionError,
                ERR.SessionExpired => ELockError.SessionError,
                ERR.ActivateLimitReached => ELockError.IDExpired,
                ERR.Communication => ELockError.ConnectionError,
                ERR.DBMissing => ELockError.MissingLicenseFile,
                ERR.InvalidSerialNo => ELockError.InvalidSerial,
                ERR.AuthorizationError => ELockError.AuthorizationError,
                ERR.IncorrectToolVersion => ELockError.UnsupportedClientVersion,
                ERR.UsedSerialNo => ELockError.UsedSerialNo,
                ERR.InvalidSignature => ELockError.SignatureChanged,
                ERR.RequestExpired => ELockError.ActivationRequestExpired,
                ERR.InvalidLeaseToken => ELockError.InvalidLicenseLease,
                ERR.SerialReleasedOrDeactivated => ELockError.SerialDeactivated,
                _ => ELockError.Unknown,
            };
        }

        /// <summary>
        /// Shared state of both lock kinds. Until a load or server reply sets them, Status is
        /// Unknown and Expiry is MinValue, which CheckExpiry treats as expired. The session methods
        /// succeed trivially here; RemoteLock overrides them.
        /// </summary>
        internal abstract class LockBase : ILock
        {
            public LockBase()
            {
                Status = ELockError.Unknown;
                Expiry = DateTime.MinValue;
                Version = 1;
            }

            public int ProductID { get; protected set; }
            public string ProductName { get; protected set; }
            public int ProductVersion { get; protected set; }
            public string Serial { get; protected set; }
            public DateTime Expiry { get; protected set; }
            public string Email { get; protected set; }
            public string User { get; protected set; }
            public string Pool { get; protected set; }
            public EFlags Flags { get; protected set; }
            public int Version { get; protected set; }
            public ELockError Status { get; set; }

            public virtual bool BeginSession() => true;
            public virtual ELockError CheckSession() => ELockError.OK;
            public virtual bool EndSession() => true;
            public abstract ELockError CheckProduct(int product, int version);
            public virtual bool Check(int product, int feature) => Check(product, feature, out _);
            public abstract bool Check(int product, int feature, out ulong caps);
            public abstract bool Take(int product, int feature);
            public abstract bool Release(int product, int feature);
            public abstract string GetData(string schema, string args);
        }

        /// <summary>
        /// License held in a verified local file. Products and Features are filled by LoadFrom;
        /// seat counts in Used live only in memory, and CheckSession watches the file for removal
        /// or replacement.
        /// </summary>
        internal class LocalLock : LockBase
        {
            internal List<Feature> Features = [];

            /// <summary>
            /// ID is the key used inside the file and referenced by Feature.ProductID; ProductID is
            /// the public product number that callers pass in.
            /// </summary>
            internal class Product
            {
                public int ID;
                public int ProductID;
                public string Name;
                public int MaxVersion;

                public override string ToString() => Name;
            }

            /// <summary>
            /// ProductID points at Product.ID, not at the public product number. Expiry is a
            /// yyyyMMdd stamp; 0 or below means none.
            /// </summary>
            internal class Feature
            {
                public int ID;
                public string Name;
                public ulong Caps;
                public int Available, ProductID, FeatureID;
                public int Used;
                internal int Expiry;

                public override string ToString() => Name;
            }

            /// <summary>
            /// Revision stamp of the file in Epoch seconds (format version 2 and up); compared
            /// against the service revision during lease checks and used by Permanent.
            /// </summary>
            public int TSModified;

            internal List<Product> Products = [];
            private readonly LockFile mFile;
            private DateTime mFileTime;
            private string Lease = null;
            private int LeaseExpiry = 0;
            /// <summary>
            /// Expiry exactly as the file states it; Expiry itself may be shortened by the lease
            /// grace period and is restored from this value.
            /// </summary>
            private DateTime? mOrgExpiry = null;

            public LocalLock(LockFile file)
            {
                mFile = file;
                mFileTime = file.GetWriteTime();
            }

            /// <summary>
            /// Permanent needs a known modification stamp, no Leased flag, and an expiry more than
            /// 9999 days after that stamp.
            /// </summary>
            public bool Permanent => TSModified <= 0 ? false : !Flags.HasFlag(EFlags.Leased) && (Expiry - TSModified.TS2DT()).TotalDays > 9999;
            public string UsageSummary
            {
                get
                {
                    string fmt = "{0,-20} {1,-20} {2,-8} {3,-8}";
                    // A fifth, Expiry column is shown only when some feature with seats has an
                    // expiry; the header always passes five values, and a four-column format
                    // ignores the extra one.
                    if (Features.Any(x => x.Expiry > 0 && x.Available > 0)) fmt = "{0,-16} {1,-16} {2,-6} {3,-6} {4,-8}";
                    var sb = new StringBuilder();
                    sb.AppendFormat(fmt, "Feature", "Product", "Seats", "Used", "Expiry").AppendLine();
                    sb.AppendFormat("".PadLeft(65, '='));
                    sb.AppendLine();
                    foreach (var F in Features.OrderBy(x => x.ProductID).ThenBy(x => x.Name))
                    {
                        // Features with 0 or 9999 seats and unnamed features are left out of the
                        // table.
                        if (F.Available == 0 || F.Available == 9999) continue;
                        if (F.Name == "") continue;
                        var P = Products.First(p => p.ID == F.ProductID);
                        string sExpiry = F.Expiry > 0 && F.Available > 0 ? F.Expiry.ToString() : "";
                        sb.AppendFormat(fmt, F.Name, P.Name, F.Available, F.Used, sExpiry);
                        sb.AppendLine();
                    }
                    return sb.ToString();
                }
            }

            /// <summary>
            /// An unknown product is reported as UnsupportedProductVersion too. The version limit
            /// applies only when both version and MaxVersion are positive, and LoadFrom sets
            /// MaxVersion only on the license's main product.
            /// </summary>
            public override ELockError CheckProduct(int product, int version)
            {
                ELockError state = ELockError.OK;
                var ret = Products.FirstOrDefault(x => x.ProductID == product);
                if (ret == null || version > 0 && ret.MaxVersion > 0 && ret.MaxVersion < version) state = ELockError.UnsupportedProductVersion;
                return state;
            }

            public override bool Check(int product, int feature, out ulong caps) => Check(product, feature, out caps, out _);
            /// <summary>
            /// caps and alloted are reported whenever the feature exists, even when the check then
            /// fails; the check passes only if the feature is not expired and a seat is free.
            /// </summary>
            internal bool Check(int product, int feature, out ulong caps, out int alloted)
            {
                caps = 0; alloted = 0;
                if (Find(product, feature, out var P, out var F))
                {
                    alloted = F.Available;
                    caps = F.Caps;
                    if (IsExpired(F)) return false;
                    return F.Used < F.Available;
                }
                return false;
            }

            public override bool Take(int product, int feature) => Take(product, feature, out _);
            /// <summary>
            /// Takes a seat in memory by raising Used; nothing is written back to the file.
            /// </summary>
            internal bool Take(int product, int feature, out int alloted)
            {
                alloted = 0;
                if (!Find(product, feature, out var P, out var F)) return false;
                alloted = F.Available;
                if (F.Used >= F.Available || IsExpired(F)) return false;
                ++F.Used;
                return true;
            }
            private bool IsExpired(Feature F)
            {
                // Stamps of 0 and below and 99999 never expire. Otherwise the feature fails only
                // once Today exceeds the stamp plus one as an integer, so the stamped day and the
                // following day still pass.
                return F.Expiry <= 0 || F.Expiry == 99999 ? false : LUtil.Today > F.Expiry + 1;
            }

            public override bool Release(int product, int feature)
            {
                if (!Find(product, feature, out var P, out var F)) return false;
                // Used never drops below zero; releasing a feature with no seats taken returns
                // false.
                if (F.Used <= 0) return false;
                --F.Used; return true;
            }

            /// <summary>
            /// Rechecks a running license. Deactivated or signature-changed states stay as they
            /// are. A removed file is reported at once. An unchanged non-permanent file past its
            /// original expiry is reported without re-reading; otherwise the file is reloaded in
            /// validate-only mode and its status adopted when the serial matches.
            /// </summary>
            public override ELockError CheckSession()
            {
                bool isLicenseUpdated = false;
                try
                {
                    if (NeedsRestart) return Status;
                    if (!mFile.Exists) return Status = ELockError.LicenseRemoved;
                    if (!Permanent && mFileTime == mFile.GetWriteTime() && mOrgExpiry != null && NetTime.Now(!Permanent).Date > mOrgExpiry.Value) return Status = ELockError.SerialExpired;
                    if (LUtil.GetLicense(mFile, true) is not LocalLock l) return Status = ELockError.LicenseUnreadable;
                    if (Serial == l.Serial)
                    {
                        // A changed write time means the file was rewritten (for example by a
                        // renewal), so lease and revision data are taken from the fresh read.
                        if (mFileTime != l.mFileTime)
                        {
                            Lease = l.Lease;
                            LeaseExpiry = l.LeaseExpiry;
                            mOrgExpiry = l.mOrgExpiry;
                            TSModified = l.TSModified;
                            mFileTime = l.mFileTime;
                        }
                        // l's Expiry can differ from its stated expiry after its own lease check
                        // shortened it, so a difference here is adopted and flagged so finally
                        // does not undo it.
                        if (mOrgExpiry != l.Expiry) { Expiry = l.Expiry; isLicenseUpdated = true; }
                        return Status = l.Status;
                    }
                }
                catch (LockException ex) { return Status = ex.Error; }
                catch { }
                finally
                {
                    // On success the stated expiry is restored unless it was just updated. On
                    // failure, an expiry that would still pass is forced back to Epoch, so callers
                    // reading Expiry also see the license as ended.
                    if (this.Status.OK())
                    {
                        if (mOrgExpiry != null && !isLicenseUpdated) Expiry = mOrgExpiry.Value;
                    }
                    else
                    {
                        if (CheckExpiry().OK()) Expiry = 0.TS2DT();
                    }
                }
                return Status;
            }
            private bool NeedsRestart => Status == ELockError.SerialDeactivated || Status == ELockError.SignatureChanged;

            /// <summary>
            /// Reports license data as sections, each opened by a "[NAME]" line, a CSV header and
            /// CSV rows using single quotes, with a blank line after each. Schema names are
            /// comma-separated and case-insensitive; unknown names are skipped. Status 0 is printed
            /// as "OK".
            /// </summary>
            public override string GetData(string schema = "", string args = "")
            {
                if (schema.IsBlank()) schema = "Basic,Products,Features";
                string[] schemas = schema.Split(',').Select(x => x.Trim().ToUpper()).ToArray();
                var lines = new List<string>();
                foreach (string s in schemas)
                {
                    switch (s)
                    {
                        case "BASIC":
                            lines.Add("[" + s + "]");
                            string f = Flags == EFlags.None ? "" : Flags.ToString().ToLower().Replace(" ", "").Replace(',', '|');
                            lines.Add("Serial,Expiry,Flags,User,Email,Product,ProductVersion,Status");
                            string stat = (int)this.Status == 0 ? "OK" : this.Status.ToString();
                            lines.Add(new object[] { Serial, Expiry.DStamp(), f, User, Email, ProductName, ProductVersion, stat }.ToCSV(sep: ",", qt: "'"));
                            lines.Add("");
                            break;
                        case "PRODUCTS":
                            lines.Add("[" + s + "]");
                            lines.Add("ID,Name,MaxVersion");
                            lines.AddRange(Products.Select(p => $"{p.ProductID},{p.Name},{p.MaxVersion}"));
                            lines.Add("");
                            break;
                        case "FEATURES":
                            lines.Add("[" + s + "]");
                            lines.Add("ID,Name,ProductID,Seats,Used,Expiry,Caps");
                            // Lists features with their public product number and skips 9999-seat
                            // and unnamed entries, like UsageSummary.
                            foreach (var F in Features.OrderBy(x => x.ProductID).ThenBy(x => x.FeatureID))
                            {
                                if (F.Available == 9999) continue;
                                if (F.Name == "") continue;
                                var P = Products.First(p => p.ID == F.ProductID);
                                if (P == null) continue;
                                string exp = F.Expiry > 0 ? F.Expiry.ToString() : "";
                                lines.Add(new object[] { F.FeatureID, F.Name, P.ProductID, F.Available, F.Used, exp, F.Caps }.ToCSV(sep: ",", qt: "'"));
                            }
                            lines.Add("");
                            break;
                    }
                }
                return string.Join("\n", lines);
            }

            /// <summary>
            /// Product numbers below 1 and negative feature numbers never match. The public number
            /// finds the Product, whose internal ID then selects the Feature.
            /// </summary>
            private bool Find(int product, int feature, out Product P, out Feature F)
            {
                F = null;
                P = null;
                if (product <= 0) return false;
                if (feature < 0) return false;
                P = Products.FirstOrDefault(x => x.ProductID == product);
                if (P == null) return false;
                int pid = P.ID;
                F = Features.FirstOrDefault(x => x.ProductID == pid && x.FeatureID == feature);
                return F != null;
            }

            /// <summary>
            /// Verifies and parses a license file. Line layout: format version, product, serial,
            /// flags, expiry (yyyyMMdd, "0" or blank), pool, product version, modification stamp
            /// from version 2, then counted product triples, counted seven-line feature records and
            /// counted machine records. The machine record whose first line equals this machine's
            /// fingerprint supplies user, email and, for version-2 leased files, last check, lease
            /// token and lease expiry. Expiry and lease are checked only when every earlier step
            /// passed.
            /// </summary>
            internal void LoadFrom(Stream stm, bool validateOnly)
            {
                byte[] data;
                Status = LoadData(stm, out data);
                if ((int)Status != 0) return;
                // A second pass (after a lease renewal) reads the new file's entries, not the old ones.
                Products.Clear(); Features.Clear();

                string[] lines = data.ToS().ToLines();
                // Parsing past this point assumes a complete file; a missing or non-numeric line
                // throws, and GetLicense turns that into InvalidOrDamagedData.
                if (lines == null || lines.Length < 4 || !int.TryParse(lines[0], out int version)) { Status = ELockError.UnsupportedDBVersion; return; }
                int idx = 1;
                ProductID = int.Parse(lines[idx++]);
                Serial = lines[idx++];
                _ = int.TryParse(lines[idx++], out int flags);
                Flags = (EFlags)flags;
                string slc = lines[idx++];
                Pool = lines[idx++];
                _ = int.TryParse(lines[idx++], out int pver);
                ProductVersion = pver;
                if (version > 1) int.TryParse(lines[idx++], out TSModified);
                if (!string.IsNullOrWhiteSpace(slc)) { if (!slc.ParseDate(out DateTime d)) { Status = ELockError.InvalidOrDamagedData; return; } mOrgExpiry = Expiry = d; }
                int n = int.Parse(lines[idx++]);
                for (int i = 0; i < n; i++)
                {
                    var P = new Product() { ID = int.Parse(lines[idx++]), Name = lines[idx++], ProductID = int.Parse(lines[idx++]) };
                    if (P.ID == ProductID) { ProductName = P.Name; P.MaxVersion = ProductVersion; }
                    Products.Add(P);
                }
                n = int.Parse(lines[idx++]);
                for (int i = 0; i < n; i++)
                {
                    var F = new Feature() { ID = int.Parse(lines[idx++]), Name = lines[idx++], ProductID = int.Parse(lines[idx++]), FeatureID = int.Parse(lines[idx++]), Available = int.Parse(lines[idx++]) };
                    F.Caps = ulong.Parse(lines[idx++]);
                    int.TryParse(lines[idx++], out F.Expiry);
                    Features.Add(F);
                }
                // The ID expiry flag is recorded here, but the match below can still override it
                // with SignatureChanged.
                string fp = LUtil.Fingerprint(Serial, out bool isExpired);
                if (isExpired) Status = ELockError.IDExpired;
                bool found = false;
                n = int.Parse(lines[idx++]);
                for (int i = 0; i < n; i++)
                {
                    if (lines[idx++] == fp)
                    {
                        User = lines[idx++];
                        Email = lines[idx++];
                        if (version >= 2 && Flags.HasFlag(EFlags.Leased))
                        {
                            _ = int.TryParse(lines[idx++], out int lastchecked);
                            Lease = lines[idx++];
                            int.TryParse(lines[idx++], out LeaseExpiry);
                            Stg.UpdateLease(Serial, ref Lease, ref LeaseExpiry, true);
                        }
                        found = true;
                    }
                    else idx += (version >= 2 && Flags.HasFlag(EFlags.Leased)) ? 5 : 2;
                }
                if (!found) Status = ELockError.SignatureChanged;
                else if (this.Status == ELockError.Unknown) this.Status = ELockError.OK;

                if (this.Status.OK()) Status = CheckExpiry();
                if (this.Status.OK()) Status = CheckLease(validateOnly);
            }

            private ELockError CheckExpiry()
            {
                // Compares dates only, so the license remains valid through its whole expiry day.
                var now = NetTime.Now(!this.Permanent).Date;
                if (now > Expiry) return ELockError.SerialExpired;
                return ELockError.OK;
            }

            /// <summary>
            /// Manages leased licenses. Within seven days of lease expiry the license is renewed
            /// online. Earlier, when the check interval allows, the service revision is compared
            /// with TSModified and a difference also triggers renewal. A successful renewal returns
            /// LicenseUpdated so GetLicense reloads the file. Connection failures are ignored, and
            /// after the lease ends the license stays usable for LeasePeriod days.
            /// </summary>
            private ELockError CheckLease(bool validateOnly)
            {
                bool IsCommunicationError(ELockError err) => err == ELockError.ConnectionError || err == ELockError.CommunicationError || err == ELockError.Unknown;

                if (!Flags.HasFlag(EFlags.Leased)) return ELockError.OK;

                var now = NetTime.Now(!Permanent);
                // Begins from the stated expiry, so a grace limit from an earlier check does not
                // pile up.
                if (mOrgExpiry.HasValue) Expiry = mOrgExpiry.Value;
                bool check = false;
                var dtLease = LeaseExpiry.TS2DT().Date;
                ELockError state = ELockError.OK;
                DateTime? dtExpiry;
                try
                {
                    var checkInterval = Stg.IsLeaseCheckIntervalOK(Serial, out int lastChecked);
                    var dtFrom = dtLease.AddDays(-7);
                    // Inside the window a full load always renews, while a validate-only load
                    // renews only once the check interval has passed.
                    if (dtFrom <= now.Date) check = !validateOnly || checkInterval;
                    if (!check)
                    {
                        // Before the window, the service is asked during validate-only loads or
                        // when no check was ever recorded, and only once the interval has passed.
                        if (validateOnly || lastChecked == 0)
                        {
                            if (checkInterval)
                            {
                                Stg.UpdateLastLeaseCheck(Serial);
                                state = LUtil.GetLicenseRevision(Serial, out int rv);
                                // A revision that differs from the file's stamp means the server
                                // holds a newer license, so the file is renewed.
                                if (rv > 0) check = rv != TSModified;
                                // Being offline is not treated as a license failure; only real
                                // refusals from the service are stored and returned.
                                if (IsCommunicationError(state)) state = ELockError.OK;
                                Stg.SetLastError(Serial, state);
                                if (!state.OK()) return state;
                            }
                        }
                        else
                        {
                            // Between checks, the error stored by the last check is reused; a
                            // stored failure forces renewal.
                            state = Stg.GetLastError(Serial);
                            if (!state.OK()) check = true;
                        }
                    }
                    if (!check)
                    {
                        if (dtFrom > now.Date) return state;
                    }
                    else
                    {
                        // The check time is recorded before renewing, so a failing renewal is not
                        // retried at once.
                        Stg.UpdateLastLeaseCheck(Serial);
                        if (LUtil.Renew(Serial, LockFile))
                        {
                            Stg.SetLastError(Serial, ELockError.OK);
                            return ELockError.LicenseUpdated;
                        }
                    }
                }
                catch (LockException ex) { if (!IsCommunicationError(ex.Error)) state = ex.Error; }
                catch { }

                // With no error and an unexpired lease the license passes; only an expired lease
                // goes on to the grace calculation.
                if (state.OK())
                {
                    if (dtLease > now.Date) return ELockError.OK;
                    dtLease = LeaseExpiry.TS2DT().Date;
                    if (dtLease > now.Date) return ELockError.OK;
                }
                if (state != ELockError.OK) return state;

                // The license may run LeasePeriod days past the lease; for example, a lease that
                // ended 3 days ago still leaves 12 days, and Expiry is pulled back to that end if
                // it is earlier.
                dtExpiry = dtLease.AddDays(LUtil.LeasePeriod);
                if (dtExpiry < Expiry) Expiry = dtExpiry.Value;
                state = CheckExpiry();
                if (state.OK()) return ELockError.OK;
                else return ELockError.LicLeaseCheckFailed;
            }

            internal LockFile LockFile => mFile;

            /// <summary>
            /// Reads the layout WriteLicenseFile saves: format byte 1, 256-byte signature, gzip
            /// payload. A wrong first byte gives UnsupportedDBVersion and a failed SHA-512
            /// signature check gives InvalidOrDamagedData.
            /// </summary>
            private static ELockError LoadData(Stream stm, out byte[] data)
            {
                data = null;
                if (stm.ReadByte() != 1) return ELockError.UnsupportedDBVersion;
                var sign = new byte[256]; stm.Read(sign, 0, sign.Length);
                using (var xstm = new GZipStream(stm, CompressionMode.Decompress))
                {
                    using (var mem = new MemoryStream()) { xstm.CopyTo(mem); mem.Position = 0; data = mem.ToArray(); }
                }
                if (!GetRSA().VerifyData(data, System.Security.Cryptography.SHA512.Create(), sign)) return ELockError.InvalidOrDamagedData;
                return ELockError.OK;
            }
        }

        /// <summary>
        /// License served by a remote session server. Each call sends a request with the session
        /// token and returns the server's code and text. Explicit sessions keep the session reply
        /// and the license details in Stg stores, so a later process with the same store name can
        /// resume them.
        /// </summary>
        internal class RemoteLock : LockBase
        {
            public RemoteLock(LockUrl url, ELockSession session)
            {
                mUrl = url;
                mSessionType = session;
                var ass = System.Reflection.Assembly.GetEntryAssembly();
                string st = System.Environment.GetEnvironmentVariable("AegisLockInstance");
                if (st == null) st = "";
                // The store name hashes the target URL, entry assembly name and path, and an
                // instance environment variable, so different applications or instances do not
                // share cached sessions.
                StoreName = "Cache" + DataLib.GetLongHash(string.Join("|", mUrl.Target, ass.FullName, ass.Location, st)).ToString();
                // Cached details fill the product, serial and user fields, but Status and Expiry
                // are reset right after, so they stay Unknown and MinValue until the server
                // answers CheckProduct.
                if (session == ELockSession.Explicit) LoadFromCache();
                this.Status = ELockError.Unknown;
                Expiry = DateTime.MinValue;
            }

            public override bool BeginSession() => DataLib.IsOK(Do(OP.BeginSession).Item1);
            public override ELockError CheckSession() => Do(OP.QuerySession).Item1.St();
            public override bool EndSession() => DataLib.IsOK(Do(OP.EndSession).Item1);

            public override ELockError CheckProduct(int product, int version)
            {
                // On success the details are cached under StoreName_1 and loaded; a license
                // without the Floating flag has IncorrectLicenseType combined into the result.
                // Status changes only on failure, so on success the status from the server's
                // details is returned.
                var res = Do(OP.CheckProduct, product, version);
                if (res == null) return (Status = ELockError.ConnectionError);
                ELockError state = ELockError.OK;
                if (res.Item1 != ERR.OK) state = res.Item1.St();
                else
                {
                    Stg.Save(StoreName + "_1", res.Item2.ToB());
                    LoadDetails(res.Item2);
                    if (!Flags.HasFlag(EFlags.Floating)) state |= ELockError.IncorrectLicenseType;
                }
                if (state != ELockError.OK) Status = state;
                return Status;
            }

            public override bool Check(int product, int feature, out ulong caps)
            {
                caps = 0;
                var tup = Do(OP.CheckFeature, product, feature);
                if (tup == null) return false;
                // ERR.False is a refusal that still carries the capability bits in its first line.
                if (tup.Item1 == ERR.OK || tup.Item1 == ERR.False) ulong.TryParse(tup.Item2.ToLines()[0], out caps);
                return tup.Item1 == ERR.OK;
            }

            public override bool Take(int product, int feature)
            {
                var tup = Do(OP.TakeFeature, product, feature);
                if (tup == null || tup.Item1 != ERR.OK) return false;
                return true;
            }

            public override bool Release(int product, int feature)
            {
                var tup = Do(OP.ReleaseFeature, product, feature);
                if (tup == null || tup.Item1 != ERR.OK) return false;
                return true;
            }

            public override string GetData(string schema = "", string args = "")
            {
                var tup = Do(OP.GetData, schema, args);
                if (tup == null || tup.Item1 != ERR.OK) return "";
                return tup.Item2;
            }
            /// <summary>
            /// The setter also puts the token in the process environment, where child processes
            /// started afterwards inherit it.
            /// </summary>
            private string Token
            {
                get => mToken;
                set
                {
                    mToken = value;
                    Environment.SetEnvironmentVariable("AegisSessionID", mToken, EnvironmentVariableTarget.Process);
                }
            }

            /// <summary>
            /// Marks the lock as ConnectionError whenever the transport fails, for every operation.
            /// </summary>
            private Tuple<ERR, string> Do(OP op, params object[] msgs)
            {
                var res = Do(op, false, msgs);
                if (res.IsErr(ERR.Communication)) Status = ELockError.ConnectionError;
                return res;
            }

            /// <summary>
            /// Request lines: request version, token, the client ID and OS version for BeginSession
            /// only, then each argument as text, with null as an empty line. A missing token is
            /// loaded from the explicit-session store or obtained by starting a session first. A
            /// rejected or expired session is restarted once and the call retried with iRecursing
            /// set, which stops further retries.
            /// </summary>
            private Tuple<ERR, string> Do(OP op, bool iRecursing, object[] msgs)
            {
                Locking.Net.IPC.SetLocalUrl(mUrl);
                var sb = new StringBuilder();
                sb.AppendLine(Locking.Net.Client.ReqVersion(1));
                if (Token == null)
                {
                    if (mSessionType == ELockSession.Explicit)
                    {
                        var data = Stg.Load(StoreName).ToS().ToLines();
                        if (data.Length > 2) Token = data[2];
                    }
                    // Begin and Query are excluded, since starting a session for them would
                    // recurse or change the session being queried.
                    if (Locking.DataLib.IsBlank(Token) && op != OP.BeginSession && op != OP.QuerySession) { Do(OP.BeginSession, false, []); }
                }
                sb.AppendLine(Token);
                if (op == OP.BeginSession)
                {
                    string clientid = System.Environment.UserName;
                    if (!string.IsNullOrEmpty(System.Environment.UserDomainName)) clientid += "@" + System.Environment.UserDomainName;
                    // Builds "U@D" from user U and domain D, prefixed "M\" when machine name M
                    // differs from the domain: U, D, M give "M\U@D", and U with domain equal to M
                    // gives "U@M".
                    if (!string.IsNullOrEmpty(System.Environment.MachineName)) if (!string.Equals(System.Environment.UserDomainName, System.Environment.MachineName)) clientid = System.Environment.MachineName + @"\" + clientid;
                    sb.AppendLine(clientid);
                    sb.AppendLine(System.Environment.OSVersion.ToString());
                }
                foreach (var msg in msgs) sb.AppendLine(msg?.ToString() ?? "");
                var tup = Locking.Net.Client.Perform(op, sb.ToString().ToB());
                var ret = Tuple.Create<ERR, string>(tup.Item1, tup.Item2.ToS());
                // After a transport failure the token and stored session are left as they were, so
                // a later call can try again with them.
                if (tup.IsErr(ERR.Communication)) return ret;
                if (op == OP.BeginSession)
                {
                    // The old token is dropped even if the new session fails, so the next call
                    // starts over instead of reusing it.
                    Token = null;
                    if (tup.IsOK())
                    {
                        if (mSessionType == ELockSession.Explicit) Stg.Save(StoreName, tup.Item2);
                        var data = tup.Item2.ToS().ToLines();
                        // The token is the third line of the session reply, the same position read
                        // from the store above.
                        if (data.Length > 2) Token = data[2];
                    }
                }
                else if (op == OP.EndSession)
                {
                    Token = null;
                    if (tup.IsOK() && mSessionType == ELockSession.Explicit) Stg.Save(StoreName, null);
                }
                else if (!iRecursing && op != OP.QuerySession)
                {
                    if (tup.IsErr(ERR.InvalidSession) || tup.IsErr(ERR.SessionExpired))
                    {
                        if (Do(OP.BeginSession, false, []).IsOK()) return Do(op, true, msgs);
                    }
                }
                return ret;
            }

            /// <summary>
            /// Parses server details: version, product number, product name, serial, user, email,
            /// flags, expiry (yyyyMMdd or blank), status code, and a product version when at least
            /// ten lines exist. A non-numeric first line leaves every field unchanged; a malformed
            /// expiry stops with InvalidOrDamagedData.
            /// </summary>
            private void LoadDetails(string strDetails)
            {
                string[] lines = strDetails.ToLines();
                if (Locking.DataLib.IsNullOrEmpty(lines)) return;
                int n = 0;
                if (!int.TryParse(lines[n++], out int version)) return;
                ProductID = int.Parse(lines[n++]);
                ProductName = lines[n++];
                Serial = lines[n++];
                User = lines[n++];
                Email = lines[n++];
                int.TryParse(lines[n++], out int flags);
                Flags = (EFlags)flags;
                string slc = lines[n++];
                if (!string.IsNullOrWhiteSpace(slc))
                {
                    if (slc.Length != 8) { Status = ELockError.InvalidOrDamagedData; return; }
                    // Expiry is set to the start of the next day, so the license holds through the
                    // whole stated day.
                    Expiry = new DateTime(int.Parse(slc.Substring(0, 4)), int.Parse(slc.Substring(4, 2)), int.Parse(slc.Substring(6, 2))).Add(TimeSpan.FromDays(1));
                }
                if (int.TryParse(lines[n++], out int stat)) Status = (ELockError)stat;
                if (lines.Length >= 10) { if (int.TryParse(lines[n++], out int pver)) ProductVersion = pver; }
            }

            private void LoadFromCache()
            {
                // A missing or unreadable cache is ignored; the lock then fills its details from
                // the first CheckProduct.
                try { var data = Stg.Load(StoreName + "_1"); string strLicDetails = null; if (!Locking.DataLib.IsNullOrEmpty(data)) { if (!string.IsNullOrEmpty(strLicDetails = DataLib.ToS(data))) { LoadDetails(strLicDetails); } } }
                catch { }
            }

            private ELockSession mSessionType;
            /// <summary>
            /// Base name for the Stg stores: the session reply is kept under this name and the
            /// license details under it with "_1" added.
            /// </summary>
            private string StoreName;
            private string mToken;
            private LockUrl mUrl;
        }
    }
}

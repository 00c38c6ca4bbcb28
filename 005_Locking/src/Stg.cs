/*
 * Stores small key/value dictionaries as encrypted files in isolated storage, with one store for
 * the current user and one for the machine. The public Get/Set/Load/Save calls use the user store.
 * Lease, error and check-time data for each serial go to a machine-store file whose name is
 * derived from the serial. Set changes the cached dictionary and then rewrites the whole file.
 * GetRegistry keeps one dictionary per scope in static arrays, guarded by a per-scope lock, and
 * reloads it when the file name or its last write time changes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.IsolatedStorage;
using System.Security.Cryptography;

namespace Locking
{

    internal static class Stg
    {
        const string LastSerialState = nameof(LastSerialState);
        /// <summary>
        /// The largest gap between DT2TS timestamps that IsLeaseCheckIntervalOK accepts before it
        /// reports that another check is due.
        /// </summary>
        const int HALF_DAY = 21600;
        const string LastLeaseCheckTS = nameof(LastLeaseCheckTS);
        /// <summary>
        /// Stream number that SerialToFilename mixes into every lease file name, so lease data has
        /// its own file per serial.
        /// </summary>
        const int LEASE = 1;
        const string DEF_REG = "1D61439F0EA161";

        /// <summary>
        /// Reads the user-scope DEF_REG file and returns def when the key is absent or cannot be
        /// cast.
        /// </summary>
        public static T Get<T>(string key, T def)
        {
            return Get<T>(key, def, EScope.User, DEF_REG);
        }

        public static byte[] Load(string location)
        {
            using var db = GetStore(EScope.User);
            return Load(location, db);
        }

        public static bool Save(string location, byte[] data)
        {
            using var db = GetStore(EScope.User);
            return Save(location, data, db);
        }



        public static void Set(string key, object val)
        {
            Set(key, val, EScope.User, DEF_REG);
        }

        /// <summary>
        /// Each serial's last lock status lives in its machine-scope lease file; a serial with no
        /// stored status reads as OK.
        /// </summary>
        internal static Locking.API.ELockError GetLastError(string serial)
        {
            string r = SerialToFilename(serial, LEASE);
            return Get<Locking.API.ELockError>(LastSerialState, Locking.API.ELockError.OK, EScope.Machine, r);
        }

        internal static void SetLastError(string serial, Locking.API.ELockError s)
        {
            string r = SerialToFilename(serial, LEASE);
            Set(LastSerialState, s, EScope.Machine, r);
        }

        /// <summary>
        /// Once nonzero, this cached value is used instead of reading the file, for whichever
        /// serial is asked about.
        /// </summary>
        static int sLastLeaseCheck = 0; //cached
        internal static bool IsLeaseCheckIntervalOK(string serial, out int tsLast)
        {
            string r = SerialToFilename(serial, LEASE);
            int ts = LUtil.DT2TS(DateTime.Now);
            tsLast = sLastLeaseCheck > 0 ? sLastLeaseCheck : Get<int>(LastLeaseCheckTS, sLastLeaseCheck, EScope.Machine, r);
            // The stored time is later than now, for example after the clock moved back, so the
            // check counts as due and now is recorded as the new base.
            if (ts < tsLast)
            {
                tsLast = 0;
                sLastLeaseCheck = ts;
                UpdateLastLeaseCheck(serial);
                return true;
            }

            // With last = 1000, a call at 1000 + HALF_DAY returns false; a call one unit later
            // returns true.
            return ts - tsLast > HALF_DAY;
        }

        internal static void UpdateLastLeaseCheck(string serial)
        {
            int ts = LUtil.DT2TS(DateTime.Now);
            string r = SerialToFilename(serial, LEASE);
            // The assignment updates the static cache and the stored value in one step.
            Set(LastLeaseCheckTS, sLastLeaseCheck = ts, EScope.Machine, r);
        }

        public static void ResetLeaseRegistry(string serialno)
        {
            string r = SerialToFilename(serialno, LEASE);
            var sc = EScope.Machine;

            using var db = GetStore(sc);

            try
            {
                // Deleting the file is the first choice; the catch below runs only when the delete
                // throws.
                if (db.FileExists(r))
                {
                    db.DeleteFile(r);
                }
            }
            catch
            {
                // Clearing d also empties the dictionary cached in sRegistry, because it is the
                // same object, so the Version entry goes too; the empty dictionary is then written
                // with up to ten attempts and no pause between them.
                Dictionary<string, object> d = GetRegistry(sc, r);
                d.Clear();
                for (int i=0; i<10; ++i)
                {
                    try
                    {
                        Save(r, DataLib.Serialize(d), db);
                        sRegistry[(int)sc] = Tuple.Create(db.GetLastWriteTime(r).Ticks, d);
                        break;
                    }
                    catch
                    {
                    }
                }
            }
        }
        
        /// <summary>
        /// When onlyset is true, or the new expiry is later than the stored one, both values are
        /// stored; otherwise the ref arguments are overwritten from storage. Example: stored 500,
        /// passed 400 → expiry becomes 500 and lease becomes the stored lease.
        /// </summary>
        public static void UpdateLease(string serial, ref string lease, ref int expiry, bool onlyset)
        {
            string a = "LeaseExpiryKey";
            string b = "Lease";
            string r = SerialToFilename(serial, LEASE);

            // The default is the caller's expiry, so with no stored value exp equals expiry;
            // unless onlyset is true, nothing is written and both arguments come back unchanged.
            var exp = Get<int>(a, expiry, EScope.Machine, r);
            if (onlyset || expiry > exp)
            {
                exp = expiry;
                Set(b, lease, EScope.Machine, r);
                Set(a, exp, EScope.Machine, r);
            }
            else
            {
                expiry = exp;
                lease = Get<string>(b, lease, EScope.Machine, r);
            }
        }

        private static T Get<T>(string key, T def, EScope scope, string regname)
        {
            Dictionary<string, object> dict = GetRegistry(scope, regname);
            // A missing key gives def; a present value goes through DataLib.Cast, which also
            // receives def.
            if (dict?.TryGetValue(key, out object value) == true)
            {
                return DataLib.Cast<T>(value, def);
            }

            return def;
        }

        private static void Set(string key, object val, EScope scope, string regname)
        {
            // GetRegistry takes this same lock again inside, which Monitor allows on the same
            // thread.
            lock (_sRegSync[(int)scope])
            {
                regname ??= DEF_REG;
                Dictionary<string, object> d = GetRegistry(scope, regname);
                d[key] = val;

                using var db = GetStore(scope);
                for (int i=0; i<10; ++i)
                {
                    try
                    {
                        Save(regname, DataLib.Serialize(d), db);
                        // Tagging the cache with the new write time lets the next GetRegistry
                        // reuse this dictionary instead of reloading the file it just wrote.
                        sRegistry[(int)scope] = Tuple.Create(db.GetLastWriteTime(regname).Ticks, d);
                        break;
                    }
                    catch
                    {
                        System.Threading.Thread.Sleep(10);
                    }
                }
            }
        }

        private static string SerialToFilename(string serial, int stream)
        {
            // The file name depends only on the serial and the stream number, passed through
            // DataLib.GetLongHash and written as the decimal absolute value.
            string x = $"{serial}.{stream}";
            return Math.Abs(DataLib.GetLongHash(x)).ToString();
        }

        //gotta cache these, last write time is fast
        static readonly Tuple<long, Dictionary<string, object>>[] sRegistry = new Tuple<long, Dictionary<string, object>>[2];
        static readonly string[] sRegName = new string[2];
        static readonly object[] _sRegSync = new object[2] { new object(), new object() };
        /// <summary>
        /// Only one dictionary is cached per scope, tagged with its file name and last write time.
        /// It is reused for that same file when its write time matches the tag or is zero;
        /// otherwise the requested file is read, or a fresh dictionary made when it cannot be.
        /// </summary>
        private static Dictionary<string, object> GetRegistry(EScope scope, string name)
        {
            int iscope = (int)scope;
            lock (_sRegSync[iscope])
            {
                using var db = GetStore(scope);
                long lw = db.GetLastWriteTime(name).Ticks;
                // Asking for a different file name in the same scope drops the cached dictionary,
                // so alternating between two files reloads each time.
                if (sRegistry[iscope]?.Item2 is not null && sRegName[iscope] == name)
                {
                    if ((sRegistry[iscope].Item1 == lw) || (lw == 0))
                    {
                        return sRegistry[iscope].Item2;
                    }
                }
                sRegistry[iscope] = null;
                sRegName[iscope] = name;

                for (int i = 0; i < 10; ++i)
                {
                    try
                    {
                        byte[] b = Load(name, db);
                        // A null result from Load (file missing, empty or unreadable) ends the
                        // loop without caching anything.
                        if (b is not null)
                        {
                            sRegistry[iscope] = Tuple.Create(lw, DataLib.Deserialize(b) as Dictionary<string, object>);
                        }

                        break;
                    }
                    catch
                    {
                        System.Threading.Thread.Sleep(10);
                    }
                }

                // Falls back to a new dictionary holding only Version = 1, tagged with the current
                // write time.
                if (sRegistry[iscope]?.Item2 is null)
                {
                    sRegistry[iscope] = Tuple.Create(lw, new Dictionary<string, object>
                    {
                        ["Version"] = 1,
                    });
                }
                return sRegistry[iscope].Item2;
            }
        }

        private static bool Save(string location, byte[] data, IsolatedStorageFile db)
        {
            for (int i = 0; i < 10; ++i)
            {
                try
                {
                    IsolatedStorageFileStream f;
                    // A null payload means delete the file.
                    if (data is null && db.FileExists(location))
                    {
                        db.DeleteFile(location);
                        return true;
                    }

                    // FileMode.Create truncates any existing content, and FileShare.ReadWrite lets
                    // other readers keep the file open.
                    f = db.OpenFile(location, FileMode.Create, FileAccess.Write, FileShare.ReadWrite);
                    if (f is null)
                    {
                        return false;
                    }

                    using (f)
                    {
                        // Encryption uses the machine scope, so any account on the same machine
                        // can decrypt it in Load.
                        data = ProtectedData.Protect(data, null, DataProtectionScope.LocalMachine);
                        f.Write(data, 0, data.Length);
                    }

                    return true;
                }
                catch
                {
                    System.Threading.Thread.Sleep(10);
                }
            }

            return false;
        }

        private static byte[] Load(string location, IsolatedStorageFile db)
        {
            // Returns null when the file does not exist, is empty, or cannot be read within ten
            // attempts.
            if (!db.FileExists(location))
            {
                return null;
            }

            for (int i = 0; i < 10; ++i)
            {
                try
                {
                    IsolatedStorageFileStream f = db.OpenFile(location, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                    if (f is not null)
                    {
                        using (f)
                        {
                            using var mem = new MemoryStream();
                            f.CopyTo(mem);
                            if (mem.Length > 0)
                            {
                                byte[] data = mem.ToArray();
                                if (!DataLib.IsNullOrEmpty(data))
                                {
                                    return ProtectedData.Unprotect(data, null, DataProtectionScope.LocalMachine);
                                }
                            }
                        }
                    }
                    else
                    {
                        return null;
                    }
                }
                catch
                {
                    System.Threading.Thread.Sleep(10);
                    continue;
                }

                // A pass that threw no exception stops the retries even if it found no data.
                break;
            }

            return null;
        }

        private static IsolatedStorageFile GetStore(EScope scope)
        {
            // Machine scope maps to the assembly's machine store; every other value maps to the
            // user store.
            return (scope == EScope.Machine) ? IsolatedStorageFile.GetMachineStoreForAssembly() : IsolatedStorageFile.GetUserStoreForAssembly();
        }

        enum EScope
        {
            User,
            Machine
        }



    }
}

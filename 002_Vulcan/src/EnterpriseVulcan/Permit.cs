using System;
using System.Threading.Tasks;
using Locking;
using Locking.API;

namespace EnterpriseVulcan
{
    /// <summary>
    /// Why the console has no valid licence; the console shows it through its translations.
    /// </summary>
    public enum EPermitError
    {
        NoError,
        /// <summary>No licence file (or no licence source): activation is offered.</summary>
        NoPermit,
        Expired,
        /// <summary>Damaged or unreadable licence, wrong product or version, bad serial or user.</summary>
        Invalid,
        /// <summary>The licence was activated on another machine.</summary>
        OtherMachine,
        /// <summary>The serial was released or deactivated.</summary>
        Released,
        NoConnection,
        Failed,
    }

    /// <summary>
    /// Licensed features of the console (feature ids of the Vulcan product in the licence).
    /// </summary>
    public enum EFeature
    {
        Simulator = 1,
    }

    /// <summary>
    /// Shared helpers of the licence assembly; the console imports the class, it has no members yet.
    /// </summary>
    public static class CommonUtils
    {
    }

    /// <summary>
    /// The console's licence (product EProducts.Vulcan), read and managed through Locking: a lock
    /// file activated on this machine, or a floating licence held by a licence server.
    /// </summary>
    public static class Permit
    {
        static readonly Product sProduct = new Product((int)EProducts.Vulcan, "Vulcan");
        static string sFile, sUrl;
        static Lock sLock;

        static Lock L => sLock ??= new Lock(sProduct);

        /// <summary>
        /// The lock file; setting it makes the licence a file licence read from there.
        /// </summary>
        public static string VulcanFile
        {
            get => sFile;
            set { sFile = value; sUrl = null; Lock.InitSession(new LockFile(value)); sLock = null; }
        }

        /// <summary>
        /// The licence server as "host" or "host:port"; setting it makes the licence floating.
        /// </summary>
        public static string VulcanUrl
        {
            get => sUrl;
            set
            {
                sUrl = value; sFile = null;
                int i = value.LastIndexOf(':');
                Lock.InitSession(i > 0 && int.TryParse(value.Substring(i + 1), out int port) ? new LockUrl(value.Substring(0, i).Trim(), port) : new LockUrl(value.Trim()));
                sLock = null;
            }
        }

        public static EPermitError Status => ToPermitError(L.Status);
        public static bool IsValid => Status == EPermitError.NoError;
        /// <summary>Null while no licence was read.</summary>
        public static string SerialKey => L.Serial;
        /// <summary>DateTime.MinValue while no licence was read.</summary>
        public static DateTime ExpiryDate => L.Expiry;
        public static string LicensedTo => L.User;
        public static bool IsFloating => Lock.IsFloating;
        /// <summary>
        /// Why the last Register or Update failed; NoError when it did not, or failed outside the
        /// licence library.
        /// </summary>
        public static EPermitError LastError { get; private set; }

        /// <summary>
        /// A feature counts only while the licence itself is valid.
        /// </summary>
        public static bool IsFeatureValid(EFeature feature) => IsValid && L.Check((int)feature);

        /// <summary>
        /// Activates the serial for this machine with the licence server and writes the lock file.
        /// Errors are thrown (LockException) after LastError is set.
        /// </summary>
        public static bool Register(string registeredTo, string serial)
        {
            LastError = EPermitError.NoError;
            try
            {
                sLock = Lock.Register(sProduct, serial, registeredTo, "");
                return sLock.IsOK();
            }
            catch (LockException ex) { LastError = ToPermitError(ex.Error); throw; }
        }

        /// <summary>
        /// Releases the licence from this machine (release true) or renews it. Errors are thrown
        /// (LockException) after LastError is set.
        /// </summary>
        public static async Task<bool> Update(bool release)
        {
            LastError = EPermitError.NoError;
            try
            {
                bool ok = await Lock.UpdateAsync(SerialKey, sFile == null ? null : new LockFile(sFile), !release);
                sLock = null;
                return ok;
            }
            catch (LockException ex) { LastError = ToPermitError(ex.Error); throw; }
        }

        static EPermitError ToPermitError(ELockError err) => err switch
        {
            ELockError.OK => EPermitError.NoError,
            ELockError.MissingLicenseFile or ELockError.LibraryNotInitialized or ELockError.LicenseRemoved => EPermitError.NoPermit,
            ELockError.SerialExpired or ELockError.LicenseLeaseExpired or ELockError.LicLeaseCheckFailed => EPermitError.Expired,
            ELockError.InvalidOrDamagedData or ELockError.UnsupportedDBVersion or ELockError.LicenseUnreadable or ELockError.UnsupportedProductVersion
                or ELockError.InvalidProductName or ELockError.InvalidSerial or ELockError.InvalidUserDetails or ELockError.IncorrectLicenseType
                or ELockError.InvalidLicenseOperation or ELockError.InvalidLicenseLease => EPermitError.Invalid,
            ELockError.SignatureChanged or ELockError.IDExpired or ELockError.UsedSerialNo => EPermitError.OtherMachine,
            ELockError.SerialDeactivated => EPermitError.Released,
            ELockError.ConnectionError or ELockError.CommunicationError or ELockError.SessionError => EPermitError.NoConnection,
            _ => EPermitError.Failed,
        };
    }
}

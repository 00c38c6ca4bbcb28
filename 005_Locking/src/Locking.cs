/*
 * Declares the product and pool numbers, the internal error and operation codes, and the ILock
 * interface that the public Lock class wraps. Lock keeps one process-wide source and session mode,
 * set by InitSession. Each instance resolves its ILock lazily on first use of License, choosing a
 * floating server license for a LockUrl source or a local license for a LockFile. Beginning,
 * validating and ending sessions all go through one static lock, and a static flag lets the
 * process start a floating session only once. Lib adds extension helpers, and the partial Lock
 * adds registration, renewal and release wrappers that turn unexpected exceptions into
 * LockException.
 */
using Locking.API;
using Locking.Net;
using Locking.UI;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace Locking
{
    /// <summary>
    /// Members without a value count up from the one before: MCAMAddin is 101, FluxPost 501,
    /// MCAMPost 1001, AcmeTools 2001 and AcmePost 2002.
    /// </summary>
    public enum EProducts
    {
        None = 0,
        Aegis = 1,
        AegisPermit = 2,
        LicensePool = 3,

        MetaCAM = 100,
        MCAMAddin,
        RA = 200,

        Enterprise = 300,
        Flux = 500,
        FluxPost,

        Praxis = 1000,
        MCAMPost,
        
        Acme = 2000,
        AcmeTools,
        AcmePost,

        Vulcan = 2100

    }
    public enum EPool
    {
        IMM = 1,
        USMM = 2,
        FAS = 3,
        VALDANO=4,
    }

    #region Dll interface
    /// <summary>
    /// Internal numeric result codes; OK is 0 and the rest run from 1 to 22.
    /// </summary>
    internal enum ERR
    {
        OK = 0,
        False = 1,
        AuthorizationError = 2,
        InvalidArgs = 3,
        InvalidSerialNo = 4,
        UsedSerialNo = 5,
        ActivateLimitReached = 6,
        ServerBusy = 7,
        Internal = 8,
        IncorrectProduct = 9,
        IncorrectToolVersion = 10,
        InvalidSignature = 11,
        DBMissing = 12,
        Fail = 13,
        Communication = 14,
        InvalidSession = 15,
        SessionExpired = 16,
        SessionDenied = 17,
        UnsupportedOp = 18,
        IncorrectSystemtime=19,
        RequestExpired = 20,
        InvalidLeaseToken = 21,
        SerialReleasedOrDeactivated = 22

    }
    /// <summary>
    /// Unnumbered members count up from the previous value: Release is 0x03EA, UpdateProduct
    /// 0x03EC, CheckFeature 0x2712, EndSession 0x2717 and ResetSession 0x2719.
    /// </summary>
    internal enum OP
    {
        // Common
        GetVersion = 0,
        TSNow = 0x01,
        TSLastSchemaUpdate=0x02, 

        // Full 
        Activate = 0x03E9,
        Release,
        Renew,
        UpdateProduct,
        GetSerialTimestamp,


        // Run time
        CheckProduct = 0x2711,
        CheckFeature,
        TakeFeature,
        ReleaseFeature,
        BeginSession,
        QuerySession,
        EndSession,

        GetData,
        ResetSession,
    }
    /// <summary>
    /// The license backend that Lock forwards to; Check returns whether a feature is allowed and
    /// also outputs the capability bits.
    /// </summary>
    internal interface ILock
    {   
        bool BeginSession();
        ELockError CheckProduct(int product, int version);
        bool Check(int product, int feature, out UInt64 caps);
        ELockError CheckSession();
        bool EndSession();
        string GetData(string schema, string args);
        bool Release(int product, int feature);
        bool Take(int product, int feature);

        int ProductID { get; }
        string ProductName { get; }
        int ProductVersion { get; }

        ELockError Status { get; }
        DateTime Expiry { get; }

        string Serial { get; }
        string Email { get; }
        string User { get; }
        EFlags Flags { get; }
        int Version { get; }

        string Pool { get; }

    }
    #endregion
}

namespace Locking.API
{
    #region Locking.API Surface      
    
    #region SubTypes
    /// <summary>
    /// Floating makes a license from a local file count as the wrong type when the Lock requires a
    /// local one, and Leased drives Lock.IsLeased.
    /// </summary>
    [Flags]
    public enum EFlags
    {
        None = 0x00,
        Floating = 0x04,
        Leased = 0x08,
    }

    /// <summary>
    /// Unknown is -1 and OK is 0, so the "&lt;= 0" test in Lock.BeginSession treats both as not
    /// failed; every later member is positive.
    /// </summary>
    public enum ELockError
    {
        Unknown = -1,
        OK = 0,
        False,
        SerialExpired,
        IDExpired,
        SignatureChanged,
        UnsupportedDBVersion,
        UsedSerialNo,
        InvalidOrDamagedData,
        UnsupportedProductVersion,
        ConnectionError,
        CommunicationError,
        
        SessionError,
        InvalidProductName,
        InvalidSerial,
        InvalidUserDetails,

        LibraryNotInitialized,
        MissingLicenseFile,
        InvalidLicenseOperation,
        ActivationError,

        AuthorizationError,

        UnsupportedClientVersion,
        IncorrectLicenseType,

        ActivationRequestExpired,
        SystemClockRegressed,
        InvalidLicenseLease,
        LicenseUpdated,
        SerialDeactivated,
        LicenseLeaseExpired,
        LicenseRemoved,
        LicenseUnreadable,
        LicLeaseCheckFailed
    }
    /// <summary>
    /// Auto hooks process exit and validates the session on a timer; Explicit turns off both and
    /// the automatic BeginSession; Metalock keeps validating but never ends the process on failure.
    /// </summary>
    public enum ELockSession
    {
        Auto = 0,
        Explicit,
        Metalock
    }



    #endregion


    

    public partial class Lock
    {
        #region Data members
        // -- Data -------------------
        static internal ELockSession LockSession = ELockSession.Auto;
        /// <summary>
        /// Process-wide source set by InitSession; while it is null, the first License access on
        /// any instance throws.
        /// </summary>
        [DebuggerBrowsable( DebuggerBrowsableState.Never )]
        static private ILockSrc LockSource = null;

        /// <summary>
        /// Set once the validation timer is scheduled, so it is never scheduled twice for an
        /// instance.
        /// </summary>
        private bool mSessionValidationEnabled;
        /// <summary>
        /// While true, a local license flagged Floating is rejected with IncorrectLicenseType; it
        /// is cleared for metalock files and for floating sources.
        /// </summary>
        private bool mEnsureLocal = true;

        /// <summary>
        /// Status override: LibraryNotInitialized until License is resolved, reset to OK there, and
        /// later set by the product check or a license-type mismatch; any nonzero value replaces
        /// the license's own status.
        /// </summary>
        [DebuggerBrowsable( DebuggerBrowsableState.Never )]
        private ELockError mStatus;

        /// <summary>
        /// Cached backend; once set, License returns it even if InitSession later changes the
        /// source.
        /// </summary>
        [DebuggerBrowsable( DebuggerBrowsableState.Never )]
        private ILock mLicense;

        /// <summary>
        /// Makes BeginSession do its work only once for each instance.
        /// </summary>
        [DebuggerBrowsable( DebuggerBrowsableState.Never )]
        private bool miSessionBound;
        /// <summary>
        /// Shared by all instances, so only one floating session is started in the process until
        /// EndSession clears it.
        /// </summary>
        [DebuggerBrowsable( DebuggerBrowsableState.Never )]
        private static bool siSessionStarted = false;

        /// <summary>
        /// Points to the instance that last read License.
        /// </summary>
        [DebuggerBrowsable( DebuggerBrowsableState.Never )]
        static internal Lock Current { get; private set; }

        [DebuggerBrowsable( DebuggerBrowsableState.Never )]
        internal ILockSrc Src;

        /// <summary>
        /// A single static lock for all instances; Monitor locks are reentrant, so License calling
        /// BeginSession inside an already locked BeginSession does not deadlock.
        /// </summary>
        static readonly object _sync = new object();
        #endregion

        #region Constructor        
        /// <summary>
        /// Touches no license; Status reports LibraryNotInitialized until the first License access
        /// resolves the backend.
        /// </summary>
        public Lock( Product product )
        {
            Product = product;

            if( MetalockLicense )
            {
                mEnsureLocal = false;
            }
            mStatus = ELockError.LibraryNotInitialized; 
                        
        }

        /// <summary>
        /// Wraps an existing backend, so mStatus stays at its default of OK and the product carries
        /// no version; a local lock also exposes its file as Src.
        /// </summary>
        internal Lock( ILock src )
        {
            Product = new Product(src.ProductID, src.ProductName); 
            mLicense = src;
            if( src is LUtil.LocalLock ll)
            {
                Src = ll.LockFile;   
            }
        }
        #endregion

        #region Operations        

        /// <summary>
        /// Starts the shared floating session if needed and, in Auto mode, hooks exit and
        /// validation. The product check then runs only when neither status has already failed.
        /// </summary>
        public void BeginSession()
        {
            lock( _sync )
            {
                if( miSessionBound )
                {
                    return;
                }

                if( !siSessionStarted && IsFloating )
                {
                    siSessionStarted = License.BeginSession();
                }

                if( LockSession == ELockSession.Auto )
                {
                    AppDomain.CurrentDomain.ProcessExit += CurrentDomain_ProcessExit;
                    AppDomain.CurrentDomain.DomainUnload += CurrentDomain_ProcessExit;
                    
                    EnableSessionValidation();
                }

                if( mStatus <= 0 && License.Status <= 0 )
                {
                    // The result is stored in mStatus, so a product or version mismatch overrides
                    // every later Status read.
                    mStatus = License.CheckProduct(Product.ProductID, Product.Version );
                }

                miSessionBound = true;
            }            
        }

        /// <summary>
        /// A handler returns whether to end the session and exit; with no handler the process
        /// exits, and with several handlers the last one's result decides.
        /// </summary>
        public static event Func<ELockError, bool> SessionExpired;

        bool CanValidateSession => LockSession != ELockSession.Explicit;

        /// <summary>
        /// Scheduling happens only when the license is OK or the mode is Metalock, so a failed
        /// license is not polled.
        /// </summary>
        private void EnableSessionValidation()
        {
            lock( _sync )
            {
                if( mSessionValidationEnabled )
                {
                    return;
                }
                if( ( License.Status == ELockError.OK ) || ( LockSession == ELockSession.Metalock ) )
                {                    
                    mSessionValidationEnabled = true;
                    UI.ActAfter.Delay(ValidateSession, 30, int.MaxValue);
                }
            }
        }

        /// <summary>
        /// Reschedules itself in finally, so once started it repeats until EndSession cancels it.
        /// The early returns come before the try, so they stop the chain. A failed check outside
        /// Metalock ends the session and exits with -1 unless a handler returns false.
        /// </summary>
        private void ValidateSession()
        {
            if( !CanValidateSession )
            {
                return;
            }
            if( !mSessionValidationEnabled )
            {
                return;
            }
            try
            {
                var ret = DoCheckSession();
                if( ret != ELockError.OK && LockSession != ELockSession.Metalock )
                {
                    bool reset = SessionExpired?.Invoke( ret ) ?? true;
                    if( reset )
                    {
                        EndSession();
                        Environment.Exit(-1);
                    }
                }
            }
            finally
            {
                UI.ActAfter.Delay( ValidateSession, 30, int.MaxValue );
            }
        }

        /// <summary>
        /// A product of 0 means this lock's own product ID.
        /// </summary>
        private int PID( int pid )
        {
            return ( pid != 0 ) ? pid : Product.ProductID;
        }

        /// <summary>
        /// Caches a true result from the name checks below and from any Status read where mStatus
        /// was 0.
        /// </summary>
        static private bool sAegisLicensed = false;
        static readonly string[] sTMMApps = new string[]{ "Prax", "Flux", "PEngine", "PMonitor", "PelbeRex", "Vulcan", "FNester" };
        /// <summary>
        /// First compares the main module's file name without extension against the list, ignoring
        /// case; for example, "Flux.exe" gives "Flux", which matches. Otherwise it tests the
        /// calling assembly's name for the "Prax." prefix. Any exception leaves the cached value as
        /// the result.
        /// </summary>
        public static bool IsAegisLicensed()
        {
            try
            {
                if( sAegisLicensed )
                {
                    return true;
                }
                // Since we are in the c# context the calling assembly may not
                // be the real app. So check base exe
                var fn = Process.GetCurrentProcess().MainModule?.FileName;
                string appname = "";
                if( !fn.IsBlank() )
                {
                    appname = Path.GetFileNameWithoutExtension( fn );
                    sAegisLicensed = sTMMApps.Contains( appname, StringComparer.OrdinalIgnoreCase );
                    if( sAegisLicensed )
                    {
                        return true;
                    }
                }

                appname = System.Reflection.Assembly.GetCallingAssembly()?.GetName().Name;               
                sAegisLicensed = appname.StartsWithIC( "Prax." );

             } 
            catch
            {
            }
            return sAegisLicensed;
        }

        private void CurrentDomain_ProcessExit(object sender, EventArgs e)
        {
            EndSession();
        }

        public bool CheckSession()
        {
            return DoCheckSession() == ELockError.OK;
        }

        /// <summary>
        /// A LockException becomes its own error code and any other exception becomes Unknown, so
        /// callers always get a status.
        /// </summary>
        ELockError DoCheckSession( )
        {
            lock( _sync )
            {
                try
                {
                    return License.CheckSession();
                }
                catch( LockException ex )
                {
                    return ex.Error;
                }
                catch
                {
                    return ELockError.Unknown;
                }
            }
        }

        /// <summary>
        /// Always cancels validation. Outside Explicit mode it unhooks the exit handlers and
        /// returns early unless a floating session was started, so local Auto sessions never reach
        /// License.EndSession. Explicit mode always ends the backend session.
        /// </summary>
        public void EndSession()
        {
            lock( _sync )
            {
                UI.ActAfter.Cancel( ValidateSession );
                if( LockSession != ELockSession.Explicit )
                {
                    AppDomain.CurrentDomain.ProcessExit -= CurrentDomain_ProcessExit;
                    AppDomain.CurrentDomain.DomainUnload -= CurrentDomain_ProcessExit;

                    if( !siSessionStarted )
                    {
                        return;
                    }
                }
                License.EndSession();
                siSessionStarted = false;
            }
        }

        [DebuggerBrowsable( DebuggerBrowsableState.Never )]
        internal ILock License
        {
            // Every read records this instance as Current. The first read picks the backend from
            // the static source, setting the IPC URL for floating sources and resetting it for
            // files, and begins the session unless the mode is Explicit.
            get
            {
                Current = this;
                if( mLicense != null )
                {
                    return mLicense;                    
                }
                if( LockSource == null )
                {
                    throw new ApplicationException( ELockError.LibraryNotInitialized.ToString() );
                }
                Src = LockSource;

                // Resetting the override here means a resolved license reports its own status
                // unless the type check below fails.
                mStatus = ELockError.OK;
                if( IsFloating )
                {
                    var lu = LockSource as LockUrl;
                    IPC.SetLocalUrl( lu );

                    mLicense = LUtil.GetLicense( lu, LockSession );
                    mEnsureLocal = false;
                }
                else
                {
                    var lf = LockSource as LockFile;
                    IPC.ResetUrl();
                    mLicense = LUtil.GetLicense(lf, false);
                    if( mEnsureLocal && mLicense.Flags.HasFlag(EFlags.Floating))
                    {
                        mStatus = ELockError.IncorrectLicenseType;
                    }
                }

                
                if( CanValidateSession)
                {
                    BeginSession();
                }
                
                return mLicense;
            }
        }
        #endregion

        #region Properties        
        public string Email => License.Email ;

        public DateTime Expiry => License.Expiry;
        /// <summary>
        /// Only local locks carry a modification stamp; any other backend reports 0.
        /// </summary>
        public int LicenseRevision
        {
            get
            {
                if( License is LUtil.LocalLock L)
                {
                    return L.TSModified;
                }
                return 0;
            }
        }

        public bool IsLeased => License.Flags.HasFlag( EFlags.Leased );

        public string Pool => License.Pool;
        public Product Product { get; private set; }

        public string Serial => License.Serial;

        /// <summary>
        /// Static and based on the current source, so it can change after an instance resolved its
        /// backend.
        /// </summary>
        public static bool IsFloating => LockSource is LockUrl;        

        /// <summary>
        /// True for a LockFile source when the mode is Metalock or the file is named metalock.lock
        /// in any letter case.
        /// </summary>
        private static bool MetalockLicense => LockSource is LockFile file && ( LockSession == ELockSession.Metalock || string.Equals( Path.GetFileName( file.Path ), "metalock.lock", StringComparison.InvariantCultureIgnoreCase ) );

        public int ProductVersion => License.ProductVersion;

        public ELockError Status
        {
            // Reads the backend's status and turns exceptions into error codes, then lets a
            // nonzero mStatus win. Before initialization the ApplicationException becomes
            // ConnectionError, but mStatus then reports LibraryNotInitialized. Each read also
            // tries to start validation.
            get
            {                
                var ret = ELockError.OK;
                try
                {
                    ret = License.Status;
                }
                catch( LockException ex )
                {
                    ret = ex.Error;
                }
                catch( Exception )
                {
                    // Not OK
                    ret = ELockError.ConnectionError;
                }
                if( mStatus != 0 )
                {
                    ret = mStatus;
                }
                else
                {
                    sAegisLicensed = true;
                }

                EnableSessionValidation();

                return ret;
            }
        }

        public string User => License.User;
        internal int LicenseVersion => License.Version;

        #endregion

        #region Methods 
        /// <summary>
        /// The capability bits from the backend are discarded.
        /// </summary>
        public bool Check(int feature, int product = 0)
        {
            return License.Check(PID(product), feature, out _);
        }

        /// <summary>
        /// Returns whatever bits the backend outputs, whether or not the check itself passed.
        /// </summary>
        public UInt64 GetCaps(int feature, int product = 0)
        {
            License.Check(PID(product), feature, out var caps);
            return caps;
        }
        /// <summary>
        /// Unlike the other members, this uses a null-conditional call on License.
        /// </summary>
        public string GetData(string schema = "", string args = "") => License?.GetData(schema, args);

        public bool Take(int feature, int product = 0) => License.Take(PID(product), feature);

        public bool Release(int feature, int product = 0) => License.Release(PID(product), feature);

        #endregion
    }



    public static class Lib
    {
        public static readonly bool Developer = false;

        #region OSS code
        /// <summary>
        /// A null lock counts as not OK, so it can be called on the result of Register.
        /// </summary>
        public static bool IsOK(this Lock L) => (L != null) && (L.Status == ELockError.OK);

        public static ILockSrc InitSession( this ILockSrc src )
        {
            return Lock.InitSession(src, ELockSession.Auto);
        }

        public static ILockSrc InitSession( this ILockSrc src, ELockSession session )
        {
            return Lock.InitSession(src, session);
        }

        /// <summary>
        /// Looks up the revision by this lock's serial number.
        /// </summary>
        public static ELockError FetchLicenseRevision( this Lock L, out int rv )
        {
            return LUtil.GetLicenseRevision( L.Serial, out rv);
        }

        public static Lock Register( this Product product )
        {
            return Lock.Register( product );
        }

        public static Lock Register( this Product product, string serial, string username, string email, LockFile file )
        {
            return Lock.Register( product,serial,username,email,file );
        }
        public static async Task<Lock> RegisterAsync(  this Product product, string serial, string username, string email, LockFile file )
        {
            return await Lock.RegisterAsync(product, serial, username, email, file);
        }



        public static bool ShowUI( this Lock L )
        {
            return RegisterDlg.Run(L);
        }


        /// <summary>
        /// Joins the readable message and the enum name, such as "The serial is expired
        /// (SerialExpired)"; codes without an entry, such as OK or False, return only the name.
        /// </summary>
        public static string ToS( this ELockError err )
        {
            var s = err.ToString();
            if( sErrorMsgs.TryGetValue(err, out var msg))
            {
                return $"{msg} ({s})";
            }
            return s;
        }

        public static bool OK(this ELockError err )
        {
            return err == ELockError.OK;
        }

        
        static Dictionary<ELockError, string> sErrorMsgs = new Dictionary<ELockError, string>
        {
            { ELockError.Unknown, "Unknown error" },
            { ELockError.SerialExpired, "The serial is expired" },
            { ELockError.IDExpired, "Offline signature expired" },
            { ELockError.SignatureChanged, "Signature doesn't match"},
            { ELockError.UnsupportedDBVersion, "Usupported license version"},
            { ELockError.UsedSerialNo, "Serial number is already in use"},
            { ELockError.InvalidOrDamagedData, "Invalid license file"},
            { ELockError.UnsupportedProductVersion, "License is not valid for this product version"},
            { ELockError.ConnectionError, "Connection error"},
            { ELockError.CommunicationError, "The service returned unexpected result"},

            { ELockError.SessionError, "Licensing session is expired"},
            { ELockError.InvalidProductName, "Product name doesn't match"},
            { ELockError.InvalidSerial, "Serial number doens't exist"},
            { ELockError.InvalidUserDetails, "Invalid user name or email"},
            { ELockError.MissingLicenseFile, "License database file is missing"},
            { ELockError.IncorrectLicenseType, "Incorrect license type"},
            { ELockError.ActivationRequestExpired, "Activation request has expired"},
            { ELockError.AuthorizationError, "Current operation is not authorized or needs administrator previledges"},
            { ELockError.SystemClockRegressed, "The system clock is not valid"},
            { ELockError.InvalidLicenseLease, "The license lease is not valid"},
            { ELockError.LicenseUpdated, "The license has been updated"},
            { ELockError.SerialDeactivated, "The license has been released/deactivated"},
            { ELockError.LicenseLeaseExpired, "The license lease has expired. Connect to internet to update lease"}
        };

        #endregion
        
    }
    #endregion

}

namespace Locking.API
{
    using Locking.UI;

    public partial class Lock
    {
        /// <summary>
        /// Must run before any Lock resolves its backend. It sets the IPC URL from a LockUrl, or
        /// resets it for a LockFile, then stores the source and mode for all instances.
        /// </summary>
        public static ILockSrc InitSession( ILockSrc src, ELockSession mode = ELockSession.Auto)
        {
            if( src is LockFile )
            {
                IPC.ResetUrl();
            }
            else
            {
                IPC.SetLocalUrl(src as LockUrl);
            }
            LockSource = src;
            LockSession = mode;
            return src;
        }

        public static bool Ping( LockUrl url = null )
        {
            return LUtil.Ping();
        }

        /// <summary>
        /// Needs a LockFile source. It returns a lock that is already OK; otherwise it shows the
        /// registration dialog and builds a new lock if that succeeds, and if not it returns the
        /// first lock still failing.
        /// </summary>
        public static Lock Register( Product product)
        {
            if( LockSource is not LockFile file)
            {
                throw new LockException(ELockError.MissingLicenseFile );
            }

            // See if we already have this license active           
            var L = new Lock(product);
            if( L.IsOK() )
            {
                return L;
            }                

            // No we need to and activate the license
            if( RegisterDlg.Run(product, file))
            {
                L = new Lock(product);
            }
            return L;
        }

        public static Lock Register( Product product, string serial, string username, string email )
        {
            // When the source is not a file, this passes null, but a floating source is rejected
            // first by the overload's IsFloating check.
            return Register( product, serial, username, email, LockSource as LockFile );
        }

        /// <summary>
        /// Checks, in order, that the source is not floating, the product ID is nonzero, the serial
        /// suits the product and the user details are valid, each failure raising its own
        /// LockException. Activation returns a new lock, and a false result returns null.
        /// </summary>
        public static Lock Register( Product product, string serial, string username, string email, LockFile file )
        {
            if( IsFloating )
            {
                throw new LockException(ELockError.InvalidLicenseOperation);
            }
            if( product.ProductID == 0 )
            {
                throw new LockException(ELockError.InvalidProductName);
            }
            if( !serial.CheckSerial( product ) )
            {
                throw new LockException( ELockError.InvalidSerial );
            }
            if( !Extensions.CheckUser(username, email) )
            {
                throw new LockException(ELockError.InvalidUserDetails );
            }

            byte[] iRequest = null;
            try
            {
                iRequest = LUtil.MakeLicenseRequest(product.ProductID, username, email, serial );
                if( LUtil.Activate( iRequest, file ) )
                {
                    // Clearing the request stops finally from saving it; after a failed or
                    // throwing activation it is saved beside the license file with the extension
                    // changed, such as metacam.lock to metacam.request.
                    iRequest=null;
                    return new Lock(product);
                }
                return null;
            }
            catch( LockException ex )
            {
                throw ex;
            }
            catch( Exception ex )
            {
                throw new LockException(ELockError.Unknown, ex.Message );
            }
            finally
            {
                if( iRequest != null && file != null)
                {
                    iRequest.SaveRequest( Path.ChangeExtension( file.Path, "request" ) );
                }
            }
        }

        /// <summary>
        /// Runs the same checks as the synchronous Register, but a failed activation does not save
        /// the request file.
        /// </summary>
        public static async Task<Lock> RegisterAsync( Product product, string serial, string username, string email, LockFile file )
        {
            if( IsFloating )
            {
                throw new LockException(ELockError.InvalidLicenseOperation );
            }
            if( product.ProductID == 0 )
            {
                throw new LockException(ELockError.InvalidProductName );
            }
            if( !serial.CheckSerial( product ) )
            {
                throw new LockException( ELockError.InvalidSerial );
            }
            if( !Extensions.CheckUser(username, email) )
            {
                throw new LockException(ELockError.InvalidUserDetails );
            }

            try
            {
                var iRequest = LUtil.MakeLicenseRequest(product.ProductID, username, email, serial );
                return await LUtil.ActivateAsync(iRequest, file ) ? new Lock(product) : null;
            }
            catch( LockException ex )
            {
                throw ex;
            }
            catch( Exception ex )
            {
                throw new LockException(ELockError.Unknown, ex.Message );
            }
        }

        /// <summary>
        /// iRenew chooses renewal or release; LockException passes through and other exceptions
        /// become Unknown with their message.
        /// </summary>
        public static async Task<bool> UpdateAsync( string serial, LockFile file, bool iRenew = true )
        {
            try
            {
                return iRenew ? await LUtil.RenewAsync(serial, file) : await LUtil.ReleaseAsync(serial, file);
            }
            catch( LockException ex )
            {
                throw ex;
            }
            catch( Exception ex )
            {
                throw new LockException(ELockError.Unknown, ex.Message );
            }
        }

        /// <summary>
        /// Synchronous form of UpdateAsync with the same exception handling.
        /// </summary>
        public static bool Update( string serial, LockFile file, bool iRenew = true )
        {
            try
            {
                return iRenew ? LUtil.Renew(serial, file) : LUtil.Release(serial, file);
            }
            catch( LockException ex )
            {
                throw ex;
            }
            catch( Exception ex )
            {
                throw new LockException(ELockError.Unknown, ex.Message );
            }
        }

        /// <summary>
        /// Like Register, this needs a LockFile source to give the dialog a file to work with.
        /// </summary>
        public static bool ShowUI( Product product )
        {            
            if( LockSource is not LockFile file )
            {
                throw new LockException(ELockError.MissingLicenseFile );
            }
            return RegisterDlg.Run(product, file );
        }
    }
}

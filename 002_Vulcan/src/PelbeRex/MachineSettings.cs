/*
 * Holds machine configuration values as properties over private fields, tagged with numbered group
 * markers (1000, 1001, 1002, 1010) and with Skip and other tags such as TimeInMS. Only two members
 * reach outside the object: the MachineId setter also writes Lib.MachineID, and Filter reads
 * Lib.UserRole to decide whether DownloadToNC passes. Equals compares twenty-two of the
 * properties, leaving out every Skip-tagged one as well as MachineId and LoadingType. Most fields
 * start with fixed defaults; those without initializers start at zero, false or null.
 */
using CAMLib;
using Flux.API;

namespace PelbeRex
{
    public class MachineSettings
    {
        /// <summary>
        /// This group marker is the first of four; the others sit on InterpolationCycleTime (1001),
        /// BlockCount (1002) and DownloadToNC (1010).
        /// </summary>
        [GroupSettings(1000)]
        [Range(0, 1)]
        public string MachineId
        {
            get { return mMachineId; }
            // The chained assignment stores value in mMachineId and then copies the same value
            // into Lib.MachineID, so every set also changes that shared Lib value; a later set by
            // another instance overwrites it.
            set { Lib.MachineID = mMachineId = value; }
        } 

        /// <summary>
        /// Unlike the Skip-tagged properties around it, AxisEmulation is one of the values Equals
        /// compares.
        /// </summary>
        public int AxisEmulation
        {
            get { return mAxisEmulation; }
            set { mAxisEmulation = value; }
        } 

        /// <summary>
        /// PLCEmulation and every other Skip-tagged property below are left out of Equals, so two
        /// instances differing only in these still compare equal.
        /// </summary>
        [Skip]
        public int PLCEmulation
        {
            get { return mPLCEmulation; }
            set { mPLCEmulation = value; }
        } 

        [Skip]
        public int CfgLegacy
        {
            get { return mCfgLegacy; }
            set { mCfgLegacy = value; }
        }

        /// <summary>
        /// CfgCustomTech starts with a non-empty fixed string and, with Presets, is compared by
        /// string value in Equals.
        /// </summary>
        public string CfgCustomTech
        {
            get { return mCfgCustomTech; }
            set { mCfgCustomTech = value; }
        }

        public string Presets
        {
            get { return mPresets; }
            set { mPresets = value; }
        }

        [Skip]
        public int CfgLangId
        {
            get { return mCfgLangId; }
            set { mCfgLangId = value; }
        }

        /// <summary>
        /// Stored as a string and compared by value in Equals; it starts empty rather than null.
        /// </summary>
        [BaudRate]
        public string CanOpenBitRate
        {
            get { return mCanOpenBitRate; }
            set { mCanOpenBitRate = value; }
        }

        [Skip]
        public int ResumeAfterError
        {
            get { return mResumeAfterError; }
            set { mResumeAfterError = value; }
        }

        [Skip]
        public int EnableS0T0Offset
        {
            get { return mEnableS0T0Offset; }
            set { mEnableS0T0Offset = value; }
        }

        [Skip]
        public int CfgWriteProtection
        {
            get { return mCfgWriteProtection; }
            set { mCfgWriteProtection = value; }
        }

        public string NetdiskServerIPAddress
        {
            get { return mNetdiskServerIPAddress; }
            set { mNetdiskServerIPAddress = value; }
        }

        [Skip]
        public int SaveOrigins
        {
            get { return mSaveOrigins; }
            set { mSaveOrigins = value; }
        }

        [Skip]
        public int UseMetricUnits
        {
            get { return mUseMetricUnits; }
            set { mUseMetricUnits = value; }
        }

        [Skip]
        public int ResolutionMetric
        {
            get { return mResolutionMetric; }
            set { mResolutionMetric = value; }
        }

        [Skip]
        public double ResolutionInch
        {
            get { return mResolutionInch; }
            set { mResolutionInch = value; }
        }

        /// <summary>
        /// The setter stores any int unchanged regardless of the declared range; the field starts
        /// at 1.
        /// </summary>
        [Range(0.0, 2.0)]
        public int SoftwareLimitMode
        {
            get { return mSoftwareLimitMode; }
            set { mSoftwareLimitMode = value; }
        }

        public double OverrideLimit
        {
            get { return mOverrideLimit; }
            set { mOverrideLimit = value; }
        }

        [Skip]
        public double ContourTolerance
        {
            get { return mContourTolerance; }
            set { mContourTolerance = value; }
        }

        [Skip]
        public double ThresholdAngle
        {
            get { return mThresholdAngle; }
            set { mThresholdAngle = value; }
        }

        [Skip]
        public double JerkLimitFactor
        {
            get { return mJerkLimitFactor; }
            set { mJerkLimitFactor = value; }
        }

        /// <summary>
        /// LoadingType is stored and defaults to None, but Equals does not compare it, so two
        /// instances differing only here are equal.
        /// </summary>
        public ELoadingType LoadingType
        {
            get { return mLoadingType; }
            set { mLoadingType = value; }
        } 

        /// <summary>
        /// Explicit values: None is 0, ManualLoading 1, ExternalLoader 2, and Simulator jumps to
        /// 99, so a cast int from 3 through 98 names no member.
        /// </summary>
        public enum ELoadingType
        {
            None,
            ManualLoading,
            ExternalLoader,
            Simulator = 99,
            
        }

        /// <summary>
        /// Starts at 0 because the backing field has no initializer, like InterpolationDivider
        /// below.
        /// </summary>
        [GroupSettings(1001)]
        [TimeInMS]
        public double InterpolationCycleTime
        {
            get { return mInterpolationCycleTime; }
            set { mInterpolationCycleTime = value; }
        }

        public int InterpolationDivider
        {
            get { return mInterpolationDivider; }
            set { mInterpolationDivider = value; }
        }

        [TimeInMS]
        public double HandwheelFilterTime
        {
            get { return mHandwheelFilterTime; }
            set { mHandwheelFilterTime = value; }
        }

        [Skip]
        public int MaxChannels
        {
            get { return mMaxChannels; }
            set { mMaxChannels = value; }
        }

        [Skip]
        public double AngleOffset
        {
            get { return mAngleOffset; }
            set { mAngleOffset = value; }
        }

        [Skip]
        public double TangentThresholdAngle
        {
            get { return mTangentThresholdAngle; }
            set { mTangentThresholdAngle = value; }
        }

        [Skip]
        public double XAngle
        {
            get { return mXAngle; }
            set { mXAngle = value; }
        }

        [Skip]
        public double ThreadingVelocity
        {
            get { return mThreadingVelocity; }
            set { mThreadingVelocity = value; }
        }

        [Skip]
        public double PolarAxisCoordinates
        {
            get { return mPolarAxisCoordinates; }
            set { mPolarAxisCoordinates = value; }
        }

        [SpeedInM]
        public double Velocity
        {
            get { return mVelocity; }
            set { mVelocity = value; }
        }

        [AccDec]
        public double Acceleration
        {
            get { return mAcceleration; }
            set { mAcceleration = value; }
        }

        [AccDec]
        public double Deceleration
        {
            get { return mDeceleration; }
            set { mDeceleration = value; }
        }

        [TimeInMS]
        public double RampTime
        {
            get { return mRampTime; }
            set { mRampTime = value; }
        }

        [Length]
        public double PositionToleranceMM
        {
            get { return mPositionToleranceMM; }
            set { mPositionToleranceMM = value; }
        }

        [Angle]
        public double PositionToleranceDegree
        {
            get { return mPositionToleranceDegree; }
            set { mPositionToleranceDegree = value; }
        }

        [TimeInMS]
        public double QuickStopTime
        {
            get { return mQuickStopTime; }
            set { mQuickStopTime = value; }
        }

        [SpeedInM]
        public double CreepSpeedVelocity
        {
            get { return mCreepSpeedVelocity; }
            set { mCreepSpeedVelocity = value; }
        }

        /// <summary>
        /// BlockCount and ReverseBlockCount are doubles although named as counts; both start at 0.
        /// </summary>
        [GroupSettings(1002)]
        public double BlockCount
        {
            get { return mBlockCount; }
            set { mBlockCount = value; }
        }

        public double ReverseBlockCount
        {
            get { return mReverseBlockCount; }
            set { mReverseBlockCount = value; }
        }

        public int ParameterArraySize
        {
            get { return mParameterArraySize; }
            set { mParameterArraySize = value; }
        }

        /// <summary>
        /// Starts false, so DownloadToNC is off until a caller sets it.
        /// </summary>
        [GroupSettings(1010)]
        public bool DownloadToNC
        {
            get { return mDownloadToNC; } 
            set { mDownloadToNC = value; }
        }

        /// <summary>
        /// Hides DownloadToNC from every role except Lib.EUserRole.Setter; every other name,
        /// including unknown or null ones, passes.
        /// </summary>
        public bool Filter(string name)
        {
            // The name check is ordinal and case-sensitive, so "downloadtonc" passes for any role;
            // Lib.UserRole is read on every call, so a role change takes effect at the next check.
            // Example: with the Setter role, Filter("DownloadToNC") returns true; with any other
            // role it returns false.
            if (name == "DownloadToNC" && Lib.UserRole != Lib.EUserRole.Setter)
               return false;
            return true;
        }

        /// <summary>
        /// A null argument or an object of another type returns false. Doubles compare with ==, so
        /// a NaN in any compared value makes instances unequal; strings compare by value, and two
        /// nulls match. Example: instances that differ only in ContourTolerance, MachineId or
        /// LoadingType are equal, while a different Velocity makes them unequal.
        /// </summary>
        public override bool Equals(object obj)
        {
            var ms = obj as MachineSettings;
            if (ms != null
                && ms.Acceleration == Acceleration
                && ms.AxisEmulation == AxisEmulation
                && ms.BlockCount == BlockCount
                && ms.CanOpenBitRate == CanOpenBitRate
                && ms.CreepSpeedVelocity == CreepSpeedVelocity
                && ms.Deceleration == Deceleration
                && ms.HandwheelFilterTime == HandwheelFilterTime
                && ms.InterpolationCycleTime == InterpolationCycleTime
                && ms.InterpolationDivider == InterpolationDivider
                && ms.NetdiskServerIPAddress == NetdiskServerIPAddress
                && ms.OverrideLimit == OverrideLimit
                && ms.ParameterArraySize == ParameterArraySize
                && ms.PositionToleranceDegree == PositionToleranceDegree
                && ms.PositionToleranceMM == PositionToleranceMM
                && ms.Presets == Presets
                && ms.QuickStopTime == QuickStopTime
                && ms.RampTime == RampTime
                && ms.ReverseBlockCount == ReverseBlockCount
                && ms.SoftwareLimitMode == SoftwareLimitMode
                && ms.Velocity == Velocity
                && ms.CfgCustomTech == CfgCustomTech 
                && ms.DownloadToNC == DownloadToNC)
                return true;
            return false;
        }

        /// <summary>
        /// Takes the hash from object's implementation, which reads none of the compared values, so
        /// changing a setting does not change the hash.
        /// </summary>
        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        /// <summary>
        /// Starts null; Lib.MachineID is not written until the MachineId property is set, because a
        /// field initializer bypasses the setter.
        /// </summary>
        private string mMachineId;
        private int mAxisEmulation;
        private int mPLCEmulation;
        private int mCfgLegacy = 0;
        private string mCfgCustomTech = "ECUT";
        /// <summary>
        /// mPresets, mCanOpenBitRate and mNetdiskServerIPAddress start as empty strings rather than
        /// null, so fresh instances compare "" with "" in Equals.
        /// </summary>
        private string mPresets = "";
        private int mCfgLangId = 1;
        private string mCanOpenBitRate = "";
        private int mResumeAfterError;
        private int mEnableS0T0Offset;
        private int mCfgWriteProtection = 0;
        private string mNetdiskServerIPAddress = "";
        private int mSaveOrigins = 1;
        private int mUseMetricUnits = 1;
        private int mResolutionMetric = 1;
        private double mResolutionInch = 25.4;
        private int mSoftwareLimitMode = 1;
        private double mOverrideLimit = 1200;
        private double mContourTolerance = 0.1;
        private double mThresholdAngle = 100;
        private double mJerkLimitFactor = 1.0;
        private ELoadingType mLoadingType = ELoadingType.None;
        /// <summary>
        /// This field and the others without initializers, such as mVelocity, mAcceleration,
        /// mRampTime and mQuickStopTime, start at 0.
        /// </summary>
        private double mInterpolationCycleTime;
        private int mInterpolationDivider;
        private double mHandwheelFilterTime = 0;
        private int mMaxChannels = 1;
        private double mAngleOffset = -90;
        private double mTangentThresholdAngle = 180;
        private double mXAngle = 0;
        private double mThreadingVelocity;
        private double mPolarAxisCoordinates = 0;
        private double mVelocity;
        private double mAcceleration;
        private double mDeceleration;
        private double mRampTime;
        private double mPositionToleranceMM = 0.05;
        private double mPositionToleranceDegree = 0.01;
        private double mQuickStopTime;
        private double mCreepSpeedVelocity;
        private double mBlockCount = 0;
        private double mReverseBlockCount;
        private int mParameterArraySize;
        private bool mDownloadToNC;
    }
}

/*
 * Holds one set of laser machine technology parameters and compares two sets value by value. The
 * values are plain doubles plus one enum, and each property only reads and writes a backing field
 * declared at the end of the class. No property validates ranges or converts units: attributes
 * such as Length, TimeInMS, TimeInS, Pressure, Percent, Voltage and Speed are the only record of
 * what each number measures. GroupSettings attributes numbered 1003, 1004, 1005 and 1008 sit on
 * the first property of four runs. Equals checks every property, so any property added later must
 * also be added to that comparison.
 */
namespace PelbeRex
{
    public class LaserTechSettings
    {
        /// <summary>
        /// The enum has two members, and NoMonitor comes first, so it has the value 0 and is what
        /// mHeightSensorFreqMonitor holds until something sets it.
        /// </summary>
        public enum EHeightSensorFreqMonitor
        {
            NoMonitor,
            MaxFreqMonitor
        }
        #region Public Properties
        /// <summary>
        /// Only this property carries GroupSettings(1003), and the properties declared after it up
        /// to HighPressureValve carry none, so reordering the declarations changes which tagged
        /// property precedes them.
        /// </summary>
        [GroupSettings(1003), Length()]
        public double XAxisParkPos
        {
            get { return mXAxisParkPos; }
            set { mXAxisParkPos = value; }
        }
        [Length()]
        public double YAxisParkPos
        {
            get { return mYAxisParkPos; }
            set { mYAxisParkPos = value; }
        }
        [Speed()]
        public double TestRunFeedrate
        {
            get { return mTestRunFeedrate; }
            set { mTestRunFeedrate = value; }
        }
        /// <summary>
        /// The distance is tagged Length and the matching time is tagged TimeInMS; they are
        /// separate values, and nothing here ties them together.
        /// </summary>
        [Length()]
        public double FrogJumpAdjustDistance
        {
            get { return mFrogJumpAdjustDistance; }
            set { mFrogJumpAdjustDistance = value; }
        }
        [TimeInMS()]
        public double FrogJumpAdjustTime
        {
            get { return mFrogJumpAdjustTime; }
            set { mFrogJumpAdjustTime = value; }
        }
        [TimeInMS()]
        public double ContourEndControlTimeOff
        {
            get { return mContourEndControlTimeOff; }
            set { mContourEndControlTimeOff = value; }
        }
        [TimeInMS()]
        public double ContourEndParameterTimeOff
        {
            get { return mContourEndParameterTimeOff; }
            set { mContourEndParameterTimeOff = value; }
        }
        [TimeInMS()]
        public double DelayBeforeStartOfCut
        {
            get { return mDelayBeforeStartOfCut; }
            set { mDelayBeforeStartOfCut = value; }
        }
        [TimeInMS()]
        public double DelayAfterEndOfCut
        {
            get { return mDelayAfterEndOfCut; }
            set { mDelayAfterEndOfCut = value; }
        }
        /// <summary>
        /// This delay is tagged TimeInS, while the delays above it are tagged TimeInMS. The stored
        /// doubles carry no unit, so the attribute is the only place where that difference is
        /// recorded.
        /// </summary>
        [TimeInS()]
        public double LaserStartDelay
        {
            get { return mLaserStartDelay; }
            set { mLaserStartDelay = value; }
        }
        /// <summary>
        /// GroupSettings(1004) starts the second tagged run, which covers the pressure, focus
        /// voltage, nozzle cleaning and height control values down to CollisionDelayTime.
        /// </summary>
        [GroupSettings(1004), Pressure()]
        public double HighPressureValve
        {
            get { return mHighPressureValve; }
            set { mHighPressureValve = value; }
        }
        [Pressure()]
        public double LowPressureValve
        {
            get { return mLowPressureValve; }
            set { mLowPressureValve = value; }
        }
        /// <summary>
        /// Tagged Percent rather than Pressure, although it sits among the pressure values.
        /// </summary>
        [Percent()]
        public double GasPressureDifferenceToGenerateError
        {
            get { return mGasPressureDifferenceToGenerateError; }
            set { mGasPressureDifferenceToGenerateError = value; }
        }
        [Pressure()]
        public double HighPressureToCleanKerf
        {
            get { return mHighPressureToCleanKerf; }
            set { mHighPressureToCleanKerf = value; }
        }
        [Voltage()]
        public double FocusRefVoltage
        {
            get { return mFocusRefVoltage; }
            set { mFocusRefVoltage = value; }
        }
        [Voltage()]
        public double FocusOffsetVoltage
        {
            get { return mFocusOffsetVoltage; }
            set { mFocusOffsetVoltage = value; }
        }
        [Length()]
        public double ContourLengthForNozzleCleaning
        {
            get { return mContourLengthForNozzleCleaning; }
            set { mContourLengthForNozzleCleaning = value; }
        }
        /// <summary>
        /// The only value in this run with no unit attribute.
        /// </summary>
        public double HeightControlSensorGain
        {
            get { return mHeightControlSensorGain; }
            set { mHeightControlSensorGain = value; }
        }
        [Speed()]
        public double HeightControlRetractSpeed
        {
            get { return mHeightControlRetractSpeed; }
            set { mHeightControlRetractSpeed = value; }
        }
        [TimeInMS()]
        public double CollisionDelayTime
        {
            get { return mCollisionDelayTime; }
            set { mCollisionDelayTime = value; }
        }
        /// <summary>
        /// GroupSettings(1005) starts the third tagged run, which ends at
        /// XAxisLimitValueForNozzleCleaning.
        /// </summary>
        [GroupSettings(1005), Pressure()]
        public double GasIdlePurgePressure
        {
            get { return mGasIdlePurgePressure; }
            set { mGasIdlePurgePressure = value; }
        }
        /// <summary>
        /// ZaxisNegativeLimit and ZAxisParkPosition differ in the case of one letter and are
        /// separate properties; Equals compares both of them.
        /// </summary>
        [Length()]
        public double ZaxisNegativeLimit
        {
            get { return mZaxisNegativeLimit; }
            set { mZaxisNegativeLimit = value; }
        }
        [TimeInS()]
        public double ExhaustLagTimeToStop
        {
            get { return mExhaustLagTimeToStop; }
            set { mExhaustLagTimeToStop = value; }
        }
        [Length()]
        public double MinDistanceBetweenGantries
        {
            get { return mMinDistanceBetweenGantries; }
            set { mMinDistanceBetweenGantries = value; }
        }
        /// <summary>
        /// MinDistanceBetweenGantries and TandemMaximumMachineStroke are both Length values, and
        /// nothing here checks that one fits within the other.
        /// </summary>
        [Length()]
        public double TandemMaximumMachineStroke
        {
            get { return mTandemMaximumMachineStroke; }
            set { mTandemMaximumMachineStroke = value; }
        }
        [TimeInS()]
        public double GasIdlePurgeTime
        {
            get { return mGasIdlePurgeTime; }
            set { mGasIdlePurgeTime = value; }
        }
        [Pressure()]
        public double GasPurgePressureBeforeStartOfPgm
        {
            get { return mGasPurgePressureBeforeStartOfPgm; }
            set { mGasPurgePressureBeforeStartOfPgm = value; }
        }
        [TimeInS()]
        public double GasPurgeTimeBeforeStartOfPgm
        {
            get { return mGasPurgeTimeBeforeStartOfPgm; }
            set { mGasPurgeTimeBeforeStartOfPgm = value; }
        }
        [Length()]
        public double ZAxisParkPosition
        {
            get { return mZAxisParkPosition; }
            set { mZAxisParkPosition = value; }
        }
        [Length()]
        public double XAxisLimitValueForNozzleCleaning
        {
            get { return mXAxisLimitValueForNozzleCleaning; }
            set { mXAxisLimitValueForNozzleCleaning = value; }
        }
        /// <summary>
        /// GroupSettings(1008) starts the last tagged run, which also holds the enum and the
        /// numbered values Param3 to Param10.
        /// </summary>
        [GroupSettings(1008)]
        [TimeInMS()]
        public double PiercingSensorDelayTime
        {
            get { return mPiercingSensorDelayTime; }
            set { mPiercingSensorDelayTime = value; }
        }
        /// <summary>
        /// Any int can be cast to this enum, so the setter can store values other than NoMonitor
        /// and MaxFreqMonitor, and nothing here rejects them.
        /// </summary>
        public EHeightSensorFreqMonitor HeightSensorFreqMonitor
        {
            get { return mHeightSensorFreqMonitor; }
            set { mHeightSensorFreqMonitor = value; }
        }
        /// <summary>
        /// Param3 to Param10 carry no unit attributes and have no meaning assigned in this class.
        /// They are stored and compared like every other value.
        /// </summary>
        public double Param3
        {
            get { return mParam3; }
            set { mParam3 = value; }
        }
        public double Param4
        {
            get { return mParam4; }
            set { mParam4 = value; }
        }
        public double Param5
        {
            get { return mParam5; }
            set { mParam5 = value; }
        }
        public double Param6
        {
            get { return mParam6; }
            set { mParam6 = value; }
        }
        public double Param7
        {
            get { return mParam7; }
            set { mParam7 = value; }
        }
        public double Param8
        {
            get { return mParam8; }
            set { mParam8 = value; }
        }
        public double Param9
        {
            get { return mParam9; }
            set { mParam9 = value; }
        }
        public double Param10
        {
            get { return mParam10; }
            set { mParam10 = value; }
        }

        #endregion

        #region Public Methods
        /// <summary>
        /// Returns false for null or for any object that is not a LaserTechSettings or a type
        /// derived from it, because the as cast yields null in those cases.
        /// </summary>
        public override bool Equals(object obj)
        {
            LaserTechSettings lSetting = obj as LaserTechSettings;
            if (lSetting == null)
                return false;

            // All forty properties are compared with ==, and the getters return the fields
            // directly, so this amounts to comparing the fields. Doubles must match exactly: a
            // value computed as 0.1 + 0.2 does not equal a stored 0.3. The enum is compared by its
            // member value.
            if (lSetting.CollisionDelayTime == this.CollisionDelayTime &&
                lSetting.ContourEndControlTimeOff == this.ContourEndControlTimeOff &&
                lSetting.ContourEndParameterTimeOff == this.ContourEndParameterTimeOff &&
                lSetting.ContourLengthForNozzleCleaning == this.ContourLengthForNozzleCleaning &&
                lSetting.DelayAfterEndOfCut == this.DelayAfterEndOfCut &&
                lSetting.DelayBeforeStartOfCut == this.DelayBeforeStartOfCut &&
                lSetting.ExhaustLagTimeToStop == this.ExhaustLagTimeToStop &&
                lSetting.FocusOffsetVoltage == this.FocusOffsetVoltage &&
                lSetting.FocusRefVoltage == this.FocusRefVoltage &&
                lSetting.FrogJumpAdjustDistance == this.FrogJumpAdjustDistance &&
                lSetting.FrogJumpAdjustTime == this.FrogJumpAdjustTime &&
                lSetting.GasIdlePurgePressure == this.GasIdlePurgePressure &&
                lSetting.GasPressureDifferenceToGenerateError == this.GasPressureDifferenceToGenerateError &&
                lSetting.HeightControlRetractSpeed == this.HeightControlRetractSpeed &&
                lSetting.HeightControlSensorGain == this.HeightControlSensorGain &&
                lSetting.HighPressureToCleanKerf == this.HighPressureToCleanKerf &&
                lSetting.HighPressureValve == this.HighPressureValve &&
                lSetting.LaserStartDelay == this.LaserStartDelay &&
                lSetting.LowPressureValve == this.LowPressureValve &&
                lSetting.TestRunFeedrate == this.TestRunFeedrate &&
                lSetting.XAxisParkPos == this.XAxisParkPos &&
                lSetting.YAxisParkPos == this.YAxisParkPos &&
                lSetting.ZaxisNegativeLimit == this.ZaxisNegativeLimit &&
                lSetting.MinDistanceBetweenGantries == this.MinDistanceBetweenGantries &&
                lSetting.TandemMaximumMachineStroke == this.TandemMaximumMachineStroke &&
                lSetting.GasIdlePurgeTime == this.GasIdlePurgeTime &&
                lSetting.GasPurgePressureBeforeStartOfPgm == this.GasPurgePressureBeforeStartOfPgm &&
                lSetting.GasPurgeTimeBeforeStartOfPgm == this.GasPurgeTimeBeforeStartOfPgm &&
                lSetting.ZAxisParkPosition == this.ZAxisParkPosition &&
                lSetting.XAxisLimitValueForNozzleCleaning == this.XAxisLimitValueForNozzleCleaning &&
                lSetting.PiercingSensorDelayTime == this.PiercingSensorDelayTime &&
                lSetting.HeightSensorFreqMonitor == this.HeightSensorFreqMonitor &&
                lSetting.Param3 == this.Param3 &&
                lSetting.Param4 == this.Param4 &&
                lSetting.Param5 == this.Param5 &&
                lSetting.Param6 == this.Param6 &&
                lSetting.Param7 == this.Param7 &&
                lSetting.Param8 == this.Param8 &&
                lSetting.Param9 == this.Param9 &&
                lSetting.Param10 == this.Param10)

                return true;

            // Reached when any one property differs; the && chain stops evaluating at the first
            // mismatch.
            return false;
        }
        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
        #endregion

        #region Private Members
        /// <summary>
        /// No constructor is declared, so every field starts at its default: 0.0 for each double
        /// and NoMonitor for the enum.
        /// </summary>
        private double mXAxisParkPos;
        private double mYAxisParkPos;
        private double mTestRunFeedrate;
        private double mFrogJumpAdjustDistance;
        private double mFrogJumpAdjustTime;
        private double mContourEndControlTimeOff;
        private double mContourEndParameterTimeOff;
        private double mDelayBeforeStartOfCut;
        private double mDelayAfterEndOfCut;
        private double mLaserStartDelay;
        private double mHighPressureValve;
        private double mLowPressureValve;
        private double mGasPressureDifferenceToGenerateError;
        private double mHighPressureToCleanKerf;
        private double mFocusRefVoltage;
        private double mFocusOffsetVoltage;
        private double mContourLengthForNozzleCleaning;
        private double mHeightControlSensorGain;
        private double mHeightControlRetractSpeed;
        private double mCollisionDelayTime;
        private double mGasIdlePurgePressure;
        private double mZaxisNegativeLimit;
        private double mExhaustLagTimeToStop;
        private double mMinDistanceBetweenGantries;
        private double mTandemMaximumMachineStroke;
        private double mGasIdlePurgeTime;
        private double mGasPurgePressureBeforeStartOfPgm;
        private double mGasPurgeTimeBeforeStartOfPgm;
        private double mZAxisParkPosition;
        private double mXAxisLimitValueForNozzleCleaning;
        private double mPiercingSensorDelayTime;
        /// <summary>
        /// The only field that is not a double; its type is the nested enum declared at the top of
        /// the class.
        /// </summary>
        private EHeightSensorFreqMonitor mHeightSensorFreqMonitor;
        private double mParam3;
        private double mParam4;
        private double mParam5;
        private double mParam6;
        private double mParam7;
        private double mParam8;
        private double mParam9;
        private double mParam10;
        #endregion
    }
}

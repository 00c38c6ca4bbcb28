/*
 * Groups five technology sub-settings objects behind properties: analog scaling, M-function
 * settings, laser technology settings, exhaust system and machine database. None of the backing
 * fields is initialized, so a new instance holds five null references until a caller assigns them.
 * Equals reads four of the sub-objects from both instances and compares a long, fixed list of
 * their members in one short-circuit chain. ExhaustSystem is never compared, and the machine
 * database contributes only its Varimode flag.
 */
using Flux.API;

namespace PelbeRex
{
    public class TechnologySettings
    {
        /// <summary>
        /// Null until set. Once the laser settings match, Equals reads all sixteen Channel values
        /// from this property on both sides, so a null here then throws.
        /// </summary>
        private AnalogMeasurementScaling mAnalogMeasurementScaling;
        /// <summary>
        /// Only AnalogMeasurementScaling (3), ExhaustSystem (14) and MachineDatabase (18) carry
        /// SettingsName numbers; MFunctionSettings and LaserTechSettings carry none.
        /// </summary>
        [SettingsName(3)]
        public AnalogMeasurementScaling AnalogMeasurementScaling
        {
            get { return mAnalogMeasurementScaling; }
            set { mAnalogMeasurementScaling = value; }
        }

        /// <summary>
        /// Null by default. Equals compares all 32 values, MNumber0 to MNumber31, listed out of
        /// numeric order.
        /// </summary>
        private MFunctionSettings mMFunctionSettings;
        public MFunctionSettings MFunctionSettings
        {
            get { return mMFunctionSettings; }
            set { mMFunctionSettings = value; }
        }

        /// <summary>
        /// Null by default, and the first sub-object Equals reads, so a null here on either side
        /// throws on the very first comparison.
        /// </summary>
        private LaserTechSettings mLaserTechSettings;
        public LaserTechSettings LaserTechSettings
        {
            get { return mLaserTechSettings; }
            set { mLaserTechSettings = value; }
        }

        /// <summary>
        /// Not read by Equals at all: two instances that differ only in their ExhaustSystem compare
        /// equal, and a null ExhaustSystem does not make Equals throw.
        /// </summary>
        private ExhaustSystem mExhaustSystem;
        [SettingsName(14)]
        public ExhaustSystem ExhaustSystem
        {
            get { return mExhaustSystem; }
            set { mExhaustSystem = value; }
        }

        /// <summary>
        /// Equals reads Varimode from this object directly rather than calling
        /// MachineDatabase.Equals. Both give the same answer, since that method also compares only
        /// Varimode, and DatabaseType is ignored either way.
        /// </summary>
        private MachineDatabase mMachineDatabase;
        [SettingsName(18)]
        public MachineDatabase MachineDatabase
        {
            get { return mMachineDatabase; }
            set { mMachineDatabase = value; }
        }

        /// <summary>
        /// Returns true only if every listed member of the laser, analog, M-function and
        /// machine-database sub-objects matches. Each == uses whatever the member's type defines:
        /// value equality for numbers, and reference equality for classes without their own
        /// operator.
        /// </summary>
        public override bool Equals(object obj)
        {
            // The cast is unchecked: obj of another type throws InvalidCastException, and null
            // passes the cast but throws NullReferenceException on the next line.
            TechnologySettings Equalsobj = (TechnologySettings)obj;
            // These four reads only copy references out of obj and do not dereference the
            // sub-objects. A null sub-object therefore does not throw until the comparison below
            // reaches it.
            LaserTechSettings laserSetting = Equalsobj.LaserTechSettings;
            AnalogMeasurementScaling analogMeasurementScaling = Equalsobj.AnalogMeasurementScaling;
            MFunctionSettings mFunctionSettings = Equalsobj.MFunctionSettings;
            MachineDatabase machineDatabase = Equalsobj.MachineDatabase;
            // The chain runs in source order and stops at the first mismatch. It checks the first
            // block of laser settings, then the 16 analog channels, the 32 M numbers and the
            // remaining laser settings, with Varimode last. A null MachineDatabase on either side
            // therefore throws only when everything before it matches. If CollisionDelayTime
            // already differs, Equals returns false without touching the other sub-objects.
            // Likewise, MNumber5 = 3 against 4 returns false before the later laser settings or
            // the MachineDatabase are read.
            if (laserSetting.CollisionDelayTime == this.LaserTechSettings.CollisionDelayTime &&
                laserSetting.ContourEndControlTimeOff == this.LaserTechSettings.ContourEndControlTimeOff &&
                laserSetting.ContourEndParameterTimeOff == this.LaserTechSettings.ContourEndParameterTimeOff &&
                laserSetting.ContourLengthForNozzleCleaning == this.LaserTechSettings.ContourLengthForNozzleCleaning &&
                laserSetting.DelayAfterEndOfCut == this.LaserTechSettings.DelayAfterEndOfCut &&
                laserSetting.DelayBeforeStartOfCut == this.LaserTechSettings.DelayBeforeStartOfCut &&
                laserSetting.ExhaustLagTimeToStop == this.LaserTechSettings.ExhaustLagTimeToStop &&
                laserSetting.FocusOffsetVoltage == this.LaserTechSettings.FocusOffsetVoltage &&
                laserSetting.FocusRefVoltage == this.LaserTechSettings.FocusRefVoltage &&
                laserSetting.FrogJumpAdjustDistance == this.LaserTechSettings.FrogJumpAdjustDistance &&
                laserSetting.FrogJumpAdjustTime == this.LaserTechSettings.FrogJumpAdjustTime &&
                laserSetting.GasIdlePurgePressure == this.LaserTechSettings.GasIdlePurgePressure &&
                laserSetting.GasPressureDifferenceToGenerateError == this.LaserTechSettings.GasPressureDifferenceToGenerateError &&
                laserSetting.HeightControlRetractSpeed == this.LaserTechSettings.HeightControlRetractSpeed &&
                laserSetting.HeightControlSensorGain == this.LaserTechSettings.HeightControlSensorGain &&
                laserSetting.HighPressureToCleanKerf == this.LaserTechSettings.HighPressureToCleanKerf &&
                laserSetting.HighPressureValve == this.LaserTechSettings.HighPressureValve &&
                laserSetting.LaserStartDelay == this.LaserTechSettings.LaserStartDelay &&
                laserSetting.LowPressureValve == this.LaserTechSettings.LowPressureValve &&
                laserSetting.TestRunFeedrate == this.LaserTechSettings.TestRunFeedrate &&
                laserSetting.XAxisParkPos == this.LaserTechSettings.XAxisParkPos &&
                laserSetting.YAxisParkPos == this.LaserTechSettings.YAxisParkPos &&
                laserSetting.ZaxisNegativeLimit == this.LaserTechSettings.ZaxisNegativeLimit &&
                analogMeasurementScaling.Channel0 == this.AnalogMeasurementScaling.Channel0 &&
                analogMeasurementScaling.Channel1 == this.AnalogMeasurementScaling.Channel1 &&
                analogMeasurementScaling.Channel10 == this.AnalogMeasurementScaling.Channel10 &&
                analogMeasurementScaling.Channel11 == this.AnalogMeasurementScaling.Channel11 &&
                analogMeasurementScaling.Channel12 == this.AnalogMeasurementScaling.Channel12 &&
                analogMeasurementScaling.Channel13 == this.AnalogMeasurementScaling.Channel13 &&
                analogMeasurementScaling.Channel14 == this.AnalogMeasurementScaling.Channel14 &&
                analogMeasurementScaling.Channel15 == this.AnalogMeasurementScaling.Channel15 &&
                analogMeasurementScaling.Channel2 == this.AnalogMeasurementScaling.Channel2 &&
                analogMeasurementScaling.Channel3 == this.AnalogMeasurementScaling.Channel3 &&
                analogMeasurementScaling.Channel4 == this.AnalogMeasurementScaling.Channel4 &&
                analogMeasurementScaling.Channel5 == this.AnalogMeasurementScaling.Channel5 &&
                analogMeasurementScaling.Channel6 == this.AnalogMeasurementScaling.Channel6 &&
                analogMeasurementScaling.Channel7 == this.AnalogMeasurementScaling.Channel7 &&
                analogMeasurementScaling.Channel8 == this.AnalogMeasurementScaling.Channel8 &&
                analogMeasurementScaling.Channel9 == this.AnalogMeasurementScaling.Channel9 &&
                mFunctionSettings.MNumber0 == this.MFunctionSettings.MNumber0 &&
                mFunctionSettings.MNumber1 == this.MFunctionSettings.MNumber1 &&
                mFunctionSettings.MNumber2 == this.MFunctionSettings.MNumber2 &&
                mFunctionSettings.MNumber10 == this.MFunctionSettings.MNumber10 &&
                mFunctionSettings.MNumber11 == this.MFunctionSettings.MNumber11 &&
                mFunctionSettings.MNumber12 == this.MFunctionSettings.MNumber12 &&
                mFunctionSettings.MNumber13 == this.MFunctionSettings.MNumber13 &&
                mFunctionSettings.MNumber14 == this.MFunctionSettings.MNumber14 &&
                mFunctionSettings.MNumber15 == this.MFunctionSettings.MNumber15 &&
                mFunctionSettings.MNumber16 == this.MFunctionSettings.MNumber16 &&
                mFunctionSettings.MNumber17 == this.MFunctionSettings.MNumber17 &&
                mFunctionSettings.MNumber18 == this.MFunctionSettings.MNumber18 &&
                mFunctionSettings.MNumber19 == this.MFunctionSettings.MNumber19 &&
                mFunctionSettings.MNumber20 == this.MFunctionSettings.MNumber20 &&
                mFunctionSettings.MNumber21 == this.MFunctionSettings.MNumber21 &&
                mFunctionSettings.MNumber22 == this.MFunctionSettings.MNumber22 &&
                mFunctionSettings.MNumber23 == this.MFunctionSettings.MNumber23 &&
                mFunctionSettings.MNumber24 == this.MFunctionSettings.MNumber24 &&
                mFunctionSettings.MNumber25 == this.MFunctionSettings.MNumber25 &&
                mFunctionSettings.MNumber26 == this.MFunctionSettings.MNumber26 &&
                mFunctionSettings.MNumber27 == this.MFunctionSettings.MNumber27 &&
                mFunctionSettings.MNumber28 == this.MFunctionSettings.MNumber28 &&
                mFunctionSettings.MNumber29 == this.MFunctionSettings.MNumber29 &&
                mFunctionSettings.MNumber3 == this.MFunctionSettings.MNumber3 &&
                mFunctionSettings.MNumber30 == this.MFunctionSettings.MNumber30 &&
                mFunctionSettings.MNumber31 == this.MFunctionSettings.MNumber31 &&
                mFunctionSettings.MNumber4 == this.MFunctionSettings.MNumber4 &&
                mFunctionSettings.MNumber5 == this.MFunctionSettings.MNumber5 &&
                mFunctionSettings.MNumber6 == this.MFunctionSettings.MNumber6 &&
                mFunctionSettings.MNumber7 == this.MFunctionSettings.MNumber7 &&
                mFunctionSettings.MNumber8 == this.MFunctionSettings.MNumber8 &&
                mFunctionSettings.MNumber9 == this.MFunctionSettings.MNumber9 &&
                laserSetting.MinDistanceBetweenGantries == this.LaserTechSettings.MinDistanceBetweenGantries &&
                laserSetting.TandemMaximumMachineStroke == this.LaserTechSettings.TandemMaximumMachineStroke &&
                laserSetting.GasIdlePurgeTime == this.LaserTechSettings.GasIdlePurgeTime &&
                laserSetting.GasPurgePressureBeforeStartOfPgm == this.LaserTechSettings.GasPurgePressureBeforeStartOfPgm &&
                laserSetting.GasPurgeTimeBeforeStartOfPgm == this.LaserTechSettings.GasPurgeTimeBeforeStartOfPgm &&
                laserSetting.ZAxisParkPosition == this.LaserTechSettings.ZAxisParkPosition &&
                laserSetting.XAxisLimitValueForNozzleCleaning == this.LaserTechSettings.XAxisLimitValueForNozzleCleaning &&
                laserSetting.PiercingSensorDelayTime == this.LaserTechSettings.PiercingSensorDelayTime &&
                laserSetting.HeightSensorFreqMonitor == this.LaserTechSettings.HeightSensorFreqMonitor &&
                laserSetting.Param3 == this.LaserTechSettings.Param3 &&
                laserSetting.Param4 == this.LaserTechSettings.Param4 &&
                laserSetting.Param5 == this.LaserTechSettings.Param5 &&
                laserSetting.Param6 == this.LaserTechSettings.Param6 &&
                laserSetting.Param7 == this.LaserTechSettings.Param7 &&
                laserSetting.Param8 == this.LaserTechSettings.Param8 &&
                laserSetting.Param9 == this.LaserTechSettings.Param9 &&
                laserSetting.Param10 == this.LaserTechSettings.Param10 && 
                machineDatabase.Varimode == this.MachineDatabase.Varimode)
                return true;
            else return false;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
    }
}

/*
 * Holds the PLC option set as a flat bag of plain get/set properties: numeric parameters and
 * times, enum selections for hardware variants, and on/off flags. No setter checks a value or
 * changes another property. The only logic is in Filter, which rules out SpeedControl unless
 * FwdRevMotion is InductionMotor, and in Equals, which compares the properties one by one.
 * GroupSettings numbers sit on the first property of each run. Several enums use hex values in
 * separate bit ranges, so their values can be combined into one word without collisions.
 */
using Flux.API;
using System.Text;
using System.Xml.Serialization;

namespace PelbeRex
{
    public class PLCOptions
    {
        // Controller P-fields of the work-offset dialog: nozzle-to-diode distance and work-offset mode (after the
        // sheet angle 1122; to be checked against the PLC's P-field map).
        public const ushort NozzleToDiodeX = 1123, NozzleToDiodeY = 1124, WorkOffsetMode = 1125;

        #region Groups

        /// <summary>
        /// Defaults to "PLC Options". It carries Skip instead of a group number and is the one
        /// property Equals leaves out, so two option sets with different names still compare equal.
        /// </summary>
        private string mName = "PLC Options";

        [Skip]
        public string Name
        {
            get { return mName; }
            set { mName = value; }
        }

        /// <summary>
        /// GroupSettings 5000 sits on Parameter0 only; Parameter1 to Parameter8 below carry no
        /// attribute and follow it in declaration order. The same pattern repeats through the
        /// class: one tagged property, then untagged ones up to the next tag. The group numbers do
        /// not run in declaration order; for example, 5021 comes before 5007.
        /// </summary>
        private double mParameter0;
        [GroupSettings(5000)]
        public double Parameter0
        {
            get { return mParameter0; }
            set { mParameter0 = value; }
        }

        private double mParameter1;
        public double Parameter1
        {
            get { return mParameter1; }
            set { mParameter1 = value; }
        }

        private double mParameter2;
        public double Parameter2
        {
            get { return mParameter2; }
            set { mParameter2 = value; }
        }
        private double mParameter3;
        public double Parameter3
        {
            get { return mParameter3; }
            set { mParameter3 = value; }
        }
        private double mParameter4;
        public double Parameter4
        {
            get { return mParameter4; }
            set { mParameter4 = value; }
        }
        private double mParameter5;
        public double Parameter5
        {
            get { return mParameter5; }
            set { mParameter5 = value; }
        }
        private double mParameter6;
        public double Parameter6
        {
            get { return mParameter6; }
            set { mParameter6 = value; }
        }
        private double mParameter7;
        public double Parameter7
        {
            get { return mParameter7; }
            set { mParameter7 = value; }
        }
        private double mParameter8;
        public double Parameter8
        {
            get { return mParameter8; }
            set { mParameter8 = value; }
        }


        /// <summary>
        /// Starts group 5021, which holds AccDec and RampTime. Both are plain doubles with no range
        /// check, so zero or negative values are stored as given.
        /// </summary>
        private double mAccDec;
        [GroupSettings(5021)]
        [AccDec()]
        public double AccDec
        {
            get { return mAccDec; }
            set { mAccDec = value; }
        }

        private double mRampTime;
        [TimeInMS()]
        public double RampTime
        {
            get { return mRampTime; }
            set { mRampTime = value; }
        }

        /// <summary>
        /// Starts group 5007 with the two lubrication cycle times and the chip conveyor time. Each
        /// double is tagged only with its time-unit attribute and accepts any value, including zero
        /// or negative.
        /// </summary>
        private double mOilLubCycleTime;
        [GroupSettings(5007)]
        [TimeInHrs()]
        public double OilLubCycleTime
        {
            get { return mOilLubCycleTime; }
            set { mOilLubCycleTime = value; }
        }
        private double mGreaseLubCycleTime;
        [TimeInHrs()]
        public double GreaseLubCycleTime
        {
            get { return mGreaseLubCycleTime; }
            set { mGreaseLubCycleTime = value; }
        }

        private double mChipConveyorTime;
        [TimeInMin()]
        public double ChipConveyorTime
        {
            get { return mChipConveyorTime; }
            set { mChipConveyorTime = value; }
        }

        /// <summary>
        /// No member sets a value, so the numbers follow declaration order, from NoHead = 0 to 9
        /// for the last member. Inserting a member mid-list shifts every later member's number.
        /// </summary>
        public enum ELaserCutHeadType
        {
            NoHead,
            Precitec,
            ProcutterEG8030,
            Procutter2EG8050,
            EmpowerB111,
            Proteck,
            TrumpfKL59,
            LaserMech,
            HighYag,
            RayTools,
        }
        /// <summary>
        /// Unset, this field holds 0, which is NoHead.
        /// </summary>
        private ELaserCutHeadType mLaserCutHeadType;
        public ELaserCutHeadType LaserCutHeadType
        {
            get { return mLaserCutHeadType; }
            set { mLaserCutHeadType = value; }
        }

        /// <summary>
        /// Uses the same implicit numbering as ELaserCutHeadType, here from 0 for NoLaserSource up
        /// to 10 for the last member. Adding new members at the end keeps the existing numbers
        /// unchanged.
        /// </summary>
        public enum ELaserType
        {
            NoLaserSource,
            IPG_YLS,
            GSI,
            Rofin,
            IPG_YLM,
            IPG_YLR,
            nLight,
            Raycus,
            TruDisk,
            SPI,
            AILFD88Laser,
            
        }
        private ELaserType mLaserType;
        public ELaserType LaserType
        {
            get { return mLaserType; }
            set { mLaserType = value; }
        }


        private double mDelayForStopPause;
        [TimeInMS()]
        public double DelayForStopPause
        {
            get { return mDelayForStopPause; }
            set { mDelayForStopPause = value; }
        }

        private double mDelayForStopAbort;
        [TimeInMS()]
        public double DelayForStopAbort
        {
            get { return mDelayForStopAbort; }
            set { mDelayForStopAbort = value; }
        }

        /// <summary>
        /// Apart from the first member, which is 0, each value is a single bit (0x001, 0x002, up to
        /// 0x040), so no two of the eight members share a bit. The type carries no Flags attribute,
        /// so a combined value has no member name.
        /// </summary>
        public enum EMachineOrigin
        {
            XNegXPosAndYPosYNeg      = 0x000,
            XNegXPosAndYNegYPos      = 0x001,
            XPosXNegAndYNegYPos      = 0x002,
            XPosXNegAndYPosYNeg      = 0x004,
            YPosYNegAndXPosXNeg      = 0x008,
            YPosYNegAndXNegXPos      = 0x010,
            YNegYPosAndXNegXPos      = 0x020,
            YNegYPosAndXPosXNeg      = 0x040,
        }
        /// <summary>
        /// Defaults to the zero member, XNegXPosAndYPosYNeg.
        /// </summary>
        private EMachineOrigin mMachineOrigin;
        public EMachineOrigin MachineOrigin
        {
            get { return mMachineOrigin; }
            set { mMachineOrigin = value; }
        }

        /// <summary>
        /// Members have implicit values 0 to 2; UseHMIJogKeys is the default.
        /// </summary>
        public enum EJogKeys
        {
            UseHMIJogKeys,
            ExternalAxisSelAndJogKeys,
            ExternalXYJogKeys,
        }
        private EJogKeys mJogKeys;
        public EJogKeys JogKeys
        {
            get { return mJogKeys; }
            set { mJogKeys = value; }
        }

        /// <summary>
        /// Members have implicit values 0 to 5; a new PLCOptions starts at UseHMIOverride.
        /// </summary>
        public enum EOverrideKeys
        {
            UseHMIOverride,
            GrayCodeRotarySwitch,
            Potentiometer,
            Encoder,
            Buttons,
            PanelMateRotarySwitch,
        }
        private EOverrideKeys mOverrideKeys;
        public EOverrideKeys OverrideKeys
        {
            get { return mOverrideKeys; }
            set { mOverrideKeys = value; }
        }

        /// <summary>
        /// Starts group 5008 with ActivateTandemOperation and DeactivateRedZoneStop, both false by
        /// default.
        /// </summary>
        private bool mActivateTandemOperation;
        [GroupSettings(5008)]
        public bool ActivateTandemOperation
        {
            get { return mActivateTandemOperation; }
            set { mActivateTandemOperation = value; }
        }

        private bool mDeactivateRedZoneStop;
        public bool DeactivateRedZoneStop
        {
            get { return mDeactivateRedZoneStop; }
            set { mDeactivateRedZoneStop = value; }
        }

        /// <summary>
        /// Starts group 5004: NozzleCleanActive, HCCalibrationAfterNozzleClean, XAxisLimitChange
        /// and the Brush choice below. None of these properties reads or changes another.
        /// </summary>
        private bool mNozzleCleanActive;
        [GroupSettings(5004)]
        public bool NozzleCleanActive
        {
            get { return mNozzleCleanActive; }
            set { mNozzleCleanActive = value; }
        }
        private bool mHCCalibrationAfterNozzleClean;
        public bool HCCalibrationAfterNozzleClean
        {
            get { return mHCCalibrationAfterNozzleClean; }
            set { mHCCalibrationAfterNozzleClean = value; }
        }
        private bool mXAxisLimitChange;
        public bool XAxisLimitChange
        {
            get { return mXAxisLimitChange; }
            set { mXAxisLimitChange = value; }
        }

        /// <summary>
        /// InMachine (0) is the default.
        /// </summary>
        public enum EBrush
        {
            InMachine,
            InPallet
        }
        private EBrush mBrush;
        public EBrush Brush
        {
            get { return mBrush; }
            set { mBrush = value; }
        }

        public enum EAutoClean
        {
            CuttingLength,
            NumOfPierce
        }
        /// <summary>
        /// Starts group 5005 with BasedOn and StateOfPgm. Both default to their zero members,
        /// CuttingLength and StartOfPgm.
        /// </summary>
        private EAutoClean mBasedOn;
        [GroupSettings(5005)]
        public EAutoClean BasedOn
        {
            get { return mBasedOn; }
            set { mBasedOn = value; }
        }

        public enum EState
        {
            StartOfPgm,
            RunningOfPgm,
        }
        private EState mStateOfPgm;
        public EState StateOfPgm
        {
            get { return mStateOfPgm; }
            set { mStateOfPgm = value; }
        }

        public enum EPallet
        {
            NoPallet,
            SinglePallet,
            DoublePallet,
        }
        /// <summary>
        /// Starts group 5006, which runs through Pallet, PalletLock, Shuttle, UpDownMotion,
        /// FwdRevMotion, PalletDoor, SpeedControl and LightBarrier, up to the next tagged property.
        /// </summary>
        private EPallet mPallet;
        [GroupSettings(5006)]
        public EPallet Pallet
        {
            get { return mPallet; }
            set { mPallet = value; }
        }

        private bool mPalletLock;
        public bool PalletLock
        {
            get { return mPalletLock; }
            set { mPalletLock = value; }
        }

        /// <summary>
        /// Non-zero values use only bits 0x08 and 0x10, with 0x18 being both. The other ranges are
        /// EUpDownMotion (mask 0x60), EForRevMotion (mask 0x180) and ESpeedControl (0x400); none of
        /// the four overlaps another. For example, OneLevelShuttle 0x08 | Hydraulic 0x20 |
        /// EForRevMotion.ServoMotor 0x100 | TwoSwitch 0x400 gives 0x528, and each choice can be
        /// masked back out of that word.
        /// </summary>
        public enum EShuttle
        {
            NoShuttle,
            OneLevelShuttle     =0x08,
            TwoLevelShuttleSingleDrive =0x10,
            TwoLevelShuttleDoubleDrive =0x18,
        }
        private EShuttle mShuttle;
        public EShuttle Shuttle
        {
            get { return mShuttle; }
            set { mShuttle = value; }
        }

        /// <summary>
        /// Values are multiples of 0x20 inside mask 0x60. ServoMotor (0x60) equals Hydraulic |
        /// InductionMotor bitwise, so testing a single bit matches ServoMotor as well as the
        /// single-bit member; compare the masked value with == instead.
        /// </summary>
        public enum EUpDownMotion
        {
            NoUpDownMotion,
            Hydraulic          =0x20,
            InductionMotor     =0x40,
            ServoMotor         =0x60,
        }
        private EUpDownMotion mUpDownMotion;
        public EUpDownMotion UpDownMotion
        {
            get { return mUpDownMotion; }
            set { mUpDownMotion = value; }
        }

        /// <summary>
        /// Values fall inside mask 0x180. Free (0x180) is InductionMotor | ServoMotor, so compare
        /// the masked value with == rather than testing one bit. FwdRevMotion also decides what
        /// Filter returns for SpeedControl.
        /// </summary>
        public enum EForRevMotion
        {
            NoForRevMotion,
            InductionMotor          =0x80,
            ServoMotor              =0x100,
            Free                    =0x180,
        }
        private EForRevMotion mFwdRevMotion;
        public EForRevMotion FwdRevMotion
        {
            get { return mFwdRevMotion; }
            set { mFwdRevMotion = value; }
        }
        
        private bool mPalletDoor;
        public bool PalletDoor
        {
            get { return mPalletDoor; }
            set { mPalletDoor = value; }
        }

        /// <summary>
        /// OneSwitch is 0, and TwoSwitch sets bit 0x400, which lies outside every range used by the
        /// enums above.
        /// </summary>
        public enum ESpeedControl
        {
            OneSwitch,
            TwoSwitch = 0x400
        }
        /// <summary>
        /// Unlike every other enum field here, this one starts at a non-zero member: a fresh
        /// PLCOptions has SpeedControl = TwoSwitch, not OneSwitch.
        /// </summary>
        private ESpeedControl mSpeedControl = ESpeedControl.TwoSwitch; 
        public ESpeedControl SpeedControl 
        {
            get { return mSpeedControl; }
            set { mSpeedControl = value; }
        }

        private bool mLightBarrier;
        public bool LightBarrier
        {
            get { return mLightBarrier; }
            set { mLightBarrier = value; }
        }

        /// <summary>
        /// Starts group 5001, running through AutoFocusActive, HCCAlibrationOnExtPlate,
        /// HighPeakPower, HC2StepsPosGrt9mmMeasRngEq20mm, the two valve settings, AdaptiveOptics
        /// and NanoJoints.
        /// </summary>
        private bool mAutoFocusActive;
        [GroupSettings(5001)]
        public bool AutoFocusActive
        {
            get { return mAutoFocusActive; }
            set { mAutoFocusActive = value; }
        }
        private bool mHCCAlibrationOnExtPlate;
        public bool HCCAlibrationOnExtPlate
        {
            get { return mHCCAlibrationOnExtPlate; }
            set { mHCCAlibrationOnExtPlate = value; }
        }

        private bool mHighPeakPower;
        public bool HighPeakPower
        {
            get { return mHighPeakPower; }
            set { mHighPeakPower = value; }
        }
        private bool mHC2StepsPosGrt9mmMeasRngEq20mm;
        public bool HC2StepsPosGrt9mmMeasRngEq20mm
        {
            get { return mHC2StepsPosGrt9mmMeasRngEq20mm;}
            set { mHC2StepsPosGrt9mmMeasRngEq20mm = value; }
        }

        /// <summary>
        /// Shared by HighPressureValve and LowPressureValve; VoltageCtrl (0) is the default for
        /// both.
        /// </summary>
        public enum EControl
        {
            VoltageCtrl,
            CurrentCtrl
        }
        private EControl mHighPressureValve;
        public EControl HighPressureValve
        {
            get { return mHighPressureValve; }
            set { mHighPressureValve = value; }
        }

        private EControl mLowPressureValve;
        public EControl LowPressureValve
        {
            get { return mLowPressureValve; }
            set { mLowPressureValve = value; }
        }

        private bool mAdaptiveOptics;
        public bool AdaptiveOptics
        {
            get { return mAdaptiveOptics; }
            set { mAdaptiveOptics = value; }
        }
        private bool miNanoJoints;
        public bool NanoJoints
        {
            get { return miNanoJoints; }
            set { miNanoJoints = value; }
        }

        /// <summary>
        /// Starts group 5002, the ten flags from ExternalStartStop through
        /// ActivateAutoNozzleChanger; all of them start false.
        /// </summary>
        private bool mExternalStartStop;
        [GroupSettings(5002)]
        public bool ExternalStartStop
        {
            get { return mExternalStartStop; }
            set { mExternalStartStop = value; }
        }

        private bool mModeSelectedViaExtKeys;
        public bool ModeSelectedViaExtKeys
        {
            get { return mModeSelectedViaExtKeys; }
            set { mModeSelectedViaExtKeys = value; }
        }

        private bool mZAxisDynamic;
        public bool ZAxisDynamic
        {
            get { return mZAxisDynamic; }
            set { mZAxisDynamic = value; }
        }
   
        private bool mActivateExhaustSystem;
        public bool ActivateExhaustSystem
        {
            get { return mActivateExhaustSystem; }
            set { mActivateExhaustSystem = value; }
        }
        private bool mActivateSheetEdgeFunction;
        public bool ActivateSheetEdgeFunction
        {
            get { return mActivateSheetEdgeFunction; }
            set { mActivateSheetEdgeFunction = value; }
        }

        private bool mAutoLubActivate;
        public bool AutoLubActivate
        {
            get { return mAutoLubActivate; }
            set { mAutoLubActivate = value; }
        }
        private bool mAutoChipConveyorActivate;
        public bool AutoChipConveyorActivate
        {
            get { return mAutoChipConveyorActivate; }
            set { mAutoChipConveyorActivate = value; }
        }
        private bool mAutoExhaustActivate;
        public bool AutoExhaustActivate
        {
            get { return mAutoExhaustActivate; }
            set { mAutoExhaustActivate = value; }
        }

        private bool mEnableParkPosAtPgmEnd;
        public bool EnableParkPosAtPgmEnd
        {
            get { return mEnableParkPosAtPgmEnd; }
            set { mEnableParkPosAtPgmEnd = value; }
        }

        private bool mActivateAutoNozzleChanger;
        public bool ActivateAutoNozzleChanger
        {
            get { return mActivateAutoNozzleChanger; }
            set { mActivateAutoNozzleChanger = value; }
        }

        /// <summary>
        /// Starts group 5003, the last group, covering EStopInput through BeamModeIndex; these
        /// flags also start false.
        /// </summary>
        private bool mEStopInput;
        [GroupSettings(5003)]
        public bool EStopInput
        {
            get { return mEStopInput; }
            set { mEStopInput = value; }
        }

        private bool mFieldBusModelDevice;
        public bool FieldBusModelDevice
        {
            get { return mFieldBusModelDevice; }
            set { mFieldBusModelDevice = value; }
        }
        private bool mAxisDevice;
        public bool AxisDevice
        {
            get { return mAxisDevice; }
            set { mAxisDevice = value; }
        }
        private bool mExhaustDevice;
        public bool ExhaustDevice
        {
            get { return mExhaustDevice; }
            set { mExhaustDevice = value; }
        }
        private bool mHeigthControl;
        public bool HeigthControl
        {
            get { return mHeigthControl; }
            set { mHeigthControl = value; }
        }

        private bool mLaserDevice;
        public bool LaserDevice
        {
            get { return mLaserDevice; }
            set { mLaserDevice = value; }
        }
        private bool mNoCollisionInput;
        public bool NoCollisionInput
        {
            get { return mNoCollisionInput; }
            set { mNoCollisionInput = value; }
        }
        private bool mBeamModeIndex;
        public bool BeamModeIndex
        {
            get { return mBeamModeIndex; }
            set { mBeamModeIndex = value; }
        }
        #endregion
        /// <summary>
        /// Takes a property name and returns false only for "SpeedControl" while FwdRevMotion is
        /// not InductionMotor. Any other name, including null or an unknown name, gives true.
        /// </summary>
        public bool Filter(string name)
        {
            // The match is exact and case-sensitive, so "speedcontrol" falls through to true.
            // Renaming the SpeedControl property means changing this literal as well.
            if (name == "SpeedControl")
            {
                // Only InductionMotor (0x80) yields true. With FwdRevMotion set to ServoMotor
                // (0x100), Free (0x180) or NoForRevMotion, Filter("SpeedControl") returns false.
                // The stored SpeedControl value is kept either way.
                return (FwdRevMotion == EForRevMotion.InductionMotor);
            }
            return true;
        }

        /// <summary>
        /// Compares this object with obj property by property, covering every property except Name,
        /// using == in one short-circuit chain. Doubles must match exactly, with 0.0 equal to -0.0
        /// and NaN never equal, and enums compare by numeric value.
        /// </summary>
        public override bool Equals(object obj)
        {
            // The cast is unchecked: a different type throws InvalidCastException, and null throws
            // NullReferenceException at the first property read instead of returning false.
            PLCOptions obj1 = (PLCOptions)obj;
            if (obj1.ActivateExhaustSystem == ActivateExhaustSystem &&
                obj1.AutoFocusActive == AutoFocusActive &&
                obj1.AxisDevice == AxisDevice &&
                obj1.ChipConveyorTime == ChipConveyorTime &&
                obj1.DelayForStopAbort == DelayForStopAbort &&
                obj1.DelayForStopPause == DelayForStopPause &&
                obj1.EStopInput == EStopInput &&
                obj1.ExhaustDevice == ExhaustDevice &&
                obj1.FieldBusModelDevice == FieldBusModelDevice &&
                obj1.GreaseLubCycleTime == GreaseLubCycleTime &&
                obj1.HCCAlibrationOnExtPlate == HCCAlibrationOnExtPlate &&
                obj1.HeigthControl == HeigthControl &&
                obj1.HighPressureValve == HighPressureValve &&
                obj1.JogKeys == JogKeys &&
                obj1.LaserCutHeadType == LaserCutHeadType &&
                obj1.LaserDevice == LaserDevice &&
                obj1.LaserType == LaserType &&
                obj1.LowPressureValve == LowPressureValve &&
                obj1.AdaptiveOptics == AdaptiveOptics &&
                obj1.NanoJoints == NanoJoints &&
                obj1.MachineOrigin == MachineOrigin &&
                obj1.ModeSelectedViaExtKeys == ModeSelectedViaExtKeys &&
                obj1.NoCollisionInput == NoCollisionInput &&
                obj1.OverrideKeys == OverrideKeys &&
                obj1.OilLubCycleTime == OilLubCycleTime &&
                obj1.Parameter0 == Parameter0 &&
                obj1.Parameter1 == Parameter1 &&
                obj1.AccDec == AccDec &&
                obj1.RampTime == RampTime &&
                obj1.Parameter2 == Parameter2 &&
                obj1.Parameter3 == Parameter3 &&
                obj1.Parameter4 == Parameter4 &&
                obj1.Parameter5 == Parameter5 &&
                obj1.Parameter6 == Parameter6 &&
                obj1.Parameter7 == Parameter7 &&
                obj1.Parameter8 == Parameter8 &&
                obj1.ExternalStartStop == ExternalStartStop &&
                obj1.HC2StepsPosGrt9mmMeasRngEq20mm == HC2StepsPosGrt9mmMeasRngEq20mm &&
                obj1.HighPeakPower == HighPeakPower &&
                obj1.ZAxisDynamic == ZAxisDynamic &&
                obj1.NozzleCleanActive == NozzleCleanActive &&
                obj1.HCCalibrationAfterNozzleClean == HCCalibrationAfterNozzleClean &&
                obj1.XAxisLimitChange == XAxisLimitChange &&
                obj1.Brush == Brush &&
                obj1.BasedOn == BasedOn &&
                obj1.StateOfPgm == StateOfPgm &&
                obj1.Pallet == Pallet &&
                obj1.PalletLock == PalletLock &&
                obj1.Shuttle == Shuttle &&
                obj1.UpDownMotion == UpDownMotion &&
                obj1.FwdRevMotion == FwdRevMotion &&
                obj1.ActivateTandemOperation == ActivateTandemOperation &&
                obj1.DeactivateRedZoneStop == DeactivateRedZoneStop &&
                obj1.ActivateSheetEdgeFunction == ActivateSheetEdgeFunction &&
                obj1.AutoLubActivate == AutoLubActivate &&
                obj1.AutoChipConveyorActivate == AutoChipConveyorActivate &&
                obj1.AutoExhaustActivate == AutoExhaustActivate &&
                obj1.EnableParkPosAtPgmEnd == EnableParkPosAtPgmEnd &&
                obj1.ActivateAutoNozzleChanger == ActivateAutoNozzleChanger &&
                obj1.PalletDoor == PalletDoor &&
                obj1.SpeedControl == SpeedControl &&
                obj1.BeamModeIndex == BeamModeIndex &&
                obj1.LightBarrier == LightBarrier)
            {
                return true;
            }
            else return false;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
    }
}

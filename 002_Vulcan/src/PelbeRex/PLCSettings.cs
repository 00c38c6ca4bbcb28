/*
 * Bundles three PLC settings blocks, the options, the miscellaneous control parameters and the key
 * assignments, into one object that can be compared with another by content. Each block sits
 * behind a plain get/set property marked with a SettingsName attribute whose argument is one of
 * the SettingType ids, so the id travels with the property as metadata. Equals first requires this
 * object's MiscControlParams to be set. It then casts the argument and walks one long
 * short-circuit chain of == tests across named members of all three blocks. GetHashCode keeps the
 * object default, so hashing follows the instance while Equals follows the compared members.
 */
using CAMLib;
using System;

namespace PelbeRex
{
    /// <summary>
    /// Text ids of the PLC settings blocks, the ids AllSettings shows them under.
    /// </summary>
    public static class SettingType
    {
        /// <summary>
        /// The ids are const fields so they can serve as SettingsName attribute arguments, which C#
        /// accepts only as constant expressions. Each property in PLCSettings takes the constant of
        /// the same name: PLCOptions is tagged with 17, MiscControlParams with 13 and PLCKeys with
        /// 12. The three values are distinct, so no two blocks share an id. Const values are copied
        /// into every compiled use site, so a changed value reaches other assemblies only after
        /// they are rebuilt. Reordering the declarations here leaves the values unchanged.
        /// </summary>
        public const int PLCOptions = 17, MiscControlParams = 13, PLCKeys = 12;
    }

    /// <summary>
    /// Holds one instance of each settings block and defines equality by their content. There is no
    /// constructor and no field initializer, so a new PLCSettings has all three blocks at their
    /// default values until the setters run. In that state Equals returns false for any argument.
    /// The properties neither validate nor transform what they store, so the members Equals later
    /// reads are exactly those of the blocks last assigned. Apart from the three properties, the
    /// class's only members are Equals and GetHashCode.
    /// </summary>
    public class PLCSettings
    {
        /// <summary>
        /// Backing store for the options block; only the PLCOptions setter writes it, and the rest
        /// of the class reads it only through the getter. Equals reads it through the property once
        /// for every options member it compares. It does not test it for null first, unlike
        /// MiscControlParams. This block therefore has to hold a readable value whenever Equals is
        /// called on an object whose MiscControlParams is set.
        /// </summary>
        private PLCOptions mPLCOptions;
        /// <summary>
        /// PLCOptions
        /// </summary>
        [SettingsName(SettingType.PLCOptions)]
        public PLCOptions PLCOptions
        {
            // Returns the field with no null check and no fallback value, so a block that was
            // never assigned comes back as the field's default value.
            get { return mPLCOptions; }
            // Stores whatever is assigned, null included if the type allows it, with no
            // validation, conversion or change notification. Equals is the only code in this class
            // that later looks inside the stored block.
            set { mPLCOptions = value; }
        }
        /// <summary>
        /// Backing store for the miscellaneous block and the one field whose state gates Equals:
        /// while it is null, Equals returns false before it even casts the argument. Only the
        /// setter assigns it. The gate looks at this field alone, so assigning MiscControlParams is
        /// what switches on the full member comparison, whether or not PLCOptions and PLCKeys were
        /// ever assigned.
        /// </summary>
        private MiscControlParams mMiscControlParams;
        /// <summary>
        /// MiscControlParams
        /// </summary>
        [SettingsName(SettingType.MiscControlParams)]
        public MiscControlParams MiscControlParams
        {
            // Plain read of the field. Equals calls it once for the null test and again for every
            // miscellaneous parameter it compares, so all those comparisons see the same stored
            // block as long as the setter is not called meanwhile.
            get { return mMiscControlParams; }
            // Assigning null here returns the object to the state where Equals yields false for
            // every argument. Assigning a non-null block lets Equals go on to the full
            // member-by-member comparison of all three blocks.
            set { mMiscControlParams = value; }
        }
        /// <summary>
        /// Backing store for the key block, written only by the setter. Equals reaches the
        /// individual key entries through it and reads their Type, Function and Text2 members. As
        /// with PLCOptions, it performs no null test on this field before the first key comparison.
        /// </summary>
        private PLCKeys mPLCKeys;
        /// <summary>
        /// PLCKeys
        /// </summary>
        [SettingsName(SettingType.PLCKeys)]
        public PLCKeys PLCKeys
        {
            // Returns the stored key block unchanged. Each key entry that Equals compares, such as
            // PLCKey3_S5, is reached through this getter and then through that entry's own
            // property on the block.
            get { return mPLCKeys; }
            // Stores the assigned key block without checks. Which key entries, and which of their
            // members, take part in equality is fixed by the list in Equals, not by anything done
            // here.
            set { mPLCKeys = value; }
        }

        /// <summary>
        /// Returns false when this object's MiscControlParams is null. Otherwise it casts obj to
        /// PLCSettings and returns true only when every member pair named in the condition compares
        /// equal with ==. Members of the blocks that the condition does not name never influence
        /// the result. A property added to PLCOptions, MiscControlParams or a key entry is
        /// therefore ignored by equality until a matching line is added to the chain. The chain
        /// stops at the first unequal pair, so later getters are not called.
        /// </summary>
        public override bool Equals(object obj)
        {
            // The null test looks only at this object's MiscControlParams. Its PLCOptions and
            // PLCKeys, and all three blocks of the argument, are read later without any test. The
            // precondition for a call past this point is therefore an argument whose three blocks,
            // and each listed key entry on both sides, hold readable values.
            if (this.MiscControlParams == null)
            {
                // This return comes before the cast. So while this object's MiscControlParams is
                // null, any obj yields false without an exception: null, an object of another
                // type, a PLCSettings with identical blocks, or this very instance.
                return false;
            }

            // The direct cast is the only type check. An obj that is neither a PLCSettings nor a
            // subclass of it makes the cast throw InvalidCastException. A null obj passes the cast
            // as null, so the next line throws NullReferenceException when it reads PLCOptions.
            // Callers therefore pass a non-null PLCSettings whenever this object's
            // MiscControlParams is set.
            PLCSettings polSettings = (PLCSettings)obj;
            // The argument's three blocks are read once into locals so the chain below can name
            // them briefly. This object's blocks are instead read through their properties at
            // every single comparison.
            PLCOptions polOptions = polSettings.PLCOptions;
            // Holds the argument's key block. Each key entry below is reached through it, for
            // example polKeys.PLCKey1_F1.Type, which needs both the block and that entry to be set
            // when the comparison is reached.
            PLCKeys polKeys = polSettings.PLCKeys;
            // Holds the argument's miscellaneous block. It is first dereferenced only after every
            // options and key comparison has matched, because && evaluates its operands left to
            // right and skips the rest once one is false. If it is null, that first read of
            // Collimating_Lens_Temperature throws NullReferenceException, and only when all
            // earlier pairs were equal.
            MiscControlParams miscControlParams = polSettings.MiscControlParams;

            // Each operand compares one member of the argument with the same member of this
            // object, using the == that the member's type defines. For a class type without its
            // own == operator, this is a reference comparison. The order is: options from
            // ActivateExhaustSystem to LightBarrier, then Type, Function and Text2 of each key
            // entry, then the miscellaneous parameters, with PLCOptions.BeamModeIndex placed after
            // GasConfiguration. Keys 1 to 11 each have F1 to F7 and S3 to S6, and key 12 has only
            // F1 to F7.
            if (polOptions.ActivateExhaustSystem == this.PLCOptions.ActivateExhaustSystem &&
                polOptions.AutoFocusActive == this.PLCOptions.AutoFocusActive &&
                polOptions.AxisDevice == this.PLCOptions.AxisDevice &&
                polOptions.ChipConveyorTime == this.PLCOptions.ChipConveyorTime &&
                polOptions.DelayForStopAbort == this.PLCOptions.DelayForStopAbort &&
                polOptions.DelayForStopPause == this.PLCOptions.DelayForStopPause &&
                polOptions.EStopInput == this.PLCOptions.EStopInput &&
                polOptions.ExhaustDevice == this.PLCOptions.ExhaustDevice &&
                polOptions.FieldBusModelDevice == this.PLCOptions.FieldBusModelDevice &&
                polOptions.GreaseLubCycleTime == this.PLCOptions.GreaseLubCycleTime &&
                polOptions.HCCAlibrationOnExtPlate == this.PLCOptions.HCCAlibrationOnExtPlate &&
                polOptions.HeigthControl == this.PLCOptions.HeigthControl &&
                polOptions.HighPressureValve == this.PLCOptions.HighPressureValve &&
                polOptions.JogKeys == this.PLCOptions.JogKeys &&
                polOptions.LaserCutHeadType == this.PLCOptions.LaserCutHeadType &&
                polOptions.LaserDevice == this.PLCOptions.LaserDevice &&
                polOptions.LaserType == this.PLCOptions.LaserType &&
                polOptions.LowPressureValve == this.PLCOptions.LowPressureValve &&
                polOptions.AdaptiveOptics == this.PLCOptions.AdaptiveOptics &&
                polOptions.NanoJoints == this.PLCOptions.NanoJoints &&
                polOptions.MachineOrigin == this.PLCOptions.MachineOrigin &&
                polOptions.ModeSelectedViaExtKeys == this.PLCOptions.ModeSelectedViaExtKeys &&
                polOptions.NoCollisionInput == this.PLCOptions.NoCollisionInput &&
                polOptions.OverrideKeys == this.PLCOptions.OverrideKeys &&
                polOptions.OilLubCycleTime == this.PLCOptions.OilLubCycleTime &&
                polOptions.Parameter0 == this.PLCOptions.Parameter0 &&
                polOptions.Parameter1 == this.PLCOptions.Parameter1 &&
                polOptions.AccDec == this.PLCOptions.AccDec &&
                polOptions.RampTime == this.PLCOptions.RampTime &&
                polOptions.Parameter2 == this.PLCOptions.Parameter2 &&
                polOptions.Parameter3 == this.PLCOptions.Parameter3 &&
                polOptions.Parameter4 == this.PLCOptions.Parameter4 &&
                polOptions.Parameter5 == this.PLCOptions.Parameter5 &&
                polOptions.Parameter6 == this.PLCOptions.Parameter6 &&
                polOptions.Parameter7 == this.PLCOptions.Parameter7 &&
                polOptions.Parameter8 == this.PLCOptions.Parameter8 &&
                polOptions.ExternalStartStop == this.PLCOptions.ExternalStartStop &&
                polOptions.HC2StepsPosGrt9mmMeasRngEq20mm == this.PLCOptions.HC2StepsPosGrt9mmMeasRngEq20mm &&
                polOptions.HighPeakPower == this.PLCOptions.HighPeakPower &&
                polOptions.ZAxisDynamic == this.PLCOptions.ZAxisDynamic &&
                polOptions.NozzleCleanActive == this.PLCOptions.NozzleCleanActive &&
                polOptions.HCCalibrationAfterNozzleClean == this.PLCOptions.HCCalibrationAfterNozzleClean &&
                polOptions.XAxisLimitChange == this.PLCOptions.XAxisLimitChange &&
                polOptions.Brush == this.PLCOptions.Brush &&
                polOptions.BasedOn == this.PLCOptions.BasedOn &&
                polOptions.StateOfPgm == this.PLCOptions.StateOfPgm &&
                polOptions.Pallet == this.PLCOptions.Pallet &&
                polOptions.PalletLock == this.PLCOptions.PalletLock &&
                polOptions.Shuttle == this.PLCOptions.Shuttle &&
                polOptions.UpDownMotion == this.PLCOptions.UpDownMotion &&
                polOptions.FwdRevMotion == this.PLCOptions.FwdRevMotion &&
                polOptions.ActivateTandemOperation == this.PLCOptions.ActivateTandemOperation &&
                polOptions.DeactivateRedZoneStop == this.PLCOptions.DeactivateRedZoneStop &&
                polOptions.ActivateSheetEdgeFunction == this.PLCOptions.ActivateSheetEdgeFunction &&
                polOptions.AutoLubActivate == this.PLCOptions.AutoLubActivate &&
                polOptions.AutoChipConveyorActivate == this.PLCOptions.AutoChipConveyorActivate &&
                polOptions.AutoExhaustActivate == this.PLCOptions.AutoExhaustActivate &&
                polOptions.EnableParkPosAtPgmEnd == this.PLCOptions.EnableParkPosAtPgmEnd &&
                polOptions.ActivateAutoNozzleChanger == this.PLCOptions.ActivateAutoNozzleChanger &&
                polOptions.PalletDoor == this.PLCOptions.PalletDoor &&
                polOptions.SpeedControl == this.PLCOptions.SpeedControl &&
                polOptions.LightBarrier == this.PLCOptions.LightBarrier &&

                polKeys.PLCKey1_F1.Type == this.PLCKeys.PLCKey1_F1.Type &&
                polKeys.PLCKey1_F1.Function == this.PLCKeys.PLCKey1_F1.Function &&
                polKeys.PLCKey1_F1.Text2 == this.PLCKeys.PLCKey1_F1.Text2 &&
                polKeys.PLCKey1_F2.Type == this.PLCKeys.PLCKey1_F2.Type &&
                polKeys.PLCKey1_F2.Function == this.PLCKeys.PLCKey1_F2.Function &&
                polKeys.PLCKey1_F2.Text2 == this.PLCKeys.PLCKey1_F2.Text2 &&
                polKeys.PLCKey1_F3.Type == this.PLCKeys.PLCKey1_F3.Type &&
                polKeys.PLCKey1_F3.Function == this.PLCKeys.PLCKey1_F3.Function &&
                polKeys.PLCKey1_F3.Text2 == this.PLCKeys.PLCKey1_F3.Text2 &&
                polKeys.PLCKey1_F4.Type == this.PLCKeys.PLCKey1_F4.Type &&
                polKeys.PLCKey1_F4.Function == this.PLCKeys.PLCKey1_F4.Function &&
                polKeys.PLCKey1_F4.Text2 == this.PLCKeys.PLCKey1_F4.Text2 &&
                polKeys.PLCKey1_F5.Type == this.PLCKeys.PLCKey1_F5.Type &&
                polKeys.PLCKey1_F5.Function == this.PLCKeys.PLCKey1_F5.Function &&
                polKeys.PLCKey1_F5.Text2 == this.PLCKeys.PLCKey1_F5.Text2 &&
                polKeys.PLCKey1_F6.Type == this.PLCKeys.PLCKey1_F6.Type &&
                polKeys.PLCKey1_F6.Function == this.PLCKeys.PLCKey1_F6.Function &&
                polKeys.PLCKey1_F6.Text2 == this.PLCKeys.PLCKey1_F6.Text2 &&
                polKeys.PLCKey1_F7.Type == this.PLCKeys.PLCKey1_F7.Type &&
                polKeys.PLCKey1_F7.Function == this.PLCKeys.PLCKey1_F7.Function &&
                polKeys.PLCKey1_F7.Text2 == this.PLCKeys.PLCKey1_F7.Text2 &&
                polKeys.PLCKey1_S3.Type == this.PLCKeys.PLCKey1_S3.Type &&
                polKeys.PLCKey1_S3.Function == this.PLCKeys.PLCKey1_S3.Function &&
                polKeys.PLCKey1_S3.Text2 == this.PLCKeys.PLCKey1_S3.Text2 &&
                polKeys.PLCKey1_S4.Type == this.PLCKeys.PLCKey1_S4.Type &&
                polKeys.PLCKey1_S4.Function == this.PLCKeys.PLCKey1_S4.Function &&
                polKeys.PLCKey1_S4.Text2 == this.PLCKeys.PLCKey1_S4.Text2 &&
                polKeys.PLCKey1_S5.Type == this.PLCKeys.PLCKey1_S5.Type &&
                polKeys.PLCKey1_S5.Function == this.PLCKeys.PLCKey1_S5.Function &&
                polKeys.PLCKey1_S5.Text2 == this.PLCKeys.PLCKey1_S5.Text2 &&
                polKeys.PLCKey1_S6.Type == this.PLCKeys.PLCKey1_S6.Type &&
                polKeys.PLCKey1_S6.Function == this.PLCKeys.PLCKey1_S6.Function &&
                polKeys.PLCKey1_S6.Text2 == this.PLCKeys.PLCKey1_S6.Text2 &&
                polKeys.PLCKey2_F1.Type == this.PLCKeys.PLCKey2_F1.Type &&
                polKeys.PLCKey2_F1.Function == this.PLCKeys.PLCKey2_F1.Function &&
                polKeys.PLCKey2_F1.Text2 == this.PLCKeys.PLCKey2_F1.Text2 &&
                polKeys.PLCKey2_F2.Type == this.PLCKeys.PLCKey2_F2.Type &&
                polKeys.PLCKey2_F2.Function == this.PLCKeys.PLCKey2_F2.Function &&
                polKeys.PLCKey2_F2.Text2 == this.PLCKeys.PLCKey2_F2.Text2 &&
                polKeys.PLCKey2_F3.Type == this.PLCKeys.PLCKey2_F3.Type &&
                polKeys.PLCKey2_F3.Function == this.PLCKeys.PLCKey2_F3.Function &&
                polKeys.PLCKey2_F3.Text2 == this.PLCKeys.PLCKey2_F3.Text2 &&
                polKeys.PLCKey2_F4.Type == this.PLCKeys.PLCKey2_F4.Type &&
                polKeys.PLCKey2_F4.Function == this.PLCKeys.PLCKey2_F4.Function &&
                polKeys.PLCKey2_F4.Text2 == this.PLCKeys.PLCKey2_F4.Text2 &&
                polKeys.PLCKey2_F5.Type == this.PLCKeys.PLCKey2_F5.Type &&
                polKeys.PLCKey2_F5.Function == this.PLCKeys.PLCKey2_F5.Function &&
                polKeys.PLCKey2_F5.Text2 == this.PLCKeys.PLCKey2_F5.Text2 &&
                polKeys.PLCKey2_F6.Type == this.PLCKeys.PLCKey2_F6.Type &&
                polKeys.PLCKey2_F6.Function == this.PLCKeys.PLCKey2_F6.Function &&
                polKeys.PLCKey2_F6.Text2 == this.PLCKeys.PLCKey2_F6.Text2 &&
                polKeys.PLCKey2_F7.Type == this.PLCKeys.PLCKey2_F7.Type &&
                polKeys.PLCKey2_F7.Function == this.PLCKeys.PLCKey2_F7.Function &&
                polKeys.PLCKey2_F7.Text2 == this.PLCKeys.PLCKey2_F7.Text2 &&
                polKeys.PLCKey2_S3.Type == this.PLCKeys.PLCKey2_S3.Type &&
                polKeys.PLCKey2_S3.Function == this.PLCKeys.PLCKey2_S3.Function &&
                polKeys.PLCKey2_S3.Text2 == this.PLCKeys.PLCKey2_S3.Text2 &&
                polKeys.PLCKey2_S4.Type == this.PLCKeys.PLCKey2_S4.Type &&
                polKeys.PLCKey2_S4.Function == this.PLCKeys.PLCKey2_S4.Function &&
                polKeys.PLCKey2_S4.Text2 == this.PLCKeys.PLCKey2_S4.Text2 &&
                polKeys.PLCKey2_S5.Type == this.PLCKeys.PLCKey2_S5.Type &&
                polKeys.PLCKey2_S5.Function == this.PLCKeys.PLCKey2_S5.Function &&
                polKeys.PLCKey2_S5.Text2 == this.PLCKeys.PLCKey2_S5.Text2 &&
                polKeys.PLCKey2_S6.Type == this.PLCKeys.PLCKey2_S6.Type &&
                polKeys.PLCKey2_S6.Function == this.PLCKeys.PLCKey2_S6.Function &&
                polKeys.PLCKey2_S6.Text2 == this.PLCKeys.PLCKey2_S6.Text2 &&
                polKeys.PLCKey3_F1.Type == this.PLCKeys.PLCKey3_F1.Type &&
                polKeys.PLCKey3_F1.Function == this.PLCKeys.PLCKey3_F1.Function &&
                polKeys.PLCKey3_F1.Text2 == this.PLCKeys.PLCKey3_F1.Text2 &&
                polKeys.PLCKey3_F2.Type == this.PLCKeys.PLCKey3_F2.Type &&
                polKeys.PLCKey3_F2.Function == this.PLCKeys.PLCKey3_F2.Function &&
                polKeys.PLCKey3_F2.Text2 == this.PLCKeys.PLCKey3_F2.Text2 &&
                polKeys.PLCKey3_F3.Type == this.PLCKeys.PLCKey3_F3.Type &&
                polKeys.PLCKey3_F3.Function == this.PLCKeys.PLCKey3_F3.Function &&
                polKeys.PLCKey3_F3.Text2 == this.PLCKeys.PLCKey3_F3.Text2 &&
                polKeys.PLCKey3_F4.Type == this.PLCKeys.PLCKey3_F4.Type &&
                polKeys.PLCKey3_F4.Function == this.PLCKeys.PLCKey3_F4.Function &&
                polKeys.PLCKey3_F4.Text2 == this.PLCKeys.PLCKey3_F4.Text2 &&
                polKeys.PLCKey3_F5.Type == this.PLCKeys.PLCKey3_F5.Type &&
                polKeys.PLCKey3_F5.Function == this.PLCKeys.PLCKey3_F5.Function &&
                polKeys.PLCKey3_F5.Text2 == this.PLCKeys.PLCKey3_F5.Text2 &&
                polKeys.PLCKey3_F6.Type == this.PLCKeys.PLCKey3_F6.Type &&
                polKeys.PLCKey3_F6.Function == this.PLCKeys.PLCKey3_F6.Function &&
                polKeys.PLCKey3_F6.Text2 == this.PLCKeys.PLCKey3_F6.Text2 &&
                polKeys.PLCKey3_F7.Type == this.PLCKeys.PLCKey3_F7.Type &&
                polKeys.PLCKey3_F7.Function == this.PLCKeys.PLCKey3_F7.Function &&
                polKeys.PLCKey3_F7.Text2 == this.PLCKeys.PLCKey3_F7.Text2 &&
                polKeys.PLCKey3_S3.Type == this.PLCKeys.PLCKey3_S3.Type &&
                polKeys.PLCKey3_S3.Function == this.PLCKeys.PLCKey3_S3.Function &&
                polKeys.PLCKey3_S3.Text2 == this.PLCKeys.PLCKey3_S3.Text2 &&
                polKeys.PLCKey3_S4.Type == this.PLCKeys.PLCKey3_S4.Type &&
                polKeys.PLCKey3_S4.Function == this.PLCKeys.PLCKey3_S4.Function &&
                polKeys.PLCKey3_S4.Text2 == this.PLCKeys.PLCKey3_S4.Text2 &&
                polKeys.PLCKey3_S5.Type == this.PLCKeys.PLCKey3_S5.Type &&
                polKeys.PLCKey3_S5.Function == this.PLCKeys.PLCKey3_S5.Function &&
                polKeys.PLCKey3_S5.Text2 == this.PLCKeys.PLCKey3_S5.Text2 &&
                polKeys.PLCKey3_S6.Type == this.PLCKeys.PLCKey3_S6.Type &&
                polKeys.PLCKey3_S6.Function == this.PLCKeys.PLCKey3_S6.Function &&
                polKeys.PLCKey3_S6.Text2 == this.PLCKeys.PLCKey3_S6.Text2 &&
                polKeys.PLCKey4_F1.Type == this.PLCKeys.PLCKey4_F1.Type &&
                polKeys.PLCKey4_F1.Function == this.PLCKeys.PLCKey4_F1.Function &&
                polKeys.PLCKey4_F1.Text2 == this.PLCKeys.PLCKey4_F1.Text2 &&
                polKeys.PLCKey4_F2.Type == this.PLCKeys.PLCKey4_F2.Type &&
                polKeys.PLCKey4_F2.Function == this.PLCKeys.PLCKey4_F2.Function &&
                polKeys.PLCKey4_F2.Text2 == this.PLCKeys.PLCKey4_F2.Text2 &&
                polKeys.PLCKey4_F3.Type == this.PLCKeys.PLCKey4_F3.Type &&
                polKeys.PLCKey4_F3.Function == this.PLCKeys.PLCKey4_F3.Function &&
                polKeys.PLCKey4_F3.Text2 == this.PLCKeys.PLCKey4_F3.Text2 &&
                polKeys.PLCKey4_F4.Type == this.PLCKeys.PLCKey4_F4.Type &&
                polKeys.PLCKey4_F4.Function == this.PLCKeys.PLCKey4_F4.Function &&
                polKeys.PLCKey4_F4.Text2 == this.PLCKeys.PLCKey4_F4.Text2 &&
                polKeys.PLCKey4_F5.Type == this.PLCKeys.PLCKey4_F5.Type &&
                polKeys.PLCKey4_F5.Function == this.PLCKeys.PLCKey4_F5.Function &&
                polKeys.PLCKey4_F5.Text2 == this.PLCKeys.PLCKey4_F5.Text2 &&
                polKeys.PLCKey4_F6.Type == this.PLCKeys.PLCKey4_F6.Type &&
                polKeys.PLCKey4_F6.Function == this.PLCKeys.PLCKey4_F6.Function &&
                polKeys.PLCKey4_F6.Text2 == this.PLCKeys.PLCKey4_F6.Text2 &&
                polKeys.PLCKey4_F7.Type == this.PLCKeys.PLCKey4_F7.Type &&
                polKeys.PLCKey4_F7.Function == this.PLCKeys.PLCKey4_F7.Function &&
                polKeys.PLCKey4_F7.Text2 == this.PLCKeys.PLCKey4_F7.Text2 &&
                polKeys.PLCKey4_S3.Type == this.PLCKeys.PLCKey4_S3.Type &&
                polKeys.PLCKey4_S3.Function == this.PLCKeys.PLCKey4_S3.Function &&
                polKeys.PLCKey4_S3.Text2 == this.PLCKeys.PLCKey4_S3.Text2 &&
                polKeys.PLCKey4_S4.Type == this.PLCKeys.PLCKey4_S4.Type &&
                polKeys.PLCKey4_S4.Function == this.PLCKeys.PLCKey4_S4.Function &&
                polKeys.PLCKey4_S4.Text2 == this.PLCKeys.PLCKey4_S4.Text2 &&
                polKeys.PLCKey4_S5.Type == this.PLCKeys.PLCKey4_S5.Type &&
                polKeys.PLCKey4_S5.Function == this.PLCKeys.PLCKey4_S5.Function &&
                polKeys.PLCKey4_S5.Text2 == this.PLCKeys.PLCKey4_S5.Text2 &&
                polKeys.PLCKey4_S6.Type == this.PLCKeys.PLCKey4_S6.Type &&
                polKeys.PLCKey4_S6.Function == this.PLCKeys.PLCKey4_S6.Function &&
                polKeys.PLCKey4_S6.Text2 == this.PLCKeys.PLCKey4_S6.Text2 &&
                polKeys.PLCKey5_F1.Type == this.PLCKeys.PLCKey5_F1.Type &&
                polKeys.PLCKey5_F1.Function == this.PLCKeys.PLCKey5_F1.Function &&
                polKeys.PLCKey5_F1.Text2 == this.PLCKeys.PLCKey5_F1.Text2 &&
                polKeys.PLCKey5_F2.Type == this.PLCKeys.PLCKey5_F2.Type &&
                polKeys.PLCKey5_F2.Function == this.PLCKeys.PLCKey5_F2.Function &&
                polKeys.PLCKey5_F2.Text2 == this.PLCKeys.PLCKey5_F2.Text2 &&
                polKeys.PLCKey5_F3.Type == this.PLCKeys.PLCKey5_F3.Type &&
                polKeys.PLCKey5_F3.Function == this.PLCKeys.PLCKey5_F3.Function &&
                polKeys.PLCKey5_F3.Text2 == this.PLCKeys.PLCKey5_F3.Text2 &&
                polKeys.PLCKey5_F4.Type == this.PLCKeys.PLCKey5_F4.Type &&
                polKeys.PLCKey5_F4.Function == this.PLCKeys.PLCKey5_F4.Function &&
                polKeys.PLCKey5_F4.Text2 == this.PLCKeys.PLCKey5_F4.Text2 &&
                polKeys.PLCKey5_F5.Type == this.PLCKeys.PLCKey5_F5.Type &&
                polKeys.PLCKey5_F5.Function == this.PLCKeys.PLCKey5_F5.Function &&
                polKeys.PLCKey5_F5.Text2 == this.PLCKeys.PLCKey5_F5.Text2 &&
                polKeys.PLCKey5_F6.Type == this.PLCKeys.PLCKey5_F6.Type &&
                polKeys.PLCKey5_F6.Function == this.PLCKeys.PLCKey5_F6.Function &&
                polKeys.PLCKey5_F6.Text2 == this.PLCKeys.PLCKey5_F6.Text2 &&
                polKeys.PLCKey5_F7.Type == this.PLCKeys.PLCKey5_F7.Type &&
                polKeys.PLCKey5_F7.Function == this.PLCKeys.PLCKey5_F7.Function &&
                polKeys.PLCKey5_F7.Text2 == this.PLCKeys.PLCKey5_F7.Text2 &&
                polKeys.PLCKey5_S3.Type == this.PLCKeys.PLCKey5_S3.Type &&
                polKeys.PLCKey5_S3.Function == this.PLCKeys.PLCKey5_S3.Function &&
                polKeys.PLCKey5_S3.Text2 == this.PLCKeys.PLCKey5_S3.Text2 &&
                polKeys.PLCKey5_S4.Type == this.PLCKeys.PLCKey5_S4.Type &&
                polKeys.PLCKey5_S4.Function == this.PLCKeys.PLCKey5_S4.Function &&
                polKeys.PLCKey5_S4.Text2 == this.PLCKeys.PLCKey5_S4.Text2 &&
                polKeys.PLCKey5_S5.Type == this.PLCKeys.PLCKey5_S5.Type &&
                polKeys.PLCKey5_S5.Function == this.PLCKeys.PLCKey5_S5.Function &&
                polKeys.PLCKey5_S5.Text2 == this.PLCKeys.PLCKey5_S5.Text2 &&
                polKeys.PLCKey5_S6.Type == this.PLCKeys.PLCKey5_S6.Type &&
                polKeys.PLCKey5_S6.Function == this.PLCKeys.PLCKey5_S6.Function &&
                polKeys.PLCKey5_S6.Text2 == this.PLCKeys.PLCKey5_S6.Text2 &&
                polKeys.PLCKey6_F1.Type == this.PLCKeys.PLCKey6_F1.Type &&
                polKeys.PLCKey6_F1.Function == this.PLCKeys.PLCKey6_F1.Function &&
                polKeys.PLCKey6_F1.Text2 == this.PLCKeys.PLCKey6_F1.Text2 &&
                polKeys.PLCKey6_F2.Type == this.PLCKeys.PLCKey6_F2.Type &&
                polKeys.PLCKey6_F2.Function == this.PLCKeys.PLCKey6_F2.Function &&
                polKeys.PLCKey6_F2.Text2 == this.PLCKeys.PLCKey6_F2.Text2 &&
                polKeys.PLCKey6_F3.Type == this.PLCKeys.PLCKey6_F3.Type &&
                polKeys.PLCKey6_F3.Function == this.PLCKeys.PLCKey6_F3.Function &&
                polKeys.PLCKey6_F3.Text2 == this.PLCKeys.PLCKey6_F3.Text2 &&
                polKeys.PLCKey6_F4.Type == this.PLCKeys.PLCKey6_F4.Type &&
                polKeys.PLCKey6_F4.Function == this.PLCKeys.PLCKey6_F4.Function &&
                polKeys.PLCKey6_F4.Text2 == this.PLCKeys.PLCKey6_F4.Text2 &&
                polKeys.PLCKey6_F5.Type == this.PLCKeys.PLCKey6_F5.Type &&
                polKeys.PLCKey6_F5.Function == this.PLCKeys.PLCKey6_F5.Function &&
                polKeys.PLCKey6_F5.Text2 == this.PLCKeys.PLCKey6_F5.Text2 &&
                polKeys.PLCKey6_F6.Type == this.PLCKeys.PLCKey6_F6.Type &&
                polKeys.PLCKey6_F6.Function == this.PLCKeys.PLCKey6_F6.Function &&
                polKeys.PLCKey6_F6.Text2 == this.PLCKeys.PLCKey6_F6.Text2 &&
                polKeys.PLCKey6_F7.Type == this.PLCKeys.PLCKey6_F7.Type &&
                polKeys.PLCKey6_F7.Function == this.PLCKeys.PLCKey6_F7.Function &&
                polKeys.PLCKey6_F7.Text2 == this.PLCKeys.PLCKey6_F7.Text2 &&
                polKeys.PLCKey6_S3.Type == this.PLCKeys.PLCKey6_S3.Type &&
                polKeys.PLCKey6_S3.Function == this.PLCKeys.PLCKey6_S3.Function &&
                polKeys.PLCKey6_S3.Text2 == this.PLCKeys.PLCKey6_S3.Text2 &&
                polKeys.PLCKey6_S4.Type == this.PLCKeys.PLCKey6_S4.Type &&
                polKeys.PLCKey6_S4.Function == this.PLCKeys.PLCKey6_S4.Function &&
                polKeys.PLCKey6_S4.Text2 == this.PLCKeys.PLCKey6_S4.Text2 &&
                polKeys.PLCKey6_S5.Type == this.PLCKeys.PLCKey6_S5.Type &&
                polKeys.PLCKey6_S5.Function == this.PLCKeys.PLCKey6_S5.Function &&
                polKeys.PLCKey6_S5.Text2 == this.PLCKeys.PLCKey6_S5.Text2 &&
                polKeys.PLCKey6_S6.Type == this.PLCKeys.PLCKey6_S6.Type &&
                polKeys.PLCKey6_S6.Function == this.PLCKeys.PLCKey6_S6.Function &&
                polKeys.PLCKey6_S6.Text2 == this.PLCKeys.PLCKey6_S6.Text2 &&
                polKeys.PLCKey7_F1.Type == this.PLCKeys.PLCKey7_F1.Type &&
                polKeys.PLCKey7_F1.Function == this.PLCKeys.PLCKey7_F1.Function &&
                polKeys.PLCKey7_F1.Text2 == this.PLCKeys.PLCKey7_F1.Text2 &&
                polKeys.PLCKey7_F2.Type == this.PLCKeys.PLCKey7_F2.Type &&
                polKeys.PLCKey7_F2.Function == this.PLCKeys.PLCKey7_F2.Function &&
                polKeys.PLCKey7_F2.Text2 == this.PLCKeys.PLCKey7_F2.Text2 &&
                polKeys.PLCKey7_F3.Type == this.PLCKeys.PLCKey7_F3.Type &&
                polKeys.PLCKey7_F3.Function == this.PLCKeys.PLCKey7_F3.Function &&
                polKeys.PLCKey7_F3.Text2 == this.PLCKeys.PLCKey7_F3.Text2 &&
                polKeys.PLCKey7_F4.Type == this.PLCKeys.PLCKey7_F4.Type &&
                polKeys.PLCKey7_F4.Function == this.PLCKeys.PLCKey7_F4.Function &&
                polKeys.PLCKey7_F4.Text2 == this.PLCKeys.PLCKey7_F4.Text2 &&
                polKeys.PLCKey7_F5.Type == this.PLCKeys.PLCKey7_F5.Type &&
                polKeys.PLCKey7_F5.Function == this.PLCKeys.PLCKey7_F5.Function &&
                polKeys.PLCKey7_F5.Text2 == this.PLCKeys.PLCKey7_F5.Text2 &&
                polKeys.PLCKey7_F6.Type == this.PLCKeys.PLCKey7_F6.Type &&
                polKeys.PLCKey7_F6.Function == this.PLCKeys.PLCKey7_F6.Function &&
                polKeys.PLCKey7_F6.Text2 == this.PLCKeys.PLCKey7_F6.Text2 &&
                polKeys.PLCKey7_F7.Type == this.PLCKeys.PLCKey7_F7.Type &&
                polKeys.PLCKey7_F7.Function == this.PLCKeys.PLCKey7_F7.Function &&
                polKeys.PLCKey7_F7.Text2 == this.PLCKeys.PLCKey7_F7.Text2 &&
                polKeys.PLCKey7_S3.Type == this.PLCKeys.PLCKey7_S3.Type &&
                polKeys.PLCKey7_S3.Function == this.PLCKeys.PLCKey7_S3.Function &&
                polKeys.PLCKey7_S3.Text2 == this.PLCKeys.PLCKey7_S3.Text2 &&
                polKeys.PLCKey7_S4.Type == this.PLCKeys.PLCKey7_S4.Type &&
                polKeys.PLCKey7_S4.Function == this.PLCKeys.PLCKey7_S4.Function &&
                polKeys.PLCKey7_S4.Text2 == this.PLCKeys.PLCKey7_S4.Text2 &&
                polKeys.PLCKey7_S5.Type == this.PLCKeys.PLCKey7_S5.Type &&
                polKeys.PLCKey7_S5.Function == this.PLCKeys.PLCKey7_S5.Function &&
                polKeys.PLCKey7_S5.Text2 == this.PLCKeys.PLCKey7_S5.Text2 &&
                polKeys.PLCKey7_S6.Type == this.PLCKeys.PLCKey7_S6.Type &&
                polKeys.PLCKey7_S6.Function == this.PLCKeys.PLCKey7_S6.Function &&
                polKeys.PLCKey7_S6.Text2 == this.PLCKeys.PLCKey7_S6.Text2 &&
                polKeys.PLCKey8_F1.Type == this.PLCKeys.PLCKey8_F1.Type &&
                polKeys.PLCKey8_F1.Function == this.PLCKeys.PLCKey8_F1.Function &&
                polKeys.PLCKey8_F1.Text2 == this.PLCKeys.PLCKey8_F1.Text2 &&
                polKeys.PLCKey8_F2.Type == this.PLCKeys.PLCKey8_F2.Type &&
                polKeys.PLCKey8_F2.Function == this.PLCKeys.PLCKey8_F2.Function &&
                polKeys.PLCKey8_F2.Text2 == this.PLCKeys.PLCKey8_F2.Text2 &&
                polKeys.PLCKey8_F3.Type == this.PLCKeys.PLCKey8_F3.Type &&
                polKeys.PLCKey8_F3.Function == this.PLCKeys.PLCKey8_F3.Function &&
                polKeys.PLCKey8_F3.Text2 == this.PLCKeys.PLCKey8_F3.Text2 &&
                polKeys.PLCKey8_F4.Type == this.PLCKeys.PLCKey8_F4.Type &&
                polKeys.PLCKey8_F4.Function == this.PLCKeys.PLCKey8_F4.Function &&
                polKeys.PLCKey8_F4.Text2 == this.PLCKeys.PLCKey8_F4.Text2 &&
                polKeys.PLCKey8_F5.Type == this.PLCKeys.PLCKey8_F5.Type &&
                polKeys.PLCKey8_F5.Function == this.PLCKeys.PLCKey8_F5.Function &&
                polKeys.PLCKey8_F5.Text2 == this.PLCKeys.PLCKey8_F5.Text2 &&
                polKeys.PLCKey8_F6.Type == this.PLCKeys.PLCKey8_F6.Type &&
                polKeys.PLCKey8_F6.Function == this.PLCKeys.PLCKey8_F6.Function &&
                polKeys.PLCKey8_F6.Text2 == this.PLCKeys.PLCKey8_F6.Text2 &&
                polKeys.PLCKey8_F7.Type == this.PLCKeys.PLCKey8_F7.Type &&
                polKeys.PLCKey8_F7.Function == this.PLCKeys.PLCKey8_F7.Function &&
                polKeys.PLCKey8_F7.Text2 == this.PLCKeys.PLCKey8_F7.Text2 &&
                polKeys.PLCKey8_S3.Type == this.PLCKeys.PLCKey8_S3.Type &&
                polKeys.PLCKey8_S3.Function == this.PLCKeys.PLCKey8_S3.Function &&
                polKeys.PLCKey8_S3.Text2 == this.PLCKeys.PLCKey8_S3.Text2 &&
                polKeys.PLCKey8_S4.Type == this.PLCKeys.PLCKey8_S4.Type &&
                polKeys.PLCKey8_S4.Function == this.PLCKeys.PLCKey8_S4.Function &&
                polKeys.PLCKey8_S4.Text2 == this.PLCKeys.PLCKey8_S4.Text2 &&
                polKeys.PLCKey8_S5.Type == this.PLCKeys.PLCKey8_S5.Type &&
                polKeys.PLCKey8_S5.Function == this.PLCKeys.PLCKey8_S5.Function &&
                polKeys.PLCKey8_S5.Text2 == this.PLCKeys.PLCKey8_S5.Text2 &&
                polKeys.PLCKey8_S6.Type == this.PLCKeys.PLCKey8_S6.Type &&
                polKeys.PLCKey8_S6.Function == this.PLCKeys.PLCKey8_S6.Function &&
                polKeys.PLCKey8_S6.Text2 == this.PLCKeys.PLCKey8_S6.Text2 &&
                polKeys.PLCKey9_F1.Type == this.PLCKeys.PLCKey9_F1.Type &&
                polKeys.PLCKey9_F1.Function == this.PLCKeys.PLCKey9_F1.Function &&
                polKeys.PLCKey9_F1.Text2 == this.PLCKeys.PLCKey9_F1.Text2 &&
                polKeys.PLCKey9_F2.Type == this.PLCKeys.PLCKey9_F2.Type &&
                polKeys.PLCKey9_F2.Function == this.PLCKeys.PLCKey9_F2.Function &&
                polKeys.PLCKey9_F2.Text2 == this.PLCKeys.PLCKey9_F2.Text2 &&
                polKeys.PLCKey9_F3.Type == this.PLCKeys.PLCKey9_F3.Type &&
                polKeys.PLCKey9_F3.Function == this.PLCKeys.PLCKey9_F3.Function &&
                polKeys.PLCKey9_F3.Text2 == this.PLCKeys.PLCKey9_F3.Text2 &&
                polKeys.PLCKey9_F4.Type == this.PLCKeys.PLCKey9_F4.Type &&
                polKeys.PLCKey9_F4.Function == this.PLCKeys.PLCKey9_F4.Function &&
                polKeys.PLCKey9_F4.Text2 == this.PLCKeys.PLCKey9_F4.Text2 &&
                polKeys.PLCKey9_F5.Type == this.PLCKeys.PLCKey9_F5.Type &&
                polKeys.PLCKey9_F5.Function == this.PLCKeys.PLCKey9_F5.Function &&
                polKeys.PLCKey9_F5.Text2 == this.PLCKeys.PLCKey9_F5.Text2 &&
                polKeys.PLCKey9_F6.Type == this.PLCKeys.PLCKey9_F6.Type &&
                polKeys.PLCKey9_F6.Function == this.PLCKeys.PLCKey9_F6.Function &&
                polKeys.PLCKey9_F6.Text2 == this.PLCKeys.PLCKey9_F6.Text2 &&
                polKeys.PLCKey9_F7.Type == this.PLCKeys.PLCKey9_F7.Type &&
                polKeys.PLCKey9_F7.Function == this.PLCKeys.PLCKey9_F7.Function &&
                polKeys.PLCKey9_F7.Text2 == this.PLCKeys.PLCKey9_F7.Text2 &&
                polKeys.PLCKey9_S3.Type == this.PLCKeys.PLCKey9_S3.Type &&
                polKeys.PLCKey9_S3.Function == this.PLCKeys.PLCKey9_S3.Function &&
                polKeys.PLCKey9_S3.Text2 == this.PLCKeys.PLCKey9_S3.Text2 &&
                polKeys.PLCKey9_S4.Type == this.PLCKeys.PLCKey9_S4.Type &&
                polKeys.PLCKey9_S4.Function == this.PLCKeys.PLCKey9_S4.Function &&
                polKeys.PLCKey9_S4.Text2 == this.PLCKeys.PLCKey9_S4.Text2 &&
                polKeys.PLCKey9_S5.Type == this.PLCKeys.PLCKey9_S5.Type &&
                polKeys.PLCKey9_S5.Function == this.PLCKeys.PLCKey9_S5.Function &&
                polKeys.PLCKey9_S5.Text2 == this.PLCKeys.PLCKey9_S5.Text2 &&
                polKeys.PLCKey9_S6.Type == this.PLCKeys.PLCKey9_S6.Type &&
                polKeys.PLCKey9_S6.Function == this.PLCKeys.PLCKey9_S6.Function &&
                polKeys.PLCKey9_S6.Text2 == this.PLCKeys.PLCKey9_S6.Text2 &&
                polKeys.PLCKey10_F1.Type == this.PLCKeys.PLCKey10_F1.Type &&
                polKeys.PLCKey10_F1.Function == this.PLCKeys.PLCKey10_F1.Function &&
                polKeys.PLCKey10_F1.Text2 == this.PLCKeys.PLCKey10_F1.Text2 &&
                polKeys.PLCKey10_F2.Type == this.PLCKeys.PLCKey10_F2.Type &&
                polKeys.PLCKey10_F2.Function == this.PLCKeys.PLCKey10_F2.Function &&
                polKeys.PLCKey10_F2.Text2 == this.PLCKeys.PLCKey10_F2.Text2 &&
                polKeys.PLCKey10_F3.Type == this.PLCKeys.PLCKey10_F3.Type &&
                polKeys.PLCKey10_F3.Function == this.PLCKeys.PLCKey10_F3.Function &&
                polKeys.PLCKey10_F3.Text2 == this.PLCKeys.PLCKey10_F3.Text2 &&
                polKeys.PLCKey10_F4.Type == this.PLCKeys.PLCKey10_F4.Type &&
                polKeys.PLCKey10_F4.Function == this.PLCKeys.PLCKey10_F4.Function &&
                polKeys.PLCKey10_F4.Text2 == this.PLCKeys.PLCKey10_F4.Text2 &&
                polKeys.PLCKey10_F5.Type == this.PLCKeys.PLCKey10_F5.Type &&
                polKeys.PLCKey10_F5.Function == this.PLCKeys.PLCKey10_F5.Function &&
                polKeys.PLCKey10_F5.Text2 == this.PLCKeys.PLCKey10_F5.Text2 &&
                polKeys.PLCKey10_F6.Type == this.PLCKeys.PLCKey10_F6.Type &&
                polKeys.PLCKey10_F6.Function == this.PLCKeys.PLCKey10_F6.Function &&
                polKeys.PLCKey10_F6.Text2 == this.PLCKeys.PLCKey10_F6.Text2 &&
                polKeys.PLCKey10_F7.Type == this.PLCKeys.PLCKey10_F7.Type &&
                polKeys.PLCKey10_F7.Function == this.PLCKeys.PLCKey10_F7.Function &&
                polKeys.PLCKey10_F7.Text2 == this.PLCKeys.PLCKey10_F7.Text2 &&
                polKeys.PLCKey10_S3.Type == this.PLCKeys.PLCKey10_S3.Type &&
                polKeys.PLCKey10_S3.Function == this.PLCKeys.PLCKey10_S3.Function &&
                polKeys.PLCKey10_S3.Text2 == this.PLCKeys.PLCKey10_S3.Text2 &&
                polKeys.PLCKey10_S4.Type == this.PLCKeys.PLCKey10_S4.Type &&
                polKeys.PLCKey10_S4.Function == this.PLCKeys.PLCKey10_S4.Function &&
                polKeys.PLCKey10_S4.Text2 == this.PLCKeys.PLCKey10_S4.Text2 &&
                polKeys.PLCKey10_S5.Type == this.PLCKeys.PLCKey10_S5.Type &&
                polKeys.PLCKey10_S5.Function == this.PLCKeys.PLCKey10_S5.Function &&
                polKeys.PLCKey10_S5.Text2 == this.PLCKeys.PLCKey10_S5.Text2 &&
                polKeys.PLCKey10_S6.Type == this.PLCKeys.PLCKey10_S6.Type &&
                polKeys.PLCKey10_S6.Function == this.PLCKeys.PLCKey10_S6.Function &&
                polKeys.PLCKey10_S6.Text2 == this.PLCKeys.PLCKey10_S6.Text2 &&
                polKeys.PLCKey11_F1.Type == this.PLCKeys.PLCKey11_F1.Type &&
                polKeys.PLCKey11_F1.Function == this.PLCKeys.PLCKey11_F1.Function &&
                polKeys.PLCKey11_F1.Text2 == this.PLCKeys.PLCKey11_F1.Text2 &&
                polKeys.PLCKey11_F2.Type == this.PLCKeys.PLCKey11_F2.Type &&
                polKeys.PLCKey11_F2.Function == this.PLCKeys.PLCKey11_F2.Function &&
                polKeys.PLCKey11_F2.Text2 == this.PLCKeys.PLCKey11_F2.Text2 &&
                polKeys.PLCKey11_F3.Type == this.PLCKeys.PLCKey11_F3.Type &&
                polKeys.PLCKey11_F3.Function == this.PLCKeys.PLCKey11_F3.Function &&
                polKeys.PLCKey11_F3.Text2 == this.PLCKeys.PLCKey11_F3.Text2 &&
                polKeys.PLCKey11_F4.Type == this.PLCKeys.PLCKey11_F4.Type &&
                polKeys.PLCKey11_F4.Function == this.PLCKeys.PLCKey11_F4.Function &&
                polKeys.PLCKey11_F4.Text2 == this.PLCKeys.PLCKey11_F4.Text2 &&
                polKeys.PLCKey11_F5.Type == this.PLCKeys.PLCKey11_F5.Type &&
                polKeys.PLCKey11_F5.Function == this.PLCKeys.PLCKey11_F5.Function &&
                polKeys.PLCKey11_F5.Text2 == this.PLCKeys.PLCKey11_F5.Text2 &&
                polKeys.PLCKey11_F6.Type == this.PLCKeys.PLCKey11_F6.Type &&
                polKeys.PLCKey11_F6.Function == this.PLCKeys.PLCKey11_F6.Function &&
                polKeys.PLCKey11_F6.Text2 == this.PLCKeys.PLCKey11_F6.Text2 &&
                polKeys.PLCKey11_F7.Type == this.PLCKeys.PLCKey11_F7.Type &&
                polKeys.PLCKey11_F7.Function == this.PLCKeys.PLCKey11_F7.Function &&
                polKeys.PLCKey11_F7.Text2 == this.PLCKeys.PLCKey11_F7.Text2 &&
                polKeys.PLCKey11_S3.Type == this.PLCKeys.PLCKey11_S3.Type &&
                polKeys.PLCKey11_S3.Function == this.PLCKeys.PLCKey11_S3.Function &&
                polKeys.PLCKey11_S3.Text2 == this.PLCKeys.PLCKey11_S3.Text2 &&
                polKeys.PLCKey11_S4.Type == this.PLCKeys.PLCKey11_S4.Type &&
                polKeys.PLCKey11_S4.Function == this.PLCKeys.PLCKey11_S4.Function &&
                polKeys.PLCKey11_S4.Text2 == this.PLCKeys.PLCKey11_S4.Text2 &&
                polKeys.PLCKey11_S5.Type == this.PLCKeys.PLCKey11_S5.Type &&
                polKeys.PLCKey11_S5.Function == this.PLCKeys.PLCKey11_S5.Function &&
                polKeys.PLCKey11_S5.Text2 == this.PLCKeys.PLCKey11_S5.Text2 &&
                polKeys.PLCKey11_S6.Type == this.PLCKeys.PLCKey11_S6.Type &&
                polKeys.PLCKey11_S6.Function == this.PLCKeys.PLCKey11_S6.Function &&
                polKeys.PLCKey11_S6.Text2 == this.PLCKeys.PLCKey11_S6.Text2 &&
                polKeys.PLCKey12_F1.Type == this.PLCKeys.PLCKey12_F1.Type &&
                polKeys.PLCKey12_F1.Function == this.PLCKeys.PLCKey12_F1.Function &&
                polKeys.PLCKey12_F1.Text2 == this.PLCKeys.PLCKey12_F1.Text2 &&
                polKeys.PLCKey12_F2.Type == this.PLCKeys.PLCKey12_F2.Type &&
                polKeys.PLCKey12_F2.Function == this.PLCKeys.PLCKey12_F2.Function &&
                polKeys.PLCKey12_F2.Text2 == this.PLCKeys.PLCKey12_F2.Text2 &&
                polKeys.PLCKey12_F3.Type == this.PLCKeys.PLCKey12_F3.Type &&
                polKeys.PLCKey12_F3.Function == this.PLCKeys.PLCKey12_F3.Function &&
                polKeys.PLCKey12_F3.Text2 == this.PLCKeys.PLCKey12_F3.Text2 &&
                polKeys.PLCKey12_F4.Type == this.PLCKeys.PLCKey12_F4.Type &&
                polKeys.PLCKey12_F4.Function == this.PLCKeys.PLCKey12_F4.Function &&
                polKeys.PLCKey12_F4.Text2 == this.PLCKeys.PLCKey12_F4.Text2 &&
                polKeys.PLCKey12_F5.Type == this.PLCKeys.PLCKey12_F5.Type &&
                polKeys.PLCKey12_F5.Function == this.PLCKeys.PLCKey12_F5.Function &&
                polKeys.PLCKey12_F5.Text2 == this.PLCKeys.PLCKey12_F5.Text2 &&
                polKeys.PLCKey12_F6.Type == this.PLCKeys.PLCKey12_F6.Type &&
                polKeys.PLCKey12_F6.Function == this.PLCKeys.PLCKey12_F6.Function &&
                polKeys.PLCKey12_F6.Text2 == this.PLCKeys.PLCKey12_F6.Text2 &&
                polKeys.PLCKey12_F7.Type == this.PLCKeys.PLCKey12_F7.Type &&
                polKeys.PLCKey12_F7.Function == this.PLCKeys.PLCKey12_F7.Function &&
                polKeys.PLCKey12_F7.Text2 == this.PLCKeys.PLCKey12_F7.Text2 &&
                miscControlParams.Collimating_Lens_Temperature == this.MiscControlParams.Collimating_Lens_Temperature &&
                miscControlParams.Cutting_Head_Temperature == this.MiscControlParams.Cutting_Head_Temperature &&
                miscControlParams.Diffusion_Light_Level == this.MiscControlParams.Diffusion_Light_Level &&
                miscControlParams.Focal_Lens_Temperature == this.MiscControlParams.Focal_Lens_Temperature &&
                miscControlParams.HC_Min_Height_For_2Steps == this.MiscControlParams.HC_Min_Height_For_2Steps &&
                miscControlParams.Num_Of_Lub_Valves == this.MiscControlParams.Num_Of_Lub_Valves &&
                miscControlParams.X_Lub_Feedrate == this.MiscControlParams.X_Lub_Feedrate &&
                miscControlParams.Y_Lub_Feedrate == this.MiscControlParams.Y_Lub_Feedrate &&
                miscControlParams.Num_Of_Anti_Blow_Valves == this.MiscControlParams.Num_Of_Anti_Blow_Valves &&
                miscControlParams.Anti_Blow_Valve_On_Time == this.MiscControlParams.Anti_Blow_Valve_On_Time &&
                miscControlParams.Anti_Blow_Valve_Wait_Time == this.MiscControlParams.Anti_Blow_Valve_Wait_Time &&
                miscControlParams.OfflineAntiBlowLagTime == this.MiscControlParams.OfflineAntiBlowLagTime &&
                miscControlParams.IsFilterSensor == this.MiscControlParams.IsFilterSensor &&
                miscControlParams.IsCalibrationOn == this.MiscControlParams.IsCalibrationOn &&
                miscControlParams.Set_Torque_Value_Closing == this.MiscControlParams.Set_Torque_Value_Closing &&
                miscControlParams.Set_Torque_Value_Opening == this.MiscControlParams.Set_Torque_Value_Opening &&
                miscControlParams.Opening_Delay_Time == this.MiscControlParams.Opening_Delay_Time &&
                miscControlParams.Closing_Delay_Time == this.MiscControlParams.Closing_Delay_Time &&
                miscControlParams.Unwinding_Nozzle_Position == this.MiscControlParams.Unwinding_Nozzle_Position &&
                miscControlParams.ControlMethod == this.MiscControlParams.ControlMethod &&
                miscControlParams.MaxPressure == this.MiscControlParams.MaxPressure &&
                miscControlParams.LPGOnDelay == this.MiscControlParams.LPGOnDelay &&
                miscControlParams.LPGOffDelay == this.MiscControlParams.LPGOffDelay &&
                miscControlParams.MinWarningLevel == this.MiscControlParams.MinWarningLevel &&
                miscControlParams.MaxWarningLevel == this.MiscControlParams.MaxWarningLevel &&
                miscControlParams.MinErrorLevel == this.MiscControlParams.MinErrorLevel &&
                miscControlParams.MaxErrorLevel == this.MiscControlParams.MaxErrorLevel &&
                miscControlParams.OfflineBrokenFactor == this.MiscControlParams.OfflineBrokenFactor &&
                miscControlParams.OnlineBrokenFactor == this.MiscControlParams.OnlineBrokenFactor &&
                miscControlParams.WarnLimit == this.MiscControlParams.WarnLimit &&
                miscControlParams.ErrorLimit == this.MiscControlParams.ErrorLimit &&
                miscControlParams.DelayTimeToReportWarn == this.MiscControlParams.DelayTimeToReportWarn &&
                miscControlParams.StopTheProgramIfDirty == this.MiscControlParams.StopTheProgramIfDirty &&
                miscControlParams.HP_Gas_Regulator_Command_Correction == this.MiscControlParams.HP_Gas_Regulator_Command_Correction &&
                miscControlParams.HP_Gas_Regulator_Feedback_Correction == this.MiscControlParams.HP_Gas_Regulator_Feedback_Correction &&
                miscControlParams.LP_Gas_Regulator_Command_Correction == this.MiscControlParams.LP_Gas_Regulator_Command_Correction &&
                miscControlParams.LP_Gas_Regulator_Feedback_Correction == this.MiscControlParams.LP_Gas_Regulator_Feedback_Correction &&
                miscControlParams.Lub_On_Delay == this.MiscControlParams.Lub_On_Delay &&
                miscControlParams.AWSControlDelayTime == this.MiscControlParams.AWSControlDelayTime &&
                miscControlParams.MinBeamOnOrOffTime == this.MiscControlParams.MinBeamOnOrOffTime &&
                miscControlParams.Max_Gas_Pressure_Adjust == this.MiscControlParams.Max_Gas_Pressure_Adjust &&
                miscControlParams.Gas_Pressure_Adjust_Steps == this.MiscControlParams.Gas_Pressure_Adjust_Steps &&
                miscControlParams.HC_Off_Dist_Slow_Speed == this.MiscControlParams.HC_Off_Dist_Slow_Speed &&
                miscControlParams.TipTouchOffsetValue == this.MiscControlParams.TipTouchOffsetValue &&
                miscControlParams.ED_Slot_Start_Point_X == this.MiscControlParams.ED_Slot_Start_Point_X &&
                miscControlParams.ED_Slot_Start_Point_Y == this.MiscControlParams.ED_Slot_Start_Point_Y &&
                miscControlParams.ED_Slot_Equi_Distance_X == this.MiscControlParams.ED_Slot_Equi_Distance_X &&
                miscControlParams.ED_Slot_Peak_Peak_Dist_Y == this.MiscControlParams.ED_Slot_Peak_Peak_Dist_Y &&
                miscControlParams.ED_X_Offset == this.MiscControlParams.ED_X_Offset &&
                miscControlParams.ED_Y_Offset == this.MiscControlParams.ED_Y_Offset &&
                miscControlParams.ED_Feedrate == this.MiscControlParams.ED_Feedrate &&
                miscControlParams.ED_HS_Calib_Active == this.MiscControlParams.ED_HS_Calib_Active &&
                miscControlParams.XAxisStartPosition == this.MiscControlParams.XAxisStartPosition &&
                miscControlParams.YAxisStartPosition == this.MiscControlParams.YAxisStartPosition &&
                miscControlParams.SheetOriginPtAck == this.MiscControlParams.SheetOriginPtAck &&
                miscControlParams.IsPilotDiodeInstalled == this.MiscControlParams.IsPilotDiodeInstalled &&
                miscControlParams.Max_Override_Adjust_Value == this.MiscControlParams.Max_Override_Adjust_Value &&
                miscControlParams.Plasma_Value_Percentage == this.MiscControlParams.Plasma_Value_Percentage &&
                miscControlParams.Protective_Window_Temperature == this.MiscControlParams.Protective_Window_Temperature &&
                miscControlParams.Sensor_Insert_Temperature == this.MiscControlParams.Sensor_Insert_Temperature &&
                miscControlParams.Up_Solenoid_Off_Delay_Time == this.MiscControlParams.Up_Solenoid_Off_Delay_Time &&
                miscControlParams.Down_Solenoid_Off_Delay_Time == this.MiscControlParams.Down_Solenoid_Off_Delay_Time &&
                miscControlParams.Hyd_Motor_Off_Delay_Time == this.MiscControlParams.Hyd_Motor_Off_Delay_Time &&
                miscControlParams.Hyd_Motor_ON_Max_Time_Out == this.MiscControlParams.Hyd_Motor_ON_Max_Time_Out &&
                miscControlParams.Fwd_Rev_Fast_Move_Time_Out == this.MiscControlParams.Fwd_Rev_Fast_Move_Time_Out &&
                miscControlParams.Fwd_Rev_Slow_Move_Time_Out == this.MiscControlParams.Fwd_Rev_Slow_Move_Time_Out &&
                miscControlParams.Fwd_Rev_Btn_Func_Type == this.MiscControlParams.Fwd_Rev_Btn_Func_Type &&
                miscControlParams.SheetStopPosition == this.MiscControlParams.SheetStopPosition &&
                miscControlParams.GasConfiguration == this.MiscControlParams.GasConfiguration &&
                polOptions.BeamModeIndex == this.PLCOptions.BeamModeIndex &&
                miscControlParams.NozClean_X_Offset == this.MiscControlParams.NozClean_X_Offset &&
                miscControlParams.NozClean_Y_Offset == this.MiscControlParams.NozClean_Y_Offset &&
                miscControlParams.NozClean_Z_Offset == this.MiscControlParams.NozClean_Z_Offset &&
                miscControlParams.HS_Calib_X_Offset == this.MiscControlParams.HS_Calib_X_Offset &&
                miscControlParams.HS_Calib_Y_Offset == this.MiscControlParams.HS_Calib_Y_Offset &&
                miscControlParams.ED_Stopper_Num_X == this.MiscControlParams.ED_Stopper_Num_X &&
                miscControlParams.ED_Stopper_Num_Y == this.MiscControlParams.ED_Stopper_Num_Y &&
                miscControlParams.ED_Stopper_Len_X == this.MiscControlParams.ED_Stopper_Len_X &&
                miscControlParams.ED_Stopper_Wid_Y == this.MiscControlParams.ED_Stopper_Wid_Y &&
                miscControlParams.ED_Stop1_Dist_Org_X == this.MiscControlParams.ED_Stop1_Dist_Org_X &&
                miscControlParams.ED_Stop1_Dist_Stop2_X == this.MiscControlParams.ED_Stop1_Dist_Stop2_X &&
                miscControlParams.ED_Stop2_Dist_Stop3_X == this.MiscControlParams.ED_Stop2_Dist_Stop3_X &&
                miscControlParams.ED_Stop1_Dist_Org_Y == this.MiscControlParams.ED_Stop1_Dist_Org_Y &&
                miscControlParams.ED_Stop1_Dist_Stop2_Y == this.MiscControlParams.ED_Stop1_Dist_Stop2_Y &&
                miscControlParams.ED_Stop2_Dist_Stop3_Y == this.MiscControlParams.ED_Stop2_Dist_Stop3_Y)
            {
                // Reached only when every operand of the chain was true. For example, two objects
                // holding the same listed option values, the same Type, Function and Text2 in
                // every listed key entry, and the same listed miscellaneous values arrive here
                // even if some member that the chain does not name differs between them.
                return true;
            }

            // Reached as soon as one pair differs. For example, if only PLCKey3_S5.Function
            // differs, all options comparisons match, as do keys 1 and 2 and PLCKey3_F1 to
            // PLCKey3_S4 and PLCKey3_S5.Type. The Function test then yields false.
            // PLCKey3_S5.Text2, the remaining key entries and every miscellaneous comparison,
            // BeamModeIndex included, are never evaluated.
            return false;
        }

        /// <summary>
        /// Keeps the hash that object provides, which is tied to the instance rather than to the
        /// members Equals compares. Two PLCSettings for which Equals returns true may therefore
        /// report different hash codes. Hash-based collections such as Dictionary or HashSet thus
        /// tell them apart by instance, not by content. Calling a setter does not change an
        /// instance's hash code, so an instance already stored in such a collection stays findable
        /// after its blocks are replaced.
        /// </summary>
        public override int GetHashCode()
        {
            // Here base is System.Object, as PLCSettings declares no base class, so the value is
            // the runtime's per-object hash and stays the same for the lifetime of the instance.
            return base.GetHashCode();
        }
    }
}

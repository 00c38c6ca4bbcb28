/*
 * Declares the parameter sets for gentle piercing (a base level and levels 2 and 3), vaporizing,
 * marking, dot marking and the cutting head. Each property is tagged with a field id from
 * ELTTParameters_20 or ELTTParameters and a parameter id from ETrumpfElement, and most also carry
 * unit, Range or Skip attributes; none of these attributes is read anywhere in this file. The
 * enums at the end supply the id numbers. Field ids repeat across groups, so the class a property
 * sits in decides which group a field id refers to. RampCycleData is the one class with behaviour:
 * Populate fills its unsigned fields from a BinaryReader by reflection, marks high cycle numbers
 * editable and fills zero frequencies from GatingFrequency.
 */
using PelbeRex;
using System.IO;
using System.Linq;

namespace Vulcan
{

    /// <summary>
    /// Gentle-pierce settings for the base level, plus six WithOutSensor fields. PierceGentleLevel2
    /// and PierceGentleLevel3 use the same property names but have neither PiercingMode nor the
    /// WithOutSensor fields.
    /// </summary>
    public class PierceGentle
    {
        /// <summary>
        /// Every property pairs two unrelated numbers, here field id 7400 and parameter id 2180.
        /// Both attributes must name the same quantity, so remapping a property means changing
        /// both.
        /// </summary>
        [LTTPFieldId((int)ELTTParameters_20.FocusLineSettingValue)]
        [LTTParamId((int)ETrumpfElement.PG_FocusPosition)]
        [Length]
        [Range(-100, 100)]
        public double FocusLineSettingValue { get; set; }

        /// <summary>
        /// Piercing time is tagged TimeInS with an upper bound of 10000, which is ten times lower
        /// than the blowout time's bound.
        /// </summary>
        [LTTPFieldId((int)ELTTParameters_20.PiercingTime)]
        [LTTParamId((int)ETrumpfElement.PG_Time)]
        [TimeInS]
        [Range(0, 10000)]
        public double PiercingTime { get; set; }

        /// <summary>
        /// A plain count with no unit attribute, so only the 0 to 1000 range is attached.
        /// </summary>
        [LTTPFieldId((int)ELTTParameters_20.RampCycleNumber)]
        [LTTParamId((int)ETrumpfElement.PG_Ramp)]
        [Range(0, 1000)]
        public int RampCycleNumber { get; set; }

        /// <summary>
        /// The initializer of 1 keeps a new instance inside Range(0.1, 100); the default 0 of a
        /// double would fall below the 0.1 minimum.
        /// </summary>
        [LTTPFieldId((int)ELTTParameters_20.NozzleDistance)]
        [LTTParamId((int)ETrumpfElement.PG_NozzleDistance)]
        [Length]
        [Range(0.1, 100)]
        public double NozzleDistance { get; set; } = 1;

        /// <summary>
        /// The blank line before the property does not matter, because C# attributes still bind to
        /// the next declaration.
        /// </summary>
        [LTTPFieldId((int)ELTTParameters_20.BlowoutTimeAfterPierce)]
        [LTTParamId((int)ETrumpfElement.PG_BlowOutTime)]
        [TimeInS]
        [Range(0, 100000)]

        public double BlowoutTimeAfterPierce { get; set; }

        /// <summary>
        /// Enum-typed, so there is no Range or unit; the valid values are the members of
        /// TrumpfLaserDBData.EGasType.
        /// </summary>
        [LTTPFieldId((int)ELTTParameters_20.GasType)]
        [LTTParamId((int)ETrumpfElement.PG_GasType)]
        public TrumpfLaserDBData.EGasType GasType { get; set; }

        /// <summary>
        /// Pressure-tagged, from 0 to 100, the same range as the lateral air blast pressure further
        /// down.
        /// </summary>
        [LTTPFieldId((int)ELTTParameters_20.GasPressure)]
        [LTTParamId((int)ETrumpfElement.PG_GasPressure)]
        [Pressure]
        [Range(0, 100)]
        public double GasPressure { get; set; }

        /// <summary>
        /// The pierce sensor choice is an enum from TrumpfLaserDBData, so it carries no unit or
        /// range.
        /// </summary>
        [LTTPFieldId((int)ELTTParameters_20.PierceSensors)]
        [LTTParamId((int)ETrumpfElement.PG_PierceSensor)]
        public TrumpfLaserDBData.EPierceSensors PierceSensors { get; set; }

        /// <summary>
        /// Works as a pair with LateralAirBlastPressure. Their field ids are 7408 and 7410; nothing
        /// uses 7409.
        /// </summary>
        [LTTPFieldId((int)ELTTParameters_20.LateralAirBlast)]
        [LTTParamId((int)ETrumpfElement.PG_LateralAirBlast)]
        public TrumpfLaserDBData.ELateralAirBlast LateralAirBlast { get; set; }

        /// <summary>
        /// The pressure that goes with LateralAirBlast; it has the same 0 to 100 range as
        /// GasPressure.
        /// </summary>
        [LTTPFieldId((int)ELTTParameters_20.LateralAirBlastPressure)]
        [LTTParamId((int)ETrumpfElement.PG_LateralAirBlastPressure)]
        [Pressure]
        [Range(0, 100)]
        public double LateralAirBlastPressure { get; set; }

        /// <summary>
        /// LengthMicron is attached to an enum-typed property here, so the unit tag describes the
        /// diameter values the enum members stand for.
        /// </summary>
        [LTTPFieldId((int)ELTTParameters_20.FocusDiameter)]
        [LTTParamId((int)ETrumpfElement.PG_FocusDiameter)]
        [LengthMicron]

        public TrumpfLaserDBData.EFocusDiameter FocusDiameter { get; set; }

        /// <summary>
        /// Skip is listed first here; the order of C# attributes on a member has no effect on which
        /// ones apply.
        /// </summary>
        [Skip]
        [LTTPFieldId((int)ELTTParameters_20.OilSpray)]
        [LTTParamId((int)ETrumpfElement.PG_OilSpray)]
        public TrumpfLaserDBData.EOilSpray OilSpray { get; set; }

        /// <summary>
        /// PiercingMode appears only in this base class; neither level class declares a piercing
        /// mode.
        /// </summary>
        [LTTPFieldId((int)ELTTParameters_20.PiercingMode)]
        [LTTParamId((int)ETrumpfElement.PG_PiercingMode)]
        public TrumpfLaserDBData.EPGPierceMode PiercingMode { get; set; }

        /// <summary>
        /// Varimode has parameter id 4887, and the level classes continue the run with 4888 and
        /// 4889.
        /// </summary>
        [LTTPFieldId((int)ELTTParameters_20.Varimode)]
        [LTTParamId((int)ETrumpfElement.PG_Varimode)]
        public TrumpfLaserDBData.EVarimode Varimode { get; set; }


        /// <summary>
        /// The first of the six WithOutSensor fields, with field ids in the 7300s and parameter ids
        /// 650 to 710. Every one of them carries Skip.
        /// </summary>
        [LTTPFieldId((int)ELTTParameters_20.WithOutSensorGasPressure)]
        [LTTParamId((int)ETrumpfElement.PG_WithOutSensorGasPressure)]
        [Pressure]
        [Range(0, 100)]
        [Skip]
        public double WithOutSensorGasPressure { get; set; }

        /// <summary>
        /// Has the same TimeInS tag and 0 to 10000 range as the sensor-based PiercingTime.
        /// </summary>
        [LTTPFieldId((int)ELTTParameters_20.WithOutSensorPiercingTime)]
        [LTTParamId((int)ETrumpfElement.PG_WithOutSensorPiercingTime)]
        [TimeInS]
        [Range(0, 10000)]
        [Skip]
        public double WithOutSensorPiercingTime { get; set; }

        /// <summary>
        /// Initialized to 1 for the same reason as NozzleDistance: it has the same 0.1 minimum.
        /// </summary>
        [LTTPFieldId((int)ELTTParameters_20.WithOutSensorNozzleDistance)]
        [LTTParamId((int)ETrumpfElement.PG_WithOutSensorNozzleDistance)]
        [Length]
        [Range(0.1, 100)]
        [Skip]
        public double WithOutSensorNozzleDistance { get; set; } = 1;

        /// <summary>
        /// Mirrors BlowoutTimeAfterPierce, with the same 0 to 100000 range.
        /// </summary>
        [LTTPFieldId((int)ELTTParameters_20.WithOutSensorBlowoutTimeAfterPierce)]
        [LTTParamId((int)ETrumpfElement.PG_WithOutSensorBlowoutTimeAfterPierce)]
        [TimeInS]
        [Range(0, 100000)]
        [Skip]
        public double WithOutSensorBlowoutTimeAfterPierce { get; set; }

        /// <summary>
        /// The WithOutSensor counterpart of OilSpray; it is skipped just as OilSpray is.
        /// </summary>
        [LTTPFieldId((int)ELTTParameters_20.WithOutSensorOilSpray)]
        [LTTParamId((int)ETrumpfElement.PG_WithOutSensorOilSpray)]
        [Skip]
        public TrumpfLaserDBData.EOilSpray WithOutSensorOilSpray { get; set; }

        /// <summary>
        /// The last WithOutSensor field, with field id 7304 and parameter id 690.
        /// </summary>
        [LTTPFieldId((int)ELTTParameters_20.WithOutSensorGasType)]
        [LTTParamId((int)ETrumpfElement.PG_WithOutSensorGasType)]
        [Skip]
        public TrumpfLaserDBData.EGasType WithOutSensorGasType { get; set; }
    }

    /// <summary>
    /// Level-2 gentle-pierce settings. The property names match PierceGentle, so code can copy
    /// values between the two by name, while the ids come from the Level2 block (7500 to 7514) and
    /// the PGLevel2 parameter ids (3710 to 3830, plus 4888).
    /// </summary>
    public class PierceGentleLevel2
    {
        /// <summary>
        /// Level-2 field id 7500 and parameter id 3710. The level-2 ids start a new hundred and a
        /// new parameter range, not an offset that can be added to the base ids.
        /// </summary>
        [LTTPFieldId((int)ELTTParameters_20.Level2FocusLineSettingValue)]
        [LTTParamId((int)ETrumpfElement.PGLevel2_FocusPosition)]
        [Length]
        [Range(-100, 100)]
        public double FocusLineSettingValue { get; set; }

        [LTTPFieldId((int)ELTTParameters_20.Level2PiercingTime)]
        [LTTParamId((int)ETrumpfElement.PGLevel2_Time)]
        [TimeInS]
        [Range(0, 10000)]
        public double PiercingTime { get; set; }

        [LTTPFieldId((int)ELTTParameters_20.Level2RampCycleNumber)]
        [LTTParamId((int)ETrumpfElement.PGLevel2_Ramp)]
        [Range(0, 1000)]
        public int RampCycleNumber { get; set; }

        /// <summary>
        /// Initialized to 1 so that a new instance starts inside Range(0.1, 100).
        /// </summary>
        [LTTPFieldId((int)ELTTParameters_20.Level2NozzleDistance)]
        [LTTParamId((int)ETrumpfElement.PGLevel2_NozzleDistance)]
        [Length]
        [Range(0.1, 100)]
        public double NozzleDistance { get; set; } = 1;

        /// <summary>
        /// The blank line between the attributes and the property still leaves the attributes
        /// applied.
        /// </summary>
        [LTTPFieldId((int)ELTTParameters_20.Level2BlowoutTimeAfterPierce)]
        [LTTParamId((int)ETrumpfElement.PGLevel2_BlowOutTime)]
        [TimeInS]
        [Range(0, 100000)]

        public double BlowoutTimeAfterPierce { get; set; }

        [LTTPFieldId((int)ELTTParameters_20.Level2GasType)]
        [LTTParamId((int)ETrumpfElement.PGLevel2_GasType)]
        public TrumpfLaserDBData.EGasType GasType { get; set; }

        [LTTPFieldId((int)ELTTParameters_20.Level2GasPressure)]
        [LTTParamId((int)ETrumpfElement.PGLevel2_GasPressure)]
        [Pressure]
        [Range(0, 100)]
        public double GasPressure { get; set; }

        [LTTPFieldId((int)ELTTParameters_20.Level2PierceSensors)]
        [LTTParamId((int)ETrumpfElement.PGLevel2_PierceSensor)]
        public TrumpfLaserDBData.EPierceSensors PierceSensors { get; set; }

        [LTTPFieldId((int)ELTTParameters_20.Level2LateralAirBlast)]
        [LTTParamId((int)ETrumpfElement.PGLevel2_LateralAirBlast)]
        public TrumpfLaserDBData.ELateralAirBlast LateralAirBlast { get; set; }

        /// <summary>
        /// Field id 7510 follows LateralAirBlast's 7508, skipping one number as the base level
        /// does.
        /// </summary>
        [LTTPFieldId((int)ELTTParameters_20.Level2LateralAirBlastPressure)]
        [LTTParamId((int)ETrumpfElement.PGLevel2_LateralAirBlastPressure)]
        [Pressure]
        [Range(0, 100)]
        public double LateralAirBlastPressure { get; set; }

        [LTTPFieldId((int)ELTTParameters_20.Level2FocusDiameter)]
        [LTTParamId((int)ETrumpfElement.PGLevel2_FocusDiameter)]
        [LengthMicron]

        public TrumpfLaserDBData.EFocusDiameter FocusDiameter { get; set; }

        /// <summary>
        /// OilSpray is skipped at this level too. Its field id 7512 does not follow the base
        /// level's 7413 pattern, so look up each id instead of computing it.
        /// </summary>
        [Skip]
        [LTTPFieldId((int)ELTTParameters_20.Level2OilSpray)]
        [LTTParamId((int)ETrumpfElement.PGLevel2_OilSpray)]
        public TrumpfLaserDBData.EOilSpray OilSpray { get; set; }

        /// <summary>
        /// Level 2 ends with Varimode (7514 / 4888). It has no PiercingMode.
        /// </summary>
        [LTTPFieldId((int)ELTTParameters_20.Level2Varimode)]
        [LTTParamId((int)ETrumpfElement.PGLevel2_Varimode)]
        public TrumpfLaserDBData.EVarimode Varimode { get; set; }


    }


    /// <summary>
    /// Level-3 gentle-pierce settings, with the same shape as PierceGentleLevel2 and ids from the
    /// 7600 block and the PGLevel3 parameter ids 3840 to 3960, plus 4889.
    /// </summary>
    public class PierceGentleLevel3
    {
        [LTTPFieldId((int)ELTTParameters_20.Level3FocusLineSettingValue)]
        [LTTParamId((int)ETrumpfElement.PGLevel3_FocusPosition)]
        [Length]
        [Range(-100, 100)]
        public double FocusLineSettingValue { get; set; }

        [LTTPFieldId((int)ELTTParameters_20.Level3PiercingTime)]
        [LTTParamId((int)ETrumpfElement.PGLevel3_Time)]
        [TimeInS]
        [Range(0, 10000)]
        public double PiercingTime { get; set; }

        [LTTPFieldId((int)ELTTParameters_20.Level3RampCycleNumber)]
        [LTTParamId((int)ETrumpfElement.PGLevel3_Ramp)]
        [Range(0, 1000)]
        public int RampCycleNumber { get; set; }

        /// <summary>
        /// Same default and range as the NozzleDistance of the other levels.
        /// </summary>
        [LTTPFieldId((int)ELTTParameters_20.Level3NozzleDistance)]
        [LTTParamId((int)ETrumpfElement.PGLevel3_NozzleDistance)]
        [Length]
        [Range(0.1, 100)]
        public double NozzleDistance { get; set; } = 1;

        [LTTPFieldId((int)ELTTParameters_20.Level3BlowoutTimeAfterPierce)]
        [LTTParamId((int)ETrumpfElement.PGLevel3_BlowOutTime)]
        [TimeInS]
        [Range(0, 100000)]

        public double BlowoutTimeAfterPierce { get; set; }

        [LTTPFieldId((int)ELTTParameters_20.Level3GasType)]
        [LTTParamId((int)ETrumpfElement.PGLevel3_GasType)]
        public TrumpfLaserDBData.EGasType GasType { get; set; }

        [LTTPFieldId((int)ELTTParameters_20.Level3GasPressure)]
        [LTTParamId((int)ETrumpfElement.PGLevel3_GasPressure)]
        [Pressure]
        [Range(0, 100)]
        public double GasPressure { get; set; }

        [LTTPFieldId((int)ELTTParameters_20.Level3PierceSensors)]
        [LTTParamId((int)ETrumpfElement.PGLevel3_PierceSensor)]
        public TrumpfLaserDBData.EPierceSensors PierceSensors { get; set; }

        [LTTPFieldId((int)ELTTParameters_20.Level3LateralAirBlast)]
        [LTTParamId((int)ETrumpfElement.PGLevel3_LateralAirBlast)]
        public TrumpfLaserDBData.ELateralAirBlast LateralAirBlast { get; set; }

        [LTTPFieldId((int)ELTTParameters_20.Level3LateralAirBlastPressure)]
        [LTTParamId((int)ETrumpfElement.PGLevel3_LateralAirBlastPressure)]
        [Pressure]
        [Range(0, 100)]
        public double LateralAirBlastPressure { get; set; }

        [LTTPFieldId((int)ELTTParameters_20.Level3FocusDiameter)]
        [LTTParamId((int)ETrumpfElement.PGLevel3_FocusDiameter)]
        [LengthMicron]

        public TrumpfLaserDBData.EFocusDiameter FocusDiameter { get; set; }

        /// <summary>
        /// As in the other levels, OilSpray carries Skip.
        /// </summary>
        [Skip]
        [LTTPFieldId((int)ELTTParameters_20.Level3OilSpray)]
        [LTTParamId((int)ETrumpfElement.PGLevel3_OilSpray)]
        public TrumpfLaserDBData.EOilSpray OilSpray { get; set; }

        /// <summary>
        /// The level-3 Varimode closes the 4887/4888/4889 run.
        /// </summary>
        [LTTPFieldId((int)ELTTParameters_20.Level3Varimode)]
        [LTTParamId((int)ETrumpfElement.PGLevel3_Varimode)]
        public TrumpfLaserDBData.EVarimode Varimode { get; set; }


    }


    /// <summary>
    /// Vaporizing settings. Beyond the common gas, focus and nozzle values, this class adds an
    /// evaporating time and a group of lower limits for speed, power and frequency.
    /// </summary>
    public class Vaporize
    {

        /// <summary>
        /// Laser power is an int with a Power tag and no Range, so no bounds are attached to it.
        /// </summary>
        [LTTPFieldId((int)ELTTParameters_20.LaserPower)]
        [LTTParamId((int)ETrumpfElement.VP_Power)]
        [Power]
        public int LaserPower { get; set; }

        /// <summary>
        /// An int property even though its Range is written with a decimal literal. The frequency
        /// values are whole numbers.
        /// </summary>
        [LTTPFieldId((int)ELTTParameters_20.GatingFrequency)]
        [LTTParamId((int)ETrumpfElement.VP_Frequency)]
        [Frequency]
        [Range(0.000, 100000)]
        public int GatingFrequency { get; set; }

        /// <summary>
        /// Speed is a double tagged SpeedInM, with a range of 0 to 100000.
        /// </summary>
        [LTTPFieldId((int)ELTTParameters_20.Speed)]
        [LTTParamId((int)ETrumpfElement.VP_Speed)]
        [SpeedInM]
        [Range(0, 100000)]
        public double Speed { get; set; }

        /// <summary>
        /// The field id here is the gentle-pierce GasType (7405). The parameter id VP_GasType
        /// (5100) is what sets this property apart from the pierce one.
        /// </summary>
        [LTTPFieldId((int)ELTTParameters_20.GasType)]
        [LTTParamId((int)ETrumpfElement.VP_GasType)]
        public TrumpfLaserDBData.EGasType GasType { get; set; }

        [LTTPFieldId((int)ELTTParameters_20.GasPressure)]
        [LTTParamId((int)ETrumpfElement.VP_GasPressure)]
        [Pressure]
        [Range(0, 100)]
        public double GasPressure { get; set; }

        /// <summary>
        /// Shares field id 7903 with Marking.MaximumPulsePower. Only the VP and MA parameter ids
        /// tell the two apart.
        /// </summary>
        [LTTPFieldId((int)ELTTParameters_20.MaximumPulsePower)]
        [LTTParamId((int)ETrumpfElement.VP_MaximumPower)]
        [Power]
        public int MaximumPulsePower { get; set; }

        [LTTPFieldId((int)ELTTParameters_20.FocusLineSettingValue)]
        [LTTParamId((int)ETrumpfElement.VP_FocusPosition)]
        [Length]
        [Range(-100, 100)]
        public double FocusLineSettingValue { get; set; }

        /// <summary>
        /// Appears only in Vaporize. Its range of 0 to 100000 is wider than the 0 to 10000 of the
        /// piercing times.
        /// </summary>
        [LTTPFieldId((int)ELTTParameters_20.EvaporatingTime)]
        [LTTParamId((int)ETrumpfElement.VP_Time)]
        [TimeInS]
        [Range(0, 100000)]
        public double EvaporatingTime { get; set; }


        /// <summary>
        /// Defaults to 1 to satisfy the 0.1 minimum.
        /// </summary>
        [LTTPFieldId((int)ELTTParameters_20.NozzleDistance)]
        [LTTParamId((int)ETrumpfElement.VP_NozzleDistance)]
        [Length]
        [Range(0.1, 100)]

        public double NozzleDistance { get; set; } = 1;

        [LTTPFieldId((int)ELTTParameters_20.FocusDiameter)]
        [LTTParamId((int)ETrumpfElement.VP_FocusDiameter)]
        [LengthMicron]

        public TrumpfLaserDBData.EFocusDiameter FocusDiameter { get; set; }

        [LTTPFieldId((int)ELTTParameters_20.Varimode)]
        [LTTParamId((int)ETrumpfElement.VP_Varimode)]
        public TrumpfLaserDBData.EVarimode Varimode { get; set; }

        #region SpeedRange
        /// <summary>
        /// The first of three lower limits, each paired with a main value above it: Speed,
        /// LaserPower and GatingFrequency.
        /// </summary>
        [LTTPFieldId((int)ELTTParameters_20.SpeedLowerLimit)]
        [LTTParamId((int)ETrumpfElement.VP_SpeedLowerLimit)]
        [SpeedInM]
        [Range(0, 100000)]
        public double SpeedLowerLimit { get; set; }

        /// <summary>
        /// The lower limit for LaserPower, with the same Power tag and, like LaserPower, no Range.
        /// </summary>
        [LTTPFieldId((int)ELTTParameters_20.LaserPowerLowerLimit)]
        [LTTParamId((int)ETrumpfElement.VP_LaserPowerLowerLimit)]
        [Power]
        public int LaserPowerLowerLimit { get; set; }

        /// <summary>
        /// The lower limit for GatingFrequency, with the same 0 to 100000 range.
        /// </summary>
        [LTTPFieldId((int)ELTTParameters_20.GatingFrequencyLowerLimit)]
        [LTTParamId((int)ETrumpfElement.VP_GatingFrequencyLowerLimit)]
        [Frequency]
        [Range(0, 100000)]
        public int GatingFrequencyLowerLimit { get; set; }
        #endregion

        #region LateralAirBlast
        /// <summary>
        /// Uses the gentle-pierce lateral air blast field ids 7408 and 7410, with the VP parameter
        /// ids 5160 and 5170.
        /// </summary>
        [LTTPFieldId((int)ELTTParameters_20.LateralAirBlast)]
        [LTTParamId((int)ETrumpfElement.VP_LateralAirBlast)]
        public TrumpfLaserDBData.ELateralAirBlast LateralAirBlast { get; set; }

        [LTTPFieldId((int)ELTTParameters_20.LateralAirBlastPressure)]
        [LTTParamId((int)ETrumpfElement.VP_LateralAirBlastPressure)]
        [Pressure]
        [Range(0, 100)]
        public double LateralAirBlastPressure { get; set; }
        #endregion
    }


    /// <summary>
    /// Marking settings. The members and field ids are the same as in Vaporize, minus
    /// EvaporatingTime; the MA parameter ids from 5200 to 5320 are what distinguish them.
    /// </summary>
    public class Marking
    {
        /// <summary>
        /// Shares field id 7900 with Vaporize.LaserPower.
        /// </summary>
        [LTTPFieldId((int)ELTTParameters_20.LaserPower)]
        [LTTParamId((int)ETrumpfElement.MA_Power)]
        [Power]
        public int LaserPower { get; set; }

        [LTTPFieldId((int)ELTTParameters_20.GatingFrequency)]
        [LTTParamId((int)ETrumpfElement.MA_Frequency)]
        [Frequency]
        [Range(0.000, 100000)]
        public int GatingFrequency { get; set; }

        [LTTPFieldId((int)ELTTParameters_20.Speed)]
        [LTTParamId((int)ETrumpfElement.MA_Speed)]
        [SpeedInM]
        [Range(0, 100000)]
        public double Speed { get; set; }

        [LTTPFieldId((int)ELTTParameters_20.GasType)]
        [LTTParamId((int)ETrumpfElement.MA_GasType)]
        public TrumpfLaserDBData.EGasType GasType { get; set; }

        [LTTPFieldId((int)ELTTParameters_20.GasPressure)]
        [LTTParamId((int)ETrumpfElement.MA_GasPressure)]
        [Pressure]
        [Range(0, 100)]
        public double GasPressure { get; set; }

        [LTTPFieldId((int)ELTTParameters_20.MaximumPulsePower)]
        [LTTParamId((int)ETrumpfElement.MA_MaximumPower)]
        [Power]
        public int MaximumPulsePower { get; set; }

        /// <summary>
        /// Field id 7400 is the gentle-pierce focus id, reused here.
        /// </summary>
        [LTTPFieldId((int)ELTTParameters_20.FocusLineSettingValue)]
        [LTTParamId((int)ETrumpfElement.MA_FocusPosition)]
        [Length]
        [Range(-100, 100)]
        public double FocusLineSettingValue { get; set; }


        /// <summary>
        /// Defaults to 1 to stay above the Range minimum of 0.1.
        /// </summary>
        [LTTPFieldId((int)ELTTParameters_20.NozzleDistance)]
        [LTTParamId((int)ETrumpfElement.MA_NozzleDistance)]
        [Length]
        [Range(0.1, 100)]

        public double NozzleDistance { get; set; } = 1;

        [LTTPFieldId((int)ELTTParameters_20.FocusDiameter)]
        [LTTParamId((int)ETrumpfElement.MA_FocusDiameter)]
        [LengthMicron]

        public TrumpfLaserDBData.EFocusDiameter FocusDiameter { get; set; }

        [LTTPFieldId((int)ELTTParameters_20.Varimode)]
        [LTTParamId((int)ETrumpfElement.MA_Varimode)]
        public TrumpfLaserDBData.EVarimode Varimode { get; set; }
        #region SpeedRange
        /// <summary>
        /// Same lower-limit group as in Vaporize, with MA parameter ids 5300 to 5320.
        /// </summary>
        [LTTPFieldId((int)ELTTParameters_20.SpeedLowerLimit)]
        [LTTParamId((int)ETrumpfElement.MA_SpeedLowerLimit)]
        [SpeedInM]
        [Range(0, 100000)]
        public double SpeedLowerLimit { get; set; }

        [LTTPFieldId((int)ELTTParameters_20.LaserPowerLowerLimit)]
        [LTTParamId((int)ETrumpfElement.MA_LaserPowerLowerLimit)]
        [Power]
        public int LaserPowerLowerLimit { get; set; }

        [LTTPFieldId((int)ELTTParameters_20.GatingFrequencyLowerLimit)]
        [LTTParamId((int)ETrumpfElement.MA_GatingFrequencyLowerLimit)]
        [Frequency]
        [Range(0, 100000)]
        public int GatingFrequencyLowerLimit { get; set; }
        #endregion
        #region LateralAirBlast

        /// <summary>
        /// The lateral air blast pair reuses field ids 7408 and 7410, as the other groups do.
        /// </summary>
        [LTTPFieldId((int)ELTTParameters_20.LateralAirBlast)]
        public TrumpfLaserDBData.ELateralAirBlast LateralAirBlast { get; set; }

        [LTTPFieldId((int)ELTTParameters_20.LateralAirBlastPressure)]
        [Pressure]
        [Range(0, 100)]
        public double LateralAirBlastPressure { get; set; }
        #endregion
    }

    /// <summary>
    /// Dot-marking settings in two sets. The Marking ids (8001 to 8010) hold power, frequency,
    /// speed, gas, piercing and nozzle values. The Point ids (8011 to 8013) hold a separate gas
    /// type, pressure and nozzle distance.
    /// </summary>
    public class DotMarking
    {
        /// <summary>
        /// One of the few DotMarking fields that uses a gentle-pierce field id (7400); its
        /// parameter id is DM_FocusPosition (5420).
        /// </summary>
        [LTTPFieldId((int)ELTTParameters_20.FocusLineSettingValue)]
        [LTTParamId((int)ETrumpfElement.DM_FocusPosition)]
        [Length]
        [Range(-100, 100)]
        public double FocusLineSettingValue { get; set; }

        /// <summary>
        /// The property is called FocusDiameter, while its ids are OnPointFocusDiameter (8000 /
        /// 800). Search by id, not by property name.
        /// </summary>
        [LTTPFieldId((int)ELTTParameters_20.OnPointFocusDiameter)]
        [LTTParamId((int)ETrumpfElement.DM_OnPointFocusDiameter)]
        [LengthMicron]
        public TrumpfLaserDBData.EFocusDiameter FocusDiameter { get; set; }

        /// <summary>
        /// MaximumPulsePower maps to the Marking id 8001, not to the 7903 that Vaporize and Marking
        /// use.
        /// </summary>
        [LTTPFieldId((int)ELTTParameters_20.MarkingMaximumPulsePower)]
        [LTTParamId((int)ETrumpfElement.DM_MarkingMaximumPulsePower)]
        [Power]
        public int MaximumPulsePower { get; set; }

        /// <summary>
        /// The enum member names differ here (DM_Varimode and DM_Vari_mode), but they are the ids
        /// of this Varimode.
        /// </summary>
        [LTTPFieldId((int)ELTTParameters_20.DM_Varimode)]
        [LTTParamId((int)ETrumpfElement.DM_Vari_mode)]
        public TrumpfLaserDBData.EVarimode Varimode { get; set; }

        /// <summary>
        /// The property name LaserPower maps to the MarkingPower ids 8003 / 830.
        /// </summary>
        [LTTPFieldId((int)ELTTParameters_20.MarkingPower)]
        [LTTParamId((int)ETrumpfElement.DM_MarkingPower)]
        [Power]
        public int LaserPower { get; set; }

        [LTTPFieldId((int)ELTTParameters_20.MarkingGatingFrequency)]
        [LTTParamId((int)ETrumpfElement.DM_MarkingGatingFrequency)]
        [Frequency]
        [Range(0.000, 100000)]
        public int GatingFrequency { get; set; }

        [LTTPFieldId((int)ELTTParameters_20.MarkingSpeed)]
        [LTTParamId((int)ETrumpfElement.DM_MarkingSpeed)]
        [SpeedInM]
        [Range(0, 100000)]
        public double Speed { get; set; }

        /// <summary>
        /// GasType is for the marking set; the point set has its own PointGasType further down.
        /// </summary>
        [LTTPFieldId((int)ELTTParameters_20.MarkingGasType)]
        [LTTParamId((int)ETrumpfElement.DM_MarkingGasType)]
        public TrumpfLaserDBData.EGasType GasType { get; set; }

        [LTTPFieldId((int)ELTTParameters_20.MarkingGasPressure)]
        [LTTParamId((int)ETrumpfElement.DM_MarkingGasPressure)]
        [Pressure]
        [Range(0, 100)]
        public double GasPressure { get; set; }

        /// <summary>
        /// DotMarking is the only marking class with piercing time and ramp cycle fields. They use
        /// the DM parameter ids 2360 and 2370.
        /// </summary>
        [LTTPFieldId((int)ELTTParameters_20.MarkingPiercingTime)]
        [LTTParamId((int)ETrumpfElement.DM_MarkingPiercingTime)]
        [TimeInS]
        [Range(0, 10000)]
        public double PiercingTime { get; set; }

        [LTTPFieldId((int)ELTTParameters_20.MarkingRampCycleNumber)]
        [LTTParamId((int)ETrumpfElement.DM_MarkingRampCycleNumber)]
        [Range(0, 1000)]
        public int RampCycleNumber { get; set; }

        /// <summary>
        /// Defaults to 1 for the 0.1 Range minimum, just like PointNozzleDistance.
        /// </summary>
        [LTTPFieldId((int)ELTTParameters_20.MarkingNozzleDistance)]
        [LTTParamId((int)ETrumpfElement.DM_MarkingNozzleDistance)]
        [Length]
        [Range(0.1, 100)]
        public double NozzleDistance { get; set; } = 1;

        /// <summary>
        /// The point gas settings are independent of the marking GasType and GasPressure above.
        /// </summary>
        [LTTPFieldId((int)ELTTParameters_20.PointGasType)]
        [LTTParamId((int)ETrumpfElement.DM_PointGasType)]
        public TrumpfLaserDBData.EGasType PointGasType { get; set; }

        [LTTPFieldId((int)ELTTParameters_20.PointGasPressure)]
        [LTTParamId((int)ETrumpfElement.DM_PointGasPressure)]
        [Pressure]
        [Range(0, 100)]
        public double PointGasPressure { get; set; }

        /// <summary>
        /// PointNozzleDistance has parameter id 4893.
        /// </summary>
        [LTTPFieldId((int)ELTTParameters_20.PointNozzleDistance)]
        [LTTParamId((int)ETrumpfElement.DM_PointNozzleDistance)]
        [Length]
        [Range(0.1, 100)]
        public double PointNozzleDistance { get; set; } = 1;

        #region LateralAirBlast
        /// <summary>
        /// Reuses the gentle-pierce lateral air blast field ids, with DM parameter ids 5430 and
        /// 5440.
        /// </summary>
        [LTTPFieldId((int)ELTTParameters_20.LateralAirBlast)]
        [LTTParamId((int)ETrumpfElement.DM_LateralAirBlast)]
        public TrumpfLaserDBData.ELateralAirBlast LateralAirBlast { get; set; }

        [LTTPFieldId((int)ELTTParameters_20.LateralAirBlastPressure)]
        [LTTParamId((int)ETrumpfElement.DM_LateralAirBlastPressure)]
        [Pressure]
        [Range(0, 100)]
        public double LateralAirBlastPressure { get; set; }
        #endregion
    }

    /// <summary>
    /// Holds a single cutting-head selection. It is the only class here whose field id comes from
    /// ELTTParameters (8200) rather than ELTTParameters_20.
    /// </summary>
    public class CuttingHeadData
    {
        /// <summary>
        /// The property is called NozzleType, while the enum type and the parameter id say
        /// CuttingHead.
        /// </summary>
        [LTTPFieldId((int)ELTTParameters.ENozzleType)]
        [LTTParamId((int)ETrumpfElement.CuttingHead)]
        public TrumpfLaserDBData.ECuttingHead NozzleType { get; set; }
    }

    /// <summary>
    /// One ramp cycle record, read as binary by Populate. With no name in SkipProps, it takes 74
    /// bytes: a 2-byte CycleNumber followed by 18 four-byte uints (6 powers, 5 times, 6 frequencies
    /// and PulsePower).
    /// </summary>
    public class RampCycleData
    {
        /// <summary>
        /// The first value read: a ushort, so it takes 2 bytes of the stream.
        /// </summary>
        public ushort CycleNumber { get; set; }

        /// <summary>
        /// A bool, so Populate never reads it from the stream whatever SkipProps holds. Only the
        /// CycleNumber test sets it.
        /// </summary>
        [Skip()]
        public bool IsEditable { get; set; }

        #region Powers

        /// <summary>
        /// Power1 to Power6 are read in order as 4-byte uints.
        /// </summary>
        [Power()]
        public uint Power1 { get; set; }
        [Power()]
        public uint Power2 { get; set; }
        [Power()]
        public uint Power3 { get; set; }
        [Power()]
        public uint Power4 { get; set; }
        [Power()]
        public uint Power5 { get; set; }
        [Power()]
        public uint Power6 { get; set; }

        #endregion
        #region Times
        /// <summary>
        /// Five times, Time12 to Time56, sit alongside six powers. They are tagged TimeInMS, unlike
        /// the seconds-based times of the other classes.
        /// </summary>
        [TimeInMS()]
        public uint Time12 { get; set; }
        [TimeInMS()]
        public uint Time23 { get; set; }
        [TimeInMS()]
        public uint Time34 { get; set; }
        [TimeInMS()]
        public uint Time45 { get; set; }
        [TimeInMS()]
        public uint Time56 { get; set; }
        #endregion
        #region Frequency
        /// <summary>
        /// Works as the first of six frequencies, and it is the fallback value for Frequency2 to
        /// Frequency6 when they read as zero.
        /// </summary>
        [Frequency()]
        public uint GatingFrequency { get; set; }
        [Frequency()]
        public uint Frequency2 { get; set; }
        [Frequency()]
        public uint Frequency3 { get; set; }
        [Frequency()]
        public uint Frequency4 { get; set; }
        [Frequency()]
        public uint Frequency5 { get; set; }
        [Frequency()]
        public uint Frequency6 { get; set; }
        #endregion
        /// <summary>
        /// The last field in the record layout.
        /// </summary>
        [Power()]
        public uint PulsePower { get; set; }

        /// <summary>
        /// Reads the stream into obj, or into this instance when obj is null. It consumes one value
        /// per ushort or uint property, in the order GetProperties returns them, so reordering or
        /// inserting such properties shifts every later field. BinaryReader reads little-endian and
        /// throws EndOfStreamException on a short stream, which leaves the fields read so far
        /// already set.
        /// </summary>
        public void Populate(BinaryReader br, object obj = null)
        {
            // Lets callers omit obj; the reflection loop then targets this instance.
            obj = obj ?? this;
            // Reflects over the runtime type of obj, so a subclass instance brings its own extra
            // properties into the read.
            var objProps = obj.GetType().GetProperties();
            foreach (var p in objProps)
            {
                // Exclusion here goes by the name list TrumpfLaserDBData.SkipProps, not by the
                // Skip attribute, so marking a property [Skip] alone does not stop it from being
                // read.
                if (!TrumpfLaserDBData.SkipProps.Contains(p.Name))
                {
                    var pType = p.PropertyType;
                    // Properties of any other type, such as the bool IsEditable, match neither
                    // case and consume no bytes.
                    switch (pType)
                    {
                        case var _ when pType == typeof(ushort):
                            // Takes 2 bytes; CycleNumber is the only ushort property.
                            p.SetValue(obj, br.ReadUInt16());
                            break;
                        case var _ when pType == typeof(uint):
                            // Takes 4 bytes for each uint property.
                            p.SetValue(obj, br.ReadUInt32());
                            break;
                    }
                }
            }
            // These checks use this instance's properties, not obj's. For example, a CycleNumber
            // of 181 sets IsEditable to true, while 180 leaves it as it was; Populate never sets
            // it back to false.
            if (CycleNumber > 180)
                IsEditable = true;

            // A zero frequency takes the GatingFrequency. For example, with a GatingFrequency of
            // 5000 and a Frequency3 that reads 0, Frequency3 becomes 5000. If GatingFrequency is 0
            // as well, the value stays 0.
            if (Frequency2 == 0)
                Frequency2 = GatingFrequency;
            if (Frequency3 == 0)
                Frequency3 = GatingFrequency;
            if (Frequency4 == 0)
                Frequency4 = GatingFrequency;
            if (Frequency5 == 0)
                Frequency5 = GatingFrequency;
            if (Frequency6 == 0)
                Frequency6 = GatingFrequency;
        }
    }

    // Controller P-field ids of the LTT groups in this file, numbered like PierceNormal's 70xx/71xx/72xx
    // fields (see LTTData.mSTAMMIds): gentle 73xx/74xx, levels 75xx/76xx, vaporize 79xx, dot marking 80xx.
    // Vaporize and Marking reuse the gentle-pierce ids of the same name.
    public enum ELTTParameters_20
    {
        /// <summary>
        /// Base gentle-pierce field ids. PierceGentle, Vaporize, Marking and DotMarking all reuse
        /// some of these names.
        /// </summary>
        FocusLineSettingValue = 7400, PiercingTime = 7401, RampCycleNumber = 7402, NozzleDistance = 7403,
        BlowoutTimeAfterPierce = 7404, GasType = 7405, GasPressure = 7406, PierceSensors = 7407,
        LateralAirBlast = 7408, LateralAirBlastPressure = 7410, FocusDiameter = 7411, OilSpray = 7413,
        PiercingMode = 7414, Varimode = 7416,

        /// <summary>
        /// WithOutSensor ids. 7301 is not used, and the members are not in the same order as the
        /// matching base ids.
        /// </summary>
        WithOutSensorPiercingTime = 7300, WithOutSensorNozzleDistance = 7302, WithOutSensorBlowoutTimeAfterPierce = 7303,
        WithOutSensorGasType = 7304, WithOutSensorGasPressure = 7305, WithOutSensorOilSpray = 7306,

        /// <summary>
        /// Level-2 ids. The last two (7512, 7514) are numbered differently from the base block's
        /// 7413 and 7416.
        /// </summary>
        Level2FocusLineSettingValue = 7500, Level2PiercingTime = 7501, Level2RampCycleNumber = 7502, Level2NozzleDistance = 7503,
        Level2BlowoutTimeAfterPierce = 7504, Level2GasType = 7505, Level2GasPressure = 7506, Level2PierceSensors = 7507,
        Level2LateralAirBlast = 7508, Level2LateralAirBlastPressure = 7510, Level2FocusDiameter = 7511, Level2OilSpray = 7512,
        Level2Varimode = 7514,

        /// <summary>
        /// Level-3 ids, numbered exactly like level 2 but in the 7600s.
        /// </summary>
        Level3FocusLineSettingValue = 7600, Level3PiercingTime = 7601, Level3RampCycleNumber = 7602, Level3NozzleDistance = 7603,
        Level3BlowoutTimeAfterPierce = 7604, Level3GasType = 7605, Level3GasPressure = 7606, Level3PierceSensors = 7607,
        Level3LateralAirBlast = 7608, Level3LateralAirBlastPressure = 7610, Level3FocusDiameter = 7611, Level3OilSpray = 7612,
        Level3Varimode = 7614,

        /// <summary>
        /// Vaporize and Marking both use this block of ids.
        /// </summary>
        LaserPower = 7900, GatingFrequency = 7901, Speed = 7902, MaximumPulsePower = 7903, EvaporatingTime = 7904,
        SpeedLowerLimit = 7905, LaserPowerLowerLimit = 7906, GatingFrequencyLowerLimit = 7907,

        /// <summary>
        /// Dot-marking ids, which run from 8000 to 8013 with no gaps.
        /// </summary>
        OnPointFocusDiameter = 8000, MarkingMaximumPulsePower = 8001, DM_Varimode = 8002, MarkingPower = 8003,
        MarkingGatingFrequency = 8004, MarkingSpeed = 8005, MarkingGasType = 8006, MarkingGasPressure = 8007,
        MarkingPiercingTime = 8008, MarkingRampCycleNumber = 8009, MarkingNozzleDistance = 8010, PointGasType = 8011,
        PointGasPressure = 8012, PointNozzleDistance = 8013,
    }

    public enum ELTTParameters
    {
        /// <summary>
        /// The only member, used by CuttingHeadData.
        /// </summary>
        ENozzleType = 8200,
    }

    // STAMM parameter numbers: mSTAMMIds of the element's P-field where it has one, otherwise free numbers.
    public enum ETrumpfElement
    {
        /// <summary>
        /// Gentle-pierce parameter ids. Unlike the field ids, every ETrumpfElement value in this
        /// enum is distinct, so a parameter id alone identifies a property.
        /// </summary>
        PG_FocusPosition = 2180, PG_Time = 2190, PG_Ramp = 2200, PG_NozzleDistance = 2210, PG_BlowOutTime = 2220,
        PG_GasType = 2230, PG_GasPressure = 2240, PG_PierceSensor = 2250, PG_LateralAirBlast = 2260,
        PG_LateralAirBlastPressure = 3010, PG_FocusDiameter = 3080, PG_OilSpray = 3700, PG_PiercingMode = 3980,
        PG_Varimode = 4887,
        PG_WithOutSensorPiercingTime = 650, PG_WithOutSensorNozzleDistance = 670, PG_WithOutSensorBlowoutTimeAfterPierce = 680,
        PG_WithOutSensorGasType = 690, PG_WithOutSensorGasPressure = 700, PG_WithOutSensorOilSpray = 710,

        /// <summary>
        /// Level-2 parameter ids in steps of 10, with 3800 not used, and Varimode placed at 4888.
        /// </summary>
        PGLevel2_FocusPosition = 3710, PGLevel2_Time = 3720, PGLevel2_Ramp = 3730, PGLevel2_NozzleDistance = 3740,
        PGLevel2_BlowOutTime = 3750, PGLevel2_GasType = 3760, PGLevel2_GasPressure = 3770, PGLevel2_PierceSensor = 3780,
        PGLevel2_LateralAirBlast = 3790, PGLevel2_LateralAirBlastPressure = 3810, PGLevel2_FocusDiameter = 3820,
        PGLevel2_OilSpray = 3830, PGLevel2_Varimode = 4888,

        /// <summary>
        /// Level-3 parameter ids. They continue right after level 2's 3830 and skip 3930.
        /// </summary>
        PGLevel3_FocusPosition = 3840, PGLevel3_Time = 3850, PGLevel3_Ramp = 3860, PGLevel3_NozzleDistance = 3870,
        PGLevel3_BlowOutTime = 3880, PGLevel3_GasType = 3890, PGLevel3_GasPressure = 3900, PGLevel3_PierceSensor = 3910,
        PGLevel3_LateralAirBlast = 3920, PGLevel3_LateralAirBlastPressure = 3940, PGLevel3_FocusDiameter = 3950,
        PGLevel3_OilSpray = 3960, PGLevel3_Varimode = 4889,

        /// <summary>
        /// Vaporize parameter ids: eight in the 720 to 790 range, and the rest from 5100 to 5170.
        /// </summary>
        VP_Power = 720, VP_Frequency = 730, VP_Speed = 740, VP_MaximumPower = 750, VP_Time = 760,
        VP_SpeedLowerLimit = 770, VP_LaserPowerLowerLimit = 780, VP_GatingFrequencyLowerLimit = 790,
        VP_GasType = 5100, VP_GasPressure = 5110, VP_FocusPosition = 5120, VP_NozzleDistance = 5130,
        VP_FocusDiameter = 5140, VP_Varimode = 5150, VP_LateralAirBlast = 5160, VP_LateralAirBlastPressure = 5170,

        /// <summary>
        /// Marking parameter ids from 5200 to 5320, in steps of 10.
        /// </summary>
        MA_Power = 5200, MA_Frequency = 5210, MA_Speed = 5220, MA_GasType = 5230, MA_GasPressure = 5240,
        MA_MaximumPower = 5250, MA_FocusPosition = 5260, MA_NozzleDistance = 5270, MA_FocusDiameter = 5280,
        MA_Varimode = 5290, MA_SpeedLowerLimit = 5300, MA_LaserPowerLowerLimit = 5310, MA_GatingFrequencyLowerLimit = 5320,

        /// <summary>
        /// Dot-marking parameter ids, spread across several ranges from 800 to 5440.
        /// </summary>
        DM_OnPointFocusDiameter = 800, DM_MarkingMaximumPulsePower = 810, DM_Vari_mode = 820, DM_MarkingPower = 830,
        DM_MarkingGatingFrequency = 840, DM_MarkingSpeed = 850, DM_MarkingGasType = 860, DM_MarkingGasPressure = 5400,
        DM_MarkingPiercingTime = 2360, DM_MarkingRampCycleNumber = 2370, DM_MarkingNozzleDistance = 2400,
        DM_PointGasType = 3030, DM_PointGasPressure = 5410, DM_PointNozzleDistance = 4893,
        DM_FocusPosition = 5420, DM_LateralAirBlast = 5430, DM_LateralAirBlastPressure = 5440,

        /// <summary>
        /// The parameter id of CuttingHeadData.NozzleType.
        /// </summary>
        CuttingHead = 940,
    }

}

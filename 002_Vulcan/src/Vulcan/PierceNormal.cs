/*
 * Holds piercing parameters in three sets: one active set with field ids 7201 to 7215, and two
 * sets marked Skip for piercing with a sensor (71xx) and without one (70xx). The two Skip sets
 * each repeat gas pressure, piercing time, nozzle distance, blowout time, gas type and oil spray.
 * PierceInfo is the only member without attributes and holds a string-to-float map. As with the
 * other parameter classes, the attributes are data only and nothing here acts on them.
 */
using PelbeRex;
using System.Collections.Generic;
namespace Vulcan
{
    public class PierceNormal
    {
        [LTTPFieldId(7201)]
        [LTTParamId(4600)]
        [Length]
        [Range(-100, 100)]
        public double FocusLineSettingValue { get; set; } = 0;

        [LTTPFieldId(7202)]
        [LTTParamId(4610)]
        [TimeInS]
        [Range(0, 10000)]
        public double PiercingTime { get; set; } = 0;


        /// <summary>
        /// RampCycleNumber is an int count with a Range but no unit marker, unlike the properties
        /// around it.
        /// </summary>
        [LTTPFieldId(7203)]
        [LTTParamId(4620)]
        [Range(0, 1000)]
        public int RampCycleNumber { get; set; } = 0;

        [LTTPFieldId(7204)]
        [LTTParamId(4630)]
        [Length]
        [Range(0.1, 100)]
        public double NozzleDistance { get; set; } = 1;

        [LTTPFieldId(7205)]
        [LTTParamId(4640)]
        [TimeInS]
        [Range(0, 100000)]
        public double BlowoutTimeAfterPierce { get; set; } = 0;

        [LTTPFieldId(7206)]
        [LTTParamId(4650)]
        public TrumpfLaserDBData.EGasType GasType { get; set; }

        [LTTPFieldId(7207)]
        [LTTParamId(4660)]
        [Pressure]
        [Range(0, 100)]
        public double GasPressure { get; set; } = 0;

        /// <summary>
        /// OilSpray is the only property of the active 72xx set marked Skip, just like every
        /// WithSensor and WithOutSensor field.
        /// </summary>
        [Skip]
        [LTTPFieldId(7208)]
        [LTTParamId(4670)]
        public TrumpfLaserDBData.EOilSpray OilSpray { get; set; }

        [LTTPFieldId(7209)]
        [LTTParamId(4680)]
        public TrumpfLaserDBData.EPierceSensors PierceSensors { get; set; }

        [LTTPFieldId(7210)]
        [LTTParamId(4690)]
        public TrumpfLaserDBData.ELateralAirBlast LateralAirBlast { get; set; }

        [LTTPFieldId(7211)]
        [LTTParamId(4700)]
        [LengthMicron]
        public TrumpfLaserDBData.EFocusDiameter FocusDiameter { get; set; }

        [LTTPFieldId(7212)]
        [LTTParamId(4710)]
        [Pressure]
        [Range(0, 100)]
        public double LateralAirBlastPressure { get; set; } = 0;

        [LTTPFieldId(7213)]
        [LTTParamId(4720)]
        public TrumpfLaserDBData.EPierceMode PierceMode { get; set; }

        [LTTPFieldId(7215)]
        [LTTParamId(4886)]
        public TrumpfLaserDBData.EVarimode Varimode { get; set; }

        /// <summary>
        /// The WithSensor group uses field ids 7102 to 7108 and param ids 2090 to 2150. Its
        /// declaration order differs from its id order, with gas pressure (7107) listed first.
        /// </summary>
        [LTTPFieldId(7107)]
        [LTTParamId(2140)]
        [Pressure]
        [Range(0, 100)]
        [Skip]
        public double WithSensorGasPressure { get; set; } = 0;

        [LTTPFieldId(7102)]
        [LTTParamId(2090)]
        [TimeInS]
        [Range(0, 10000)]
        [Skip]
        public double WithSensorPiercingTime { get; set; } = 0;

        [LTTPFieldId(7104)]
        [LTTParamId(2110)]
        [Length]
        [Range(0.1, 100)]
        [Skip]
        public double WithSensorNozzleDistance { get; set; } = 1;

        [LTTPFieldId(7105)]
        [LTTParamId(2120)]
        [TimeInS]
        [Range(0, 100000)]
        [Skip]
        public double WithSensorBlowoutTimeAfterPierce { get; set; } = 0;

        [LTTPFieldId(7106)]
        [LTTParamId(2130)]
        [Skip]
        public TrumpfLaserDBData.EGasType WithSensorGasType { get; set; }

        [Skip]
        [LTTPFieldId(7108)]
        [LTTParamId(2150)]
        public TrumpfLaserDBData.EOilSpray WithSensorOilSpray { get; set; }

        /// <summary>
        /// The WithOutSensor group uses field ids 7001 to 7007 and param ids 580 to 640, and again
        /// declares gas pressure first.
        /// </summary>
        [LTTPFieldId(7006)]
        [LTTParamId(630)]
        [Pressure]
        [Range(0, 100)]
        [Skip]
        public double WithOutSensorGasPressure { get; set; } = 0;

        [LTTPFieldId(7001)]
        [LTTParamId(580)]
        [TimeInS]
        [Range(0, 10000)]
        [Skip]
        public double WithOutSensorPiercingTime { get; set; } = 0;

        [LTTPFieldId(7003)]
        [LTTParamId(600)]
        [Length]
        [Range(0.1, 100)]
        [Skip]
        public double WithOutSensorNozzleDistance { get; set; } = 1;

        [LTTPFieldId(7004)]
        [LTTParamId(610)]
        [TimeInS]
        [Range(0, 100000)]
        [Skip]
        public double WithOutSensorBlowoutTimeAfterPierce { get; set; } = 0;

        [LTTPFieldId(7005)]
        [LTTParamId(620)]
        [Skip]
        public TrumpfLaserDBData.EGasType WithOutSensorGasType { get; set; }

        [Skip]
        [LTTPFieldId(7007)]
        [LTTParamId(640)]
        public TrumpfLaserDBData.EOilSpray WithOutSensorOilSpray { get; set; }

        /// <summary>
        /// PierceInfo starts as an empty dictionary, so a new instance can be added to without a
        /// null check. It has no field or param id, so it stands outside the id-tagged parameter
        /// set.
        /// </summary>
        public Dictionary<string, float> PierceInfo { get; set; } = new Dictionary<string, float>();
    }
}

/*
 * Holds the cutting parameters for large contours as a plain settable property bag with no
 * behaviour of its own. Every property carries an LTTPFieldId and an LTTParamId number, most also
 * carry a unit marker, and many carry a Range; nothing in these files reads those attributes, so
 * loading, checking or converting the values happens outside these classes. The field ids group
 * the properties: 620x and 621x for focus and beam settings, 630x for normal cutting, 635x for the
 * reduced variant and 640x for nanojoints.
 */
using PelbeRex;
namespace Vulcan
{
    public class CuttingLargeContour
    {
        [LTTPFieldId(6201)]
        [LTTParamId(1120)]
        [Length]
        [Range(-100, 100)]
        public double FocusLineSettingValue { get; set; } = 0;

        /// <summary>
        /// FocusDiameter has no initializer, so a new instance holds the enum member whose
        /// underlying value is 0.
        /// </summary>
        [LTTPFieldId(6207)]
        [LTTParamId(2970)]
        [LengthMicron]
        public TrumpfLaserDBData.EFocusDiameter FocusDiameter { get; set; }

        [LTTPFieldId(6200)]
        [LTTParamId(240)]
        [Length]
        [Range(0, 10)]
        public double Kerf { get; set; } = 0;

        /// <summary>
        /// This int percentage has no initializer and starts at 0, which lies inside its 0 to 100
        /// Range.
        /// </summary>
        [LTTPFieldId(6210)]
        [LTTParamId(4560)]
        [Percent]
        [Range(0, 100)]
        public int MiscutBigSizeContour { get; set; }

        [LTTPFieldId(6211)]
        [LTTParamId(4880)]
        public TrumpfLaserDBData.EVarimode Varimode { get; set; }

        [LTTPFieldId(6208)]
        [LTTParamId(3150)]
        [Power]
        public int PeakPower { get; set; }

        [LTTPFieldId(6206)]
        [LTTParamId(2760)]
        [Length]
        [Range(-100, 100)]
        public double StartFocusLineSettingValue { get; set; } = 0;

        [LTTPFieldId(6300)]
        [LTTParamId(250)]
        [Power]
        public int LaserPower { get; set; }

        [LTTPFieldId(6301)]
        [LTTParamId(260)]
        [Frequency]
        [Range(0, 100000)]
        public int GatingFrequency { get; set; }

        [LTTPFieldId(6302)]
        [LTTParamId(270)]
        [SpeedInM]
        [Range(0, 100000)]
        public double Speed { get; set; }

        [LTTPFieldId(6303)]
        [LTTParamId(280)]
        [Length]
        [Range(0.1, 100)]
        public double NozzleDistance { get; set; } = 1;

        [LTTPFieldId(6304)]
        [LTTParamId(290)]
        [Pressure]
        [Range(0, 100)]
        public double GasPressure { get; set; } = 0;

        /// <summary>
        /// Each Reduced property mirrors one in the 630x group, with both ids 50 higher: LaserPower
        /// is 6300/250 and ReducedLaserPower is 6350/300.
        /// </summary>
        [LTTPFieldId(6350)]
        [LTTParamId(300)]
        [Power]
        public int ReducedLaserPower { get; set; }

        [LTTPFieldId(6351)]
        [LTTParamId(310)]
        [Frequency]
        [Range(0, 100000)]
        public int ReducedGatingFrequency { get; set; }

        [LTTPFieldId(6352)]
        [LTTParamId(320)]
        [SpeedInM]
        [Range(0, 100000)]
        public double ReducedSpeed { get; set; }

        [LTTPFieldId(6353)]
        [LTTParamId(330)]
        [Length]
        [Range(0.1, 100)]
        public double ReducedNozzleDistance { get; set; } = 1;

        [LTTPFieldId(6354)]
        [LTTParamId(340)]
        [Pressure]
        [Range(0, 100)]
        public double ReducedGasPressure { get; set; } = 0;

        [LTTPFieldId(6403)]
        [LTTParamId(4840)] [Length] [Range(0, 10000)]
        public double NanojointLength1 { get; set; } = 0;

        [LTTPFieldId(6404)]
        [LTTParamId(4850)]
        [Length]
        [Range(0, 10000)]
        public double NanojointLength2 { get; set; } = 0;

        [LTTPFieldId(6405)]
        [LTTParamId(4860)]
        [Length]
        [Range(0, 10000)]
        public double NanojointLength3 { get; set; } = 0;

        /// <summary>
        /// NanojointPower starts at -1 rather than 0, and it has no Range, so a fresh instance
        /// reports -1 until the value is set.
        /// </summary>
        [LTTPFieldId(6400)]
        [LTTParamId(4810)]
        [Power]
        public int NanojointPower { get; set; } = -1;

        /// <summary>
        /// The upper bound 0.1 * 1000000 is a constant expression that evaluates to 100000, the
        /// same as the other speed Ranges, and the 0.1 default sits exactly on the lower bound.
        /// </summary>
        [LTTPFieldId(6401)]
        [LTTParamId(4820)]
        [SpeedInM]
        [Range(0.1, 0.1 * 1000000)]
        public double NanojointSpeed { get; set; } = 0.1;

        [LTTPFieldId(6402)]
        [LTTParamId(4830)]
        [Pressure]
        [Range(0.1, 25)]
        public double NanojointGasPressure { get; set; } = 2;
    }
}

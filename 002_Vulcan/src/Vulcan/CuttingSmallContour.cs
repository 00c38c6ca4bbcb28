/*
 * Holds the cutting parameters for small contours, matching the medium-contour class property for
 * property except that the miscut percentage is named for the small size. Field ids use 670x and
 * 671x for focus and beam settings, 680x for normal cutting and 685x for reduced cutting. The
 * cutting param ids, 460 to 560, follow on from the medium ones.
 */
using PelbeRex;
namespace Vulcan
{
    public class CuttingSmallContour
    {
        [LTTPFieldId(6701)]
        [LTTParamId(1140)]
        [Length]
        [Range(-100, 100)]
        public double FocusLineSettingValue { get; set; } = 0;

        /// <summary>
        /// Across the large, medium and small classes, the FocusDiameter param ids step up by 10
        /// (2970, 2980, 2990). PeakPower steps down (3150, 3140, 3130), and
        /// StartFocusLineSettingValue steps up (2760, 2770, 2780).
        /// </summary>
        [LTTPFieldId(6707)]
        [LTTParamId(2990)]
        [LengthMicron]
        public TrumpfLaserDBData.EFocusDiameter FocusDiameter { get; set; }

        [LTTPFieldId(6700)]
        [LTTParamId(460)]
        [Length]
        [Range(0, 10)]
        public double Kerf { get; set; } = 0;

        [LTTPFieldId(6710)]
        [LTTParamId(4580)]
        [Percent]
        [Range(0, 100)]
        public int MiscutSmallSizeContour { get; set; }

        [LTTPFieldId(6711)]
        [LTTParamId(4882)]
        public TrumpfLaserDBData.EVarimode Varimode { get; set; }

        [LTTPFieldId(6708)]
        [LTTParamId(3130)]
        [Power]
        public int PeakPower { get; set; }

        [LTTPFieldId(6706)]
        [LTTParamId(2780)]
        [Length]
        [Range(-100, 100)]
        public double StartFocusLineSettingValue { get; set; } = 0;

        [LTTPFieldId(6800)]
        [LTTParamId(470)]
        [Power]
        public int LaserPower { get; set; }

        [LTTPFieldId(6801)]
        [LTTParamId(480)]
        [Frequency]
        [Range(0, 100000)]
        public int GatingFrequency { get; set; }

        [LTTPFieldId(6802)]
        [LTTParamId(490)]
        [SpeedInM]
        [Range(0, 100000)]
        public double Speed { get; set; }

        /// <summary>
        /// NozzleDistance starts at 1, because the usual 0 default would fall below the 0.1 lower
        /// bound of its Range.
        /// </summary>
        [LTTPFieldId(6803)]
        [LTTParamId(500)]
        [Length]
        [Range(0.1, 100)]
        public double NozzleDistance { get; set; } = 1;

        [LTTPFieldId(6804)]
        [LTTParamId(510)]
        [Pressure]
        [Range(0, 100)]
        public double GasPressure { get; set; } = 0;

        [LTTPFieldId(6850)]
        [LTTParamId(520)]
        [Power]
        public int ReducedLaserPower { get; set; }

        [LTTPFieldId(6851)]
        [LTTParamId(530)]
        [Frequency]
        [Range(0, 100000)]
        public int ReducedGatingFrequency { get; set; }

        [LTTPFieldId(6852)]
        [LTTParamId(540)]
        [SpeedInM]
        [Range(0, 100000)]
        public double ReducedSpeed { get; set; }

        [LTTPFieldId(6853)]
        [LTTParamId(550)]
        [Length]
        [Range(0.1, 100)]
        public double ReducedNozzleDistance { get; set; } = 1;

        [LTTPFieldId(6854)]
        [LTTParamId(560)]
        [Pressure]
        [Range(0, 100)]
        public double ReducedGasPressure { get; set; } = 0;
    }
}

/*
 * Holds speed-dependent limits: three speed thresholds each paired with a laser power, three more
 * each paired with a gating frequency, and a LargeContour enum. The values are only stored here,
 * and no code in these files compares or interpolates them. The middle pairs carry field ids 6459
 * to 6462 and param ids 4500 to 4530, out of sequence with the upper and lower pairs declared
 * around them.
 */
using PelbeRex;
namespace Vulcan
{
    public class LaserPowerCtrl
    {
        [LTTPFieldId(6450)]
        [LTTParamId(1760)]
        public TrumpfLaserDBData.ELargeContour LargeContour { get; set; }

        [LTTPFieldId(6451)]
        [LTTParamId(1950)]
        [SpeedInM]
        [Range(0, 100000)]
        public double SpeedUpperLimit { get; set; }

        [LTTPFieldId(6452)]
        [LTTParamId(1960)]
        [Power]
        public int LaserPowerUpperLimit { get; set; }

        [LTTPFieldId(6459)]
        [LTTParamId(4500)]
        [SpeedInM]
        [Range(0, 100000)]
        public double SpeedMiddleLimit { get; set; }

        [LTTPFieldId(6460)]
        [LTTParamId(4510)]
        [Power]
        public int LaserPowerMiddleLimit { get; set; }

        /// <summary>
        /// No code here orders SpeedLowerLimit, SpeedMiddleLimit and SpeedUpperLimit relative to
        /// each other; each carries only its own 0 to 100000 Range.
        /// </summary>
        [LTTPFieldId(6453)]
        [LTTParamId(1970)]
        [SpeedInM]
        [Range(0, 100000)]
        public double SpeedLowerLimit { get; set; }

        [LTTPFieldId(6454)]
        [LTTParamId(1980)]
        [Power]
        public int LaserPowerLowerLimit { get; set; }

        [LTTPFieldId(6455)]
        [LTTParamId(1990)]
        [SpeedInM]
        [Range(0, 100000)]
        public double FrequencySpeedUpperLimit { get; set; }

        /// <summary>
        /// The frequency limits have their own FrequencySpeed thresholds instead of sharing those
        /// of the power limits, so the power pairs and frequency pairs can be set at different
        /// speeds.
        /// </summary>
        [LTTPFieldId(6456)]
        [LTTParamId(2000)]
        [Frequency]
        [Range(0, 100000)]
        public int GatingFrequencyUpperLimit { get; set; }

        [LTTPFieldId(6461)]
        [LTTParamId(4520)]
        [SpeedInM]
        [Range(0, 100000)]
        public double FrequencySpeedMiddleLimit { get; set; }

        [LTTPFieldId(6462)]
        [LTTParamId(4530)]
        [Frequency]
        [Range(0, 100000)]
        public int GatingFrequencyMiddleLimit { get; set; }

        [LTTPFieldId(6457)]
        [LTTParamId(2010)]
        [SpeedInM]
        [Range(0, 100000)]
        public double FrequencySpeedLowerLimit { get; set; }

        [LTTPFieldId(6458)]
        [LTTParamId(2020)]
        [Frequency]
        [Range(0, 100000)]
        public int GatingFrequencyLowerLimit { get; set; }
    }
}

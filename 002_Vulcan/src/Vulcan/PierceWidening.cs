/*
 * Holds parameters for widening a pierce. A shared 770x set covers power, frequency, feed rate,
 * nozzle distance and gas, followed by two parallel stages, Widen1 (780x) and Widen2 (785x). Each
 * stage has its own focus line, focus diameter, widening radius and Varimode. The second stage's
 * ids are 50 higher in field id and 40 higher in param id, except Varimode, whose param ids are
 * 4890 and 4891.
 */
using PelbeRex;
namespace Vulcan
{
    public class PierceWidening
    {
        /// <summary>
        /// MeanPower and PulsePower are both Power values with no Range and no initializer, so each
        /// starts at 0.
        /// </summary>
        [LTTPFieldId(7700)]
        [LTTParamId(4000)]
        [Power]
        public int MeanPower { get; set; }

        [LTTPFieldId(7701)]
        [LTTParamId(4010)]
        [Frequency]
        [Range(0, 100000)]
        public int Frequency { get; set; }

        [LTTPFieldId(7702)]
        [LTTParamId(4020)]
        [Power]
        public int PulsePower { get; set; }

        [LTTPFieldId(7703)]
        [LTTParamId(4030)]
        [SpeedInM]
        [Range(0, 100000)]
        public double FeedRate { get; set; }

        [LTTPFieldId(7704)]
        [LTTParamId(4040)]
        [Length]
        [Range(0.1, 100)]
        public double NozzleDistance { get; set; } = 1;

        [LTTPFieldId(7705)]
        [LTTParamId(4050)]
        [Pressure]
        [Range(0, 100)]
        public double GasPressure { get; set; } = 0;

        [LTTPFieldId(7706)]
        [LTTParamId(4060)]
        public TrumpfLaserDBData.EGasType GasType { get; set; }

        /// <summary>
        /// The stage focus line values have no initializer, unlike the focus lines in the other
        /// classes, but they still start at 0 and so stay inside their -100 to 100 Range.
        /// </summary>
        [LTTPFieldId(7800)]
        [LTTParamId(4070)]
        [Length]
        [Range(-100, 100)]
        public double FocusLineSettingValueWiden1 { get; set; }

        [LTTPFieldId(7802)]
        [LTTParamId(4090)]
        [LengthMicron]
        public TrumpfLaserDBData.EFocusDiameter FocusDiameterWiden1 { get; set; }

        /// <summary>
        /// RadiusWideningWiden1 has a Range of 0 to 100 and starts at 0, its lower bound.
        /// </summary>
        [LTTPFieldId(7803)]
        [LTTParamId(4100)]
        [Length]
        [Range(0, 100)]
        public double RadiusWideningWiden1 { get; set; }

        [LTTPFieldId(7804)]
        [LTTParamId(4890)]
        public TrumpfLaserDBData.EVarimode VarimodeWiden1 { get; set; }

        [LTTPFieldId(7850)]
        [LTTParamId(4110)]
        [Length]
        [Range(-100, 100)]
        public double FocusLineSettingValueWiden2 { get; set; }

        [LTTPFieldId(7852)]
        [LTTParamId(4130)]
        [LengthMicron]
        public TrumpfLaserDBData.EFocusDiameter FocusDiameterWiden2 { get; set; }

        [LTTPFieldId(7853)]
        [LTTParamId(4140)]
        [Length]
        [Range(0, 100)]
        public double RadiusWideningWiden2 { get; set; }

        [LTTPFieldId(7854)]
        [LTTParamId(4891)]
        public TrumpfLaserDBData.EVarimode VarimodeWiden2 { get; set; }
    }
}

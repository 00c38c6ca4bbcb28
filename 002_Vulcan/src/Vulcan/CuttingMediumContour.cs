/*
 * Holds the cutting parameters for medium contours, laid out like the large-contour class but
 * without its nanojoint group. The field ids run 650x and 651x for focus and beam settings, 660x
 * for normal cutting and 665x for the reduced variant. The param ids for the cutting fields
 * continue where the large-contour ones stop, covering 350 to 450. As in the other parameter
 * classes, the attributes are metadata only, and no code here acts on them.
 */
using PelbeRex;
namespace Vulcan
{
    public class CuttingMediumContour
    {
        [LTTPFieldId(6501)]
        [LTTParamId(1130)]
        [Length]
        [Range(-100, 100)]
        public double FocusLineSettingValue { get; set; } = 0;

        [LTTPFieldId(6507)]
        [LTTParamId(2980)]
        [LengthMicron]
        public TrumpfLaserDBData.EFocusDiameter FocusDiameter { get; set; }

        [LTTPFieldId(6500)]
        [LTTParamId(350)]
        [Length]
        [Range(0, 10)]
        public double Kerf { get; set; } = 0;

        [LTTPFieldId(6510)]
        [LTTParamId(4570)]
        [Percent]
        [Range(0, 100)]
        public int MiscutMediumSizeContour { get; set; }

        /// <summary>
        /// Varimode param ids go 4880, 4881 and 4882 across the large, medium and small classes.
        /// Copying a property between these classes therefore means changing both of its ids.
        /// </summary>
        [LTTPFieldId(6511)]
        [LTTParamId(4881)]
        public TrumpfLaserDBData.EVarimode Varimode { get; set; }

        [LTTPFieldId(6508)]
        [LTTParamId(3140)]
        [Power]
        public int PeakPower { get; set; }

        [LTTPFieldId(6506)]
        [LTTParamId(2770)]
        [Length]
        [Range(-100, 100)]
        public double StartFocusLineSettingValue { get; set; } = 0;

        [LTTPFieldId(6600)]
        [LTTParamId(360)]
        [Power]
        public int LaserPower { get; set; }

        [LTTPFieldId(6601)]
        [LTTParamId(370)]
        [Frequency]
        [Range(0, 100000)]
        public int GatingFrequency { get; set; }

        [LTTPFieldId(6602)]
        [LTTParamId(380)]
        [SpeedInM]
        [Range(0, 100000)]
        public double Speed { get; set; }

        [LTTPFieldId(6603)]
        [LTTParamId(390)]
        [Length]
        [Range(0.1, 100)]
        public double NozzleDistance { get; set; } = 1;

        [LTTPFieldId(6604)]
        [LTTParamId(400)]
        [Pressure]
        [Range(0, 100)]
        public double GasPressure { get; set; } = 0;

        /// <summary>
        /// The reduced fields again sit 50 above their normal counterparts in both id schemes. For
        /// example, GasPressure is 6604/400 and ReducedGasPressure is 6654/450.
        /// </summary>
        [LTTPFieldId(6650)]
        [LTTParamId(410)]
        [Power]
        public int ReducedLaserPower { get; set; }

        [LTTPFieldId(6651)]
        [LTTParamId(420)]
        [Frequency]
        [Range(0, 100000)]
        public int ReducedGatingFrequency { get; set; }

        [LTTPFieldId(6652)]
        [LTTParamId(430)]
        [SpeedInM]
        [Range(0, 100000)]
        public double ReducedSpeed { get; set; }

        [LTTPFieldId(6653)]
        [LTTParamId(440)]
        [Length]
        [Range(0.1, 100)]
        public double ReducedNozzleDistance { get; set; } = 1;


        [LTTPFieldId(6654)]
        [LTTParamId(450)]
        [Pressure]
        [Range(0, 100)]
        public double ReducedGasPressure { get; set; } = 0;


    }
}

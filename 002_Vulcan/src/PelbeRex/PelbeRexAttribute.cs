/*
 * Adds two sealed MeasureAttribute subclasses that fix Value to EMeasure.LengthMicron and
 * EMeasure.TimeInMicroS respectively.
 */
namespace PelbeRex
{
    public sealed class LengthMicronAttribute : MeasureAttribute
    {
        public LengthMicronAttribute() : base(AllSettings.EMeasure.LengthMicron) { }
    }
    public sealed class TimeInMicroSAttribute : MeasureAttribute
    {
        public TimeInMicroSAttribute() : base(AllSettings.EMeasure.TimeInMicroS) { }
    }
}

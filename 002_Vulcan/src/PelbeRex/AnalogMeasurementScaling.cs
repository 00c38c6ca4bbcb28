/*
 * Holds one double scaling value for each of sixteen analog measurement channels, exposed as plain
 * get/set properties over private fields with no checks and no change notification. Equality is by
 * value: two instances are equal when every channel matches. Only Channel0 carries a
 * settings-group attribute.
 */
using System;

namespace PelbeRex
{
    public class AnalogMeasurementScaling
    {
        /// <summary>
        /// Backing fields, one per channel; each starts at 0.0, so a freshly built instance
        /// compares equal to any other fresh instance.
        /// </summary>
        private double mChannel0;
        private double mChannel1;
        private double mChannel2;
        private double mChannel3;
        private double mChannel4;
        private double mChannel5;
        private double mChannel6;
        private double mChannel7;
        private double mChannel8;
        private double mChannel9;
        private double mChannel10;
        private double mChannel11;
        private double mChannel12;
        private double mChannel13;
        private double mChannel14;
        private double mChannel15;

        /// <summary>
        /// Group text id 1006 lies in the general groups 1000-1010 noted beside
        /// GroupSettingsAttribute.EGroup; it is set on Channel0 only, not on the other fifteen
        /// properties.
        /// </summary>
        [GroupSettings(1006)]
        public double Channel0 { get { return mChannel0; } set { mChannel0 = value; } }
        public double Channel1 { get { return mChannel1; } set { mChannel1 = value; } }
        public double Channel2 { get { return mChannel2; } set { mChannel2 = value; } }
        public double Channel3 { get { return mChannel3; } set { mChannel3 = value; } }
        public double Channel4 { get { return mChannel4; } set { mChannel4 = value; } }
        public double Channel5 { get { return mChannel5; } set { mChannel5 = value; } }
        public double Channel6 { get { return mChannel6; } set { mChannel6 = value; } }
        public double Channel7 { get { return mChannel7; } set { mChannel7 = value; } }
        public double Channel8 { get { return mChannel8; } set { mChannel8 = value; } }
        public double Channel9 { get { return mChannel9; } set { mChannel9 = value; } }
        public double Channel10 { get { return mChannel10; } set { mChannel10 = value; } }
        public double Channel11 { get { return mChannel11; } set { mChannel11 = value; } }
        public double Channel12 { get { return mChannel12; } set { mChannel12 = value; } }
        public double Channel13 { get { return mChannel13; } set { mChannel13 = value; } }
        public double Channel14 { get { return mChannel14; } set { mChannel14 = value; } }
        public double Channel15 { get { return mChannel15; } set { mChannel15 = value; } }

        /// <summary>
        /// Casts the argument straight to AnalogMeasurementScaling and compares all sixteen
        /// channels with ==. The listed order (0, 1, 10-15, 2-9) has no effect, because every
        /// comparison must hold for a true result; instances that differ only in Channel9 return
        /// false.
        /// </summary>
        public override bool Equals(Object obj)
        {
            AnalogMeasurementScaling obj1 = (AnalogMeasurementScaling)obj;
            if (obj1.Channel0 == Channel0 && obj1.Channel1 == Channel1 && obj1.Channel10 == Channel10 && obj1.Channel11 == Channel11 && obj1.Channel12 == Channel12 && obj1.Channel13 == Channel13 && obj1.Channel14 == Channel14 && obj1.Channel15 == Channel15 && obj1.Channel2 == Channel2 && obj1.Channel3 == Channel3 && obj1.Channel4 == Channel4 && obj1.Channel5 == Channel5 && obj1.Channel6 == Channel6 && obj1.Channel7 == Channel7 && obj1.Channel8 == Channel8 && obj1.Channel9 == Channel9)
            {
                return true;
            }
            return false;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
    }
}

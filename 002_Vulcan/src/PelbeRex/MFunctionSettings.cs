
/*
 * Stores thirty-two double values, MNumber0 through MNumber31, each as a plain property over its
 * own private field with no validation or side effects. Only the first three start non-zero (14,
 * 15 and 17); the other twenty-nine start at 0. Equals treats two instances as equal when every
 * one of the thirty-two values matches, while GetHashCode comes from object. Instances share no
 * state, so the properties can be set in any order.
 */
namespace PelbeRex
{
    public class MFunctionSettings
    {
        /// <summary>
        /// This group marker sits only on MNumber0; none of the thirty-one properties after it
        /// carry an attribute of their own.
        /// </summary>
        [GroupSettings(1007)]
        public double MNumber0
        {
            get { return mMNumber0; }
            set { mMNumber0 = value; }
        }

        /// <summary>
        /// MNumber1 through MNumber31 repeat the same shape: the getter returns the field and the
        /// setter stores the value unchanged, so any double, including negatives, infinities and
        /// NaN, is accepted.
        /// </summary>
        public double MNumber1
        {
            get { return mMNumber1; }
            set { mMNumber1 = value; }
        }

        public double MNumber2
        {
            get { return mMNumber2; }
            set { mMNumber2 = value; }
        }
        public double MNumber3
        {
            get { return mMNumber3; }
            set { mMNumber3 = value; }
        }
        public double MNumber4
        {
            get { return mMNumber4; }
            set { mMNumber4 = value; }
        }
        public double MNumber5
        {
            get { return mMNumber5; }
            set { mMNumber5 = value; }
        }
        public double MNumber6
        {
            get { return mMNumber6; }
            set { mMNumber6 = value; }
        }
        public double MNumber7
        {
            get { return mMNumber7; }
            set { mMNumber7 = value; }
        }
        public double MNumber8
        {
            get { return mMNumber8; }
            set { mMNumber8 = value; }
        }
        public double MNumber9
        {
            get { return mMNumber9; }
            set { mMNumber9 = value; }
        }
        public double MNumber10
        {
            get { return mMNumber10; }
            set { mMNumber10 = value; }
        }
        public double MNumber11
        {
            get { return mMNumber11; }
            set { mMNumber11 = value; }
        }
        public double MNumber12
        {
            get { return mMNumber12; }
            set { mMNumber12 = value; }
        }
        public double MNumber13
        {
            get { return mMNumber13; }
            set { mMNumber13 = value; }
        }
        public double MNumber14
        {
            get { return mMNumber14; }
            set { mMNumber14 = value; }
        }
        public double MNumber15
        {
            get { return mMNumber15; }
            set { mMNumber15 = value; }
        }
        public double MNumber16
        {
            get { return mMNumber16; }
            set { mMNumber16 = value; }
        }
        public double MNumber17
        {
            get { return mMNumber17; }
            set { mMNumber17 = value; }
        }
        public double MNumber18
        {
            get { return mMNumber18; }
            set { mMNumber18 = value; }
        }
        public double MNumber19
        {
            get { return mMNumber19; }
            set { mMNumber19 = value; }
        }
        public double MNumber20
        {
            get { return mMNumber20; }
            set { mMNumber20 = value; }
        }
        public double MNumber21
        {
            get { return mMNumber21; }
            set { mMNumber21 = value; }
        }
        public double MNumber22
        {
            get { return mMNumber22; }
            set { mMNumber22 = value; }
        }
        public double MNumber23
        {
            get { return mMNumber23; }
            set { mMNumber23 = value; }
        }
        public double MNumber24
        {
            get { return mMNumber24; }
            set { mMNumber24 = value; }
        }
        public double MNumber25
        {
            get { return mMNumber25; }
            set { mMNumber25 = value; }
        }
        public double MNumber26
        {
            get { return mMNumber26; }
            set { mMNumber26 = value; }
        }
        public double MNumber27
        {
            get { return mMNumber27; }
            set { mMNumber27 = value; }
        }
        public double MNumber28
        {
            get { return mMNumber28; }
            set { mMNumber28 = value; }
        }
        public double MNumber29
        {
            get { return mMNumber29; }
            set { mMNumber29 = value; }
        }
        public double MNumber30
        {
            get { return mMNumber30; }
            set { mMNumber30 = value; }
        }
        public double MNumber31
        {
            get { return mMNumber31; }
            set { mMNumber31 = value; }
        }

        /// <summary>
        /// Compares all thirty-two values with double equality, listed in a shuffled order that
        /// still covers each index exactly once. A null argument or an object of another type fails
        /// the cast and returns false, while a subclass instance passes the cast. Example: two
        /// fresh instances both hold 14, 15, 17 and zeros, so they are equal; setting MNumber5 to
        /// 1.0 on one of them makes them unequal. Because == is used, a NaN in any slot makes an
        /// instance unequal even to itself, and 0.0 and -0.0 compare equal.
        /// </summary>
        public override bool Equals(object obj)
        {
            var mfs = obj as MFunctionSettings;
            if (mfs != null
                && mfs.MNumber0 == MNumber0
                && mfs.MNumber1 == MNumber1
                && mfs.MNumber10 == MNumber10
                && mfs.MNumber11 == MNumber11
                && mfs.MNumber12 == MNumber12
                && mfs.MNumber13 == MNumber13
                && mfs.MNumber14 == MNumber14
                && mfs.MNumber15 == MNumber15
                && mfs.MNumber16 == MNumber16
                && mfs.MNumber17 == MNumber17
                && mfs.MNumber18 == MNumber18
                && mfs.MNumber19 == MNumber19
                && mfs.MNumber20 == MNumber20
                && mfs.MNumber21 == MNumber21
                && mfs.MNumber22 == MNumber22
                && mfs.MNumber23 == MNumber23
                && mfs.MNumber24 == MNumber24
                && mfs.MNumber25 == MNumber25
                && mfs.MNumber26 == MNumber26
                && mfs.MNumber27 == MNumber27
                && mfs.MNumber28 == MNumber28
                && mfs.MNumber29 == MNumber29
                && mfs.MNumber3 == MNumber3
                && mfs.MNumber30 == MNumber30
                && mfs.MNumber31 == MNumber31
                && mfs.MNumber4 == MNumber4
                && mfs.MNumber5 == MNumber5
                && mfs.MNumber6 == MNumber6
                && mfs.MNumber7 == MNumber7
                && mfs.MNumber8 == MNumber8
                && mfs.MNumber9 == MNumber9
                && mfs.MNumber2 == MNumber2)
                return true;
            return false;
        }

        /// <summary>
        /// Takes the hash from object's implementation, which reads none of the thirty-two values,
        /// so changing a number does not change the hash.
        /// </summary>
        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        /// <summary>
        /// Defaults for the first three slots; every later field has no initializer and relies on
        /// the zero default of double.
        /// </summary>
        private double mMNumber0 = 14.0;
        private double mMNumber1 = 15.0;
        private double mMNumber2 = 17.0;
        private double mMNumber3;
        private double mMNumber4;
        private double mMNumber5;
        private double mMNumber6;
        private double mMNumber7;
        private double mMNumber8;
        private double mMNumber9;
        private double mMNumber10;
        private double mMNumber11;
        private double mMNumber12;
        private double mMNumber13;
        private double mMNumber14;
        private double mMNumber15;
        private double mMNumber16;
        private double mMNumber17;
        private double mMNumber18;
        private double mMNumber19;
        private double mMNumber20;
        private double mMNumber21;
        private double mMNumber22;
        private double mMNumber23;
        private double mMNumber24;
        private double mMNumber25;
        private double mMNumber26;
        private double mMNumber27;
        private double mMNumber28;
        private double mMNumber29;
        private double mMNumber30;
        private double mMNumber31;
    }
}

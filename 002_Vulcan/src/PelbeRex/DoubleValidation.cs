/*
 * Checks text typed into a WPF binding as a double. It rejects a trailing decimal point, trailing
 * zeros after a point and fractions that parse to zero, parses with the invariant culture, and
 * then tests an inclusive range. The range comes from Min and Max, or, when a method was passed to
 * the constructor, from calling that method on the source object on every validation. Min and Max
 * raise PropertyChanged when set.
 */
using System;
using System.Windows.Controls;
using System.Globalization;
using System.ComponentModel;
using System.Reflection;
using Vulcan;

namespace PelbeRex
{
    public class DoubleValidation : ValidationRule, INotifyPropertyChanged
    {
        private double mfMin = double.MinValue;
        private double mfMax = double.MaxValue;
        private object mSource;
        MethodInfo mMethod;

        public DoubleValidation(double fMin, double fMax, object obj = null, MethodInfo mi = null)
        {
            mfMin = fMin;
            mfMax = fMax;
            mSource = obj;
            mMethod = mi;
        }

        public double Min
        {
            get
            { return mfMin; }
            set
            {
                mfMin = value;
                OnModified("Min");
            }
        }

        public double Max
        {
            get
            { return mfMax; }
            set
            {
                mfMax = value;
                OnModified("Max");
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private static double[] fToMM = { 1, 25.4, 10, 1000 };
        /// <summary>
        /// One shared result instance is returned for every format failure, so all of them show the
        /// same message.
        /// </summary>
        private static ValidationResult sInvalidResult = new ValidationResult(false, "Requires double input");

        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            double data = 0;
            string szUserString = value.ToString();
            
            // Do not allow the decimal point to be left dangling (edge case)
            if (szUserString.EndsWith("."))
            {
                return sInvalidResult;
            }

            // Check if user inserted an ending zeroes after the digit and decimal
            int nDecimalIndex = szUserString.IndexOf('.');
            // Any string that contains a point and ends in 0 is refused, such as "2.50" or "10.0",
            // while "100" passes because it has no point.
            if (nDecimalIndex != -1)
            {
                // Do not allow ending with zeroes, need to modify number itsef, this will break the binding otherwise
                if (szUserString.EndsWith("0"))
                {
                    return sInvalidResult;
                }
            }

            if (!Double.TryParse(szUserString, NumberStyles.Float, CultureInfo.InvariantCulture, out data))
            {
                return sInvalidResult;
            }

            // Only allow numbers with digits
            if (nDecimalIndex != -1)
            {
                // Number is zero with digits
                if (data.IsZero())
                {
                    return sInvalidResult;
                }
                // The part from the point onward is parsed on its own. For "1.0e5" the full value
                // is 100000 and passes the zero check above, but ".0e5" parses to 0, so the input
                // is refused.
                string szNumeric              = szUserString.Substring(nDecimalIndex);
                if (Double.TryParse(szNumeric, NumberStyles.Float, CultureInfo.InvariantCulture, out double decimalValue) && decimalValue.IsZero())
                {
                    return sInvalidResult;
                }
            }

            double fMin = mfMin;
            double fMax = mfMax;
            // The method is invoked with no arguments on the object given to the constructor and
            // must return Tuple<double, double> as (min, max); when it is present it replaces Min
            // and Max entirely.
            if (mMethod != null)
            {
                Tuple<double, double> range = mMethod.Invoke(mSource, null) as Tuple<double, double>;
                fMin = range.Item1;
                fMax = range.Item2;
            }
            // Bounds are inclusive: with a range of 0 to 10, 10 passes and 10.5 fails. The message
            // shows both bounds formatted by ToS with 3 as its second argument.
            if (data < fMin || data > fMax)
            {
                return new ValidationResult(false, string.Format("Range: {0} to {1}", Vulcan.Extensions.ToS(fMin, 3), Vulcan.Extensions.ToS(fMax, 3)));
            }

            return ValidationResult.ValidResult;
        }

        protected void OnModified(string str)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(str));
        }
    }

}

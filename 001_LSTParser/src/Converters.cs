namespace LSTParser
{
    using System;
    using System.Globalization;

    static class Converters
    {
        public static int ToInt(this string s)
        {
            try
            {
                return int.Parse(s, CultureInfo.InvariantCulture);
            }
            catch (FormatException)
            {
                // The new exception keeps the original exception type and carries only the input
                // text, for example "Failed parsing 12a"; the original exception is not attached
                // as an inner exception.
                throw new FormatException(string.Format("Failed parsing {0}", s));
            }
            catch (System.OverflowException)
            {
                throw new System.OverflowException(string.Format("Failed parsing {0}", s));
            }
        }

        public static double ToDouble(this string s)
        {
            try
            {
                return double.Parse(s, CultureInfo.InvariantCulture);
            }
            catch (FormatException)
            {
                throw new FormatException(string.Format("Failed parsing {0}", s));
            }
            catch (System.OverflowException)
            {
                throw new System.OverflowException(string.Format("Failed parsing {0}", s));
            }
        }

        public static bool TryGetInt(this string s, out int v)
        {
            // NumberStyles.Integer allows only surrounding blanks and a leading sign, so "1.0" and
            // "1,000" both return false.
            return int.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out v);
        }

        public static bool TryGetDouble(this string s, out double v)
        {
            // NumberStyles.Float accepts a sign, a decimal point and an exponent but no thousands
            // separators, so "1e3" parses and "1,000" fails.
            return double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out v);
        }

    }

}

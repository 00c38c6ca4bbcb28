/*
 * Helpers that compare floats and doubles within a tolerance, check a range where a NaN bound
 * means no limit, round a double to text, and walk the WPF logical tree to collect descendants of
 * one type.
 */
using System.Windows;

namespace LaserTableConfigurator
{
    static partial class Extension
    {
        private const double Epsilon = 1e-06;
 
        public static bool EQ(this float a, float b) => Math.Abs(a - b) < 0.001;

        /// <summary>
        /// The double tolerance is 1e-06, while the float overload above allows 0.001.
        /// </summary>
        public static bool EQ(this double a, double b) => Math.Abs(a - b) < Epsilon;

        public static List<T> GetLogicalChildCollection<T>(this DependencyObject parent) where T : DependencyObject
        {
            List<T> logicalCollection = [];
            GetLogicalChildCollection(parent, logicalCollection);
            return logicalCollection;
        }

        /// <summary>
        /// Depth-first walk. The parent itself is never added. A non-DependencyObject child, such
        /// as a plain string, is skipped, and nothing under it is searched.
        /// </summary>
        private static void GetLogicalChildCollection<T>(DependencyObject parent, List<T> logicalCollection) where T : DependencyObject
        {
            foreach (object child in LogicalTreeHelper.GetChildren(parent))
            {
                if (child is not DependencyObject depChild) continue;
                if (child is T item) logicalCollection.Add(item);
                GetLogicalChildCollection(depChild, logicalCollection);
            }
        }

        public static bool IsNaN(this double fValue) => double.IsNaN(fValue);

        /// <summary>
        /// Each bound is widened by Epsilon, so 99.9999995 passes a Min of 100. A NaN value fails
        /// unless both bounds are NaN.
        /// </summary>
        public static bool IsWithinRange(this double fValue, double min, double max) => (fValue >= min - Epsilon || min.IsNaN()) && (fValue <= max + Epsilon || max.IsNaN());

        /// <summary>
        /// Math.Round rounds midpoints to even, so 2.5 with 0 decimals gives "2". The text uses the
        /// current culture.
        /// </summary>
        public static string ToS(this double a, int cDecimals) => Math.Round(a, cDecimals).ToString();
    }//class
}

/*
 * Holds fixed theme values: font family names, weights and sizes for the standard and small fonts,
 * plus a monospace family. FTStyle turns style and weight names into WPF FontStyle and FontWeight
 * values using the type converters under the invariant culture, and keeps them together with a
 * foreground brush.
 */
using System.ComponentModel;
using System.Globalization;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace CUILib
{
    public class FTStyle(string style, string weight, Brush foreground)
    {
        /// <summary>
        /// A name the converter does not recognise throws when the FTStyle is constructed.
        /// </summary>
        public FontStyle Style { get; private set; } = (FontStyle)TypeDescriptor.GetConverter(typeof(FontStyle)).ConvertFromString(null, CultureInfo.InvariantCulture, style);
        public FontWeight Weight { get; private set; } = (FontWeight)TypeDescriptor.GetConverter(typeof(FontWeight)).ConvertFromString(null, CultureInfo.InvariantCulture, weight);
        public Brush Foreground { get; private set; } = foreground;
    }
    
    public static class Theme
    {
        public enum EFont { Std, Small, Big, Mono }

        public static string StdFont { get { return "Segoe UI"; } }
        public static string StdFontWeight { get { return "Normal"; } }
        public static double StdFontSize { get { return 14.0; } }

        public static string SmallFont { get { return "Segoe UI"; } }
        public static string SmallFontWeight { get { return "Normal"; } }
        public static double SmallFontSize { get { return 11.0; } }

        public static string MonoFont { get { return "Consolas"; } }
    }
}

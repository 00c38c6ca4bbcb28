/*
 * Extension helpers for the Vulcan UI: chainable panel and grid builders, window dragging that
 * keeps a dragged window inside the main window's size, and 2D geometry helpers over Pline and
 * Bound2 for bounds, hit testing and WPF Geometry conversion. It also holds small numeric,
 * character and reflection utilities, and translation wrappers that delegate to CUILib. The
 * LayoutEditor region pushes laser database pages to the machine in a fixed order: collect PField
 * id/value pairs, write them in one WritePFields call, send a raw data transfer message carrying
 * the page id, then optionally read PField 2006 back to report success and reset it to 0. Delta
 * and Epsilon set the float and double tolerances used by EQ and IsZero.
 */
using System;
using System.Windows;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Flux.API;
using PelbeRex;
using static Vulcan.Settings;
using System.Windows.Markup;
using CUILib;
using CAMLib;
using EnterpriseVulcan;
using static CUILib.Extensions;
using System.Globalization;
using System.Windows.Media.Imaging;
using System.IO;
using static EnterpriseVulcan.CommonUtils;
using static CAMLib.QUAROFEN;

namespace Vulcan
{
    public static class Extensions
    {
        #region Public Fields

        /// <summary>
        /// Tolerance for float comparisons in EQ and IsZero(float); for example, 0.0005f counts as
        /// zero.
        /// </summary>
        public const double Delta = 1e-3;
        /// <summary>
        /// Tolerance for IsZero(double); only values strictly between -1e-6 and 1e-6 count as zero.
        /// </summary>
        public const double Epsilon = 1e-6;

        #endregion Public Fields

        #region Public Methods

        #region WPF

        /// <summary>
        /// Sets the attached Dock property before adding, so the element docks on that side at
        /// layout; returns the panel for chaining.
        /// </summary>
        public static DockPanel Add(this DockPanel panel, UIElement elem, Dock dock)
        {
            DockPanel.SetDock(elem, dock);
            panel.Children.Add(elem);
            return panel;
        }

        /// <summary>
        /// For a StackPanel receiver, C# overload resolution picks this non-generic overload over
        /// Add&lt;T&gt;, so the null check there does not apply.
        /// </summary>
        public static StackPanel Add(this StackPanel sp, UIElement elem)
        {
            sp.Children.Add(elem);
            return sp;
        }

        /// <summary>
        /// Returns the same typed panel so calls chain without casts; a null element is skipped.
        /// </summary>
        public static T Add<T>(this T sp, UIElement elem) where T : Panel
        {
            if (elem != null) sp.Children.Add(elem);
            return sp;
        }

        /// <summary>
        /// A NaN height (the default) leaves the RowDefinition at its default height; otherwise
        /// height and type form the GridLength, e.g. AddRow(1, GridUnitType.Star) adds a 1* row.
        /// </summary>
        public static Grid AddRow(this Grid grid, double height = double.NaN, GridUnitType type = GridUnitType.Pixel)
        {
            var rowDef = new RowDefinition();
            if (!double.IsNaN(height)) rowDef.Height = new GridLength(height, type);
            grid.RowDefinitions.Add(rowDef);
            return grid;
        }

        /// <summary>
        /// Hooks the shared static handlers: MouseDown starts the drag and MouseUp clamps the
        /// position. Calling this twice subscribes twice, and each DetachDrag call removes one
        /// subscription.
        /// </summary>
        public static void AllowDrag(this Window wnd)
        {
            wnd.MouseDown += OnWndMouseDown;
            wnd.MouseUp += OnWndMouseUp;
        }

        public static void DetachDrag(this Window wnd)
        {
            wnd.MouseDown -= OnWndMouseDown;
            wnd.MouseUp -= OnWndMouseUp;
        }

        /// <summary>
        /// After a drag, clamps the window so Left and Top stay in 0..(main window size minus the
        /// window's actual size). Example: main window 1000 wide, dragged window 300 wide, Left 850
        /// gives Left 700.
        /// </summary>
        private static void OnWndMouseUp(object sender, MouseButtonEventArgs e)
        {
            var wnd = Application.Current.MainWindow;
            var firstWnd = sender as Window;

            var xMax = wnd.Width - firstWnd.ActualWidth;
            var yMax = wnd.Height - firstWnd.ActualHeight;

            if (firstWnd.Left > xMax)
                firstWnd.Left = xMax;
            else if (firstWnd.Left < 0) firstWnd.Left = 0;

            if (firstWnd.Top > yMax)
                firstWnd.Top = yMax;
            else if (firstWnd.Top < 0) firstWnd.Top = 0;
        }

        private static void OnWndMouseDown(object sender, MouseButtonEventArgs e)
        {
            // Only a left press starts a drag; WPF's DragMove throws InvalidOperationException if
            // the left button is not down.
            if (e.LeftButton != MouseButtonState.Pressed) return;
            var wnd = sender as Window;
            wnd.DragMove();
        }

        #endregion WPF

        #region Points

        /// <summary>
        /// Folds every polyline's bound into Bound2.Empty, so an empty sequence returns
        /// Bound2.Empty itself.
        /// </summary>
        public static Bound2 Bound(this IEnumerable<Pline> plines)
        {
            var b = Bound2.Empty;
            foreach (var p in plines)
                b = b.Union(p.Bound);
            return b;
        }

        /// <summary>
        /// Max is tested first, then min; a NaN input fails both comparisons and comes back as NaN.
        /// </summary>
        public static double Clamp(this double f, double min, double max)
        {
            if (f > max) return max;
            if (f < min) return min;
            return f;
        }

        /// <summary>
        /// Returns true at the first segment within dist of pt. Cheap tests skip the exact DistTo:
        /// an arc is skipped when the point's distance from the center differs from the radius by
        /// more than dist, and a line is skipped when the point lies outside its bounding box grown
        /// by dist.
        /// </summary>
        public static bool Contains(this Pline p, double dist, Point2 pt)
        {
            foreach (var s in p.Segs)
            {
                if (s.IsCurved)
                {
                    // The radius is taken as Center to A; e.g. radius 10, point 13 from the center
                    // and dist 2 give d = 3, so the segment is skipped.
                    var d = Math.Abs(s.Center.DistTo(s.A) - s.Center.DistTo(pt));
                    if (d > dist) continue;
                }
                else
                {
                    // E.g. segment (0,0)-(10,0) with dist 1: a point at x = 12 is beyond xMax +
                    // dist = 11 and is skipped without DistTo.
                    var xMin = Math.Min(s.A.X, s.B.X);
                    if (pt.X < xMin - dist) continue;
                    var xMax = Math.Max(s.A.X, s.B.X);
                    if (pt.X > xMax + dist) continue;
                    var yMin = Math.Min(s.A.Y, s.B.Y);
                    if (pt.Y < yMin - dist) continue;
                    var yMax = Math.Max(s.A.Y, s.B.Y);
                    if (pt.Y > yMax + dist) continue;
                }
                // Exact distance, reached only by segments that passed the rejection tests.
                var nDist = s.DistTo(pt);
                if (nDist <= dist) return true;
            }
            return false;
        }

        /// <summary>
        /// Dividing by 180/π equals multiplying by π/180; 90 becomes about 1.5708.
        /// </summary>
        public static double D2R(this double degrees)
        {
            return degrees / (180.0 / Math.PI);
        }

        /// <summary>
        /// Strict comparison: a difference of exactly Delta is not equal.
        /// </summary>
        public static bool EQ(this float a, float b)
        {
            return Math.Abs(a - b) < Delta;
        }

        /// <summary>
        /// Lazy filter that keeps the items the predicate rejects; nothing runs until the result is
        /// enumerated. It takes a Predicate, so it is not LINQ's set Except.
        /// </summary>
        public static IEnumerable<T> Except<T>(this IEnumerable<T> list, Predicate<T> predicate)
        {
            foreach (var t in list)
                if (!predicate(t)) yield return t;
        }

        /// <summary>
        /// Yields 0..n-1, e.g. 3.Generate() gives 0, 1, 2; a negative n makes Enumerable.Range
        /// throw ArgumentOutOfRangeException.
        /// </summary>
        public static IEnumerable<int> Generate(this int n)
        {
            return Enumerable.Range(0, n);
        }

        /// <summary>
        /// Properties marked with OrderAttribute come first, sorted by Order, followed by the rest
        /// in the order GetProperties returns them. When no property carries the attribute, the raw
        /// array comes back unchanged.
        /// </summary>
        public static IEnumerable<PropertyInfo> GetPropertiesByOrder(this Type t, BindingFlags flags)
        {
            var props = t.GetProperties(flags);
            if (props.Length == 0) return props;
            var type = typeof(OrderAttribute);
            var hasOrder = props.Any(a => Attribute.IsDefined(a, type));
            if (!hasOrder) return props;
            // LINQ orderby is a stable sort, so equal Order values keep their reflection order.
            var ordered = from a in props where Attribute.IsDefined(a, type) orderby a.GetCustomAttribute<OrderAttribute>().Order select a;
            // Calls the Predicate-based Except defined above.
            var notOrdered = props.Except(a => Attribute.IsDefined(a, type));
            return ordered.Concat(notOrdered);
        }

        /// <summary>
        /// Casting to IList&lt;T&gt; reaches the array's IndexOf, which compares with the default
        /// equality; it returns -1 when the item is absent.
        /// </summary>
        public static int IndexOf<T>(this T[] array, T item)
        {
            return ((IList<T>)array).IndexOf(item);
        }

        /// <summary>
        /// Returns the first index whose element matches, scanning from 0; -1 for no match or an
        /// empty list.
        /// </summary>
        public static int IndexOf<T>(this IList<T> list, Predicate<T> pred)
        {
            for (var i = 0; i < list.Count; i++)
                if (pred(list[i])) return i;
            return -1;
        }

        /// <summary>
        /// ASCII-only test of letters, digits and underscore; accented or other Unicode letters
        /// return false.
        /// </summary>
        public static bool InIdentifier(this char ch)
        {
            return ch == '_' || ch >= '0' && ch <= '9' || ch >= 'a' && ch <= 'z' || ch >= 'A' && ch <= 'Z';
        }

        public static bool IsDigit(this char ch)
        {
            return ch >= '0' && ch <= '9';
        }

        public static bool IsEmpty(this string s)
        {
            return string.IsNullOrEmpty(s);
        }

        /// <summary>
        /// Covers space, tab, CR, LF, vertical tab and form feed, and also '\x1a'.
        /// </summary>
        public static bool IsWhitespace(this char ch)
        {
            return ch == ' ' || ch == '\t' || ch == '\x1a' || ch == '\r' || ch == '\v' || ch == '\f' || ch == '\n';
        }

        /// <summary>
        /// Determines if the type is a list or array instance
        /// </summary>
        public static bool IsVector(this Type t, out Type elem)
        {
            // Any type implementing IList<T> counts, with T as the element; GetInterface by name
            // throws AmbiguousMatchException if the type implements IList`1 for more than one T.
            var list = t.GetInterface("IList`1");
            if (list != null)
            {
                elem = list.GetGenericArguments()[0];
                return true;
            }
            // Only one-dimensional arrays qualify; an int[,] returns false with elem null.
            if (t.IsArray && t.GetArrayRank() == 1)
            {
                elem = t.GetElementType();
                return true;
            }
            elem = null;
            return false;
        }

        public static bool IsZero(this float a)
        {
            // Open interval: exactly ±Delta is not zero.
            return a > -Delta && a < Delta;
        }

        public static bool IsZero(this double a)
        {
            return a > -Epsilon && a < Epsilon;
        }

        /// <summary>
        /// Center of the box; e.g. (0,0)-(4,2) gives (2,1).
        /// </summary>
        public static Point2 MidPoint(this Bound2 b)
        {
            return new Point2((b.XMin + b.XMax) / 2, (b.YMin + b.YMax) / 2);
        }

        #endregion Points

        /// <summary>
        /// Returns Item1 of the first element when that element is a Tuple&lt;string,string&gt;,
        /// and an empty string for null, empty or any other element type. Count() enumerates the
        /// sequence, and ToList enumerates it again.
        /// </summary>
        public static string Name<T>(this IEnumerable<T> values)
        {
            if (values == null || values.Count() == 0) return "";
            var name = values.ToList()[0] as Tuple<string, string>;
            if (name == null) return "";
            return name.Item1;
        }

        public static FrameworkElement SetDock(this FrameworkElement elem, Dock dock)
        {
            DockPanel.SetDock(elem, dock);
            return elem;
        }

        /// <summary>
        /// Takes family, weight name and size from Theme; any value other than Small and Mono gets
        /// the standard font. Condensed stretch is applied in every case.
        /// </summary>
        public static T SetFont<T>(this T ctrl, Theme.EFont font) where T : Control
        {
            string fontFamily;
            string weight;
            double size;
            switch (font)
            {
                case Theme.EFont.Small:
                    fontFamily = Theme.SmallFont;
                    weight = Theme.SmallFontWeight;
                    size = Theme.SmallFontSize;
                    break;

                case Theme.EFont.Mono:
                    fontFamily = Theme.MonoFont;
                    weight = Theme.StdFontWeight;
                    size = Theme.StdFontSize;
                    break;

                default:
                    fontFamily = Theme.StdFont;
                    weight = Theme.StdFontWeight;
                    size = Theme.StdFontSize;
                    break;
            }
            ctrl.FontStretch = FontStretches.Condensed;
            ctrl.FontFamily = new FontFamily(fontFamily);
            ctrl.FontSize = size;
            // The weight is stored as text, so it is parsed with the FontWeight type converter
            // under invariant culture.
            var cvt = TypeDescriptor.GetConverter(typeof(FontWeight));
            ctrl.FontWeight = (FontWeight)cvt.ConvertFromString(null, CultureInfo.InvariantCulture, weight);
            return ctrl;
        }

        public static T SetMargin<T>(this T elem, double thick) where T : FrameworkElement
        {
            elem.Margin = new Thickness(thick);
            return elem;
        }

        /// <summary>
        /// Measures with unbounded space so DesiredSize is the element's natural size; this also
        /// updates the element's measure state.
        /// </summary>
        public static Size StdMeasure(this UIElement elem)
        {
            elem.Measure(new Size(double.MaxValue, double.MaxValue));
            return elem.DesiredSize;
        }

        /// <summary>
        /// Pads with defaultvalue up to nElemCount and never truncates a longer collection; e.g.
        /// [1,2] with count 4 and default 0 gives [1,2,0,0].
        /// </summary>
        public static List<T> ToList<T>(this IEnumerable<T> collection, int nElemCount, T defaultvalue)
        {
            var l = collection.ToList();
            while (l.Count < nElemCount) l.Add(defaultvalue);
            return l;
        }

        /// <summary>
        /// Maps fields one to one into WPF's affine Matrix (M11, M12, M21, M22, OffsetX, OffsetY).
        /// </summary>
        public static Matrix ToMatrix(this Matrix2 m)
        {
            return new Matrix(m.M11, m.M12, m.M21, m.M22, m.DX, m.DY);
        }

        /// <summary>
        /// NoPermit and NoError give an empty message; every other value gets its translated text
        /// through X.
        /// </summary>
        public static string ToMsg(this EPermitError error)
        {
            switch (error)
            {
                case EPermitError.NoPermit:
                case EPermitError.NoError:
                    return "";
                default:
                    return error.X();
            }
        }

        /// <summary>
        /// Each polyline becomes one filled figure starting at P1, closed when IsClosed. Arcs use
        /// the radius from Center to A, and a counterclockwise segment is drawn with
        /// SweepDirection.Clockwise. Freezing makes the geometry immutable and usable from other
        /// threads.
        /// </summary>
        public static Geometry ToGeometry(this IList<Pline> plines)
        {
            var geo = new StreamGeometry();
            using (var ctx = geo.Open())
            {
                foreach (var p in plines)
                {
                    ctx.BeginFigure(p.P1.ToPoint(), true, p.IsClosed);
                    foreach (var s in p.Segs)
                    {
                        if (s.IsCurved)
                        {
                            var r = s.Center.DistTo(s.A);
                            if (s.IsCircle)
                            {
                                // for sake about reliability on geometry, it is cutting in two parts
                                var p01 = s.Center + (s.Center - s.A);
                                // The first half ends at p01, A reflected through the center
                                // (center (0,0) and A (5,0) give (-5,0)); the ArcTo below then
                                // runs on to B.
                                ctx.ArcTo(p01.ToPoint(), new Size(r, r), 0, s.IsMajorArc, s.IsCCW ? SweepDirection.Clockwise : SweepDirection.Counterclockwise, true, true);
                            }
                            ctx.ArcTo(s.B.ToPoint(), new Size(r, r), 0, s.IsMajorArc, s.IsCCW ? SweepDirection.Clockwise : SweepDirection.Counterclockwise, true, true);
                        }
                        else
                        {
                            ctx.LineTo(s.B.ToPoint(), true, true);
                        }
                    }
                }
            }
            geo.Freeze();
            return geo;
        }

        public static Point ToPoint(this Point2 pt)
        {
            return new Point(pt.X, pt.Y);
        }

        /// <summary>
        /// Encodes the bitmap as a single PNG frame in memory; ToArray copies the bytes out before
        /// the stream is disposed.
        /// </summary>
        public static byte[] ToPNG(this BitmapSource input)
        {
            var encoder = new PngBitmapEncoder();
            encoder.Frames.Add(BitmapFrame.Create(input));

            using (var ms = new MemoryStream())
            {
                encoder.Save(ms);
                return ms.ToArray();
            }
        }

        /// <summary>
        /// Math.Round's default midpoint rule rounds to even, e.g. 0.125 with 2 decimals gives
        /// "0.12"; invariant culture always uses '.' as the separator.
        /// </summary>
        public static string ToS(this double a, int cDecimals)
        {
            return Math.Round(a, cDecimals).ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Inserts a space before an uppercase letter that follows a non-uppercase character, or
        /// that starts a word after an acronym because the next character is not uppercase.
        /// "LaserDBPage" becomes "Laser DB Page", and "Page2Id" becomes "Page2 Id".
        /// </summary>
        public static string UnCamel(this string s)
        {
            var builder = new StringBuilder();
            for (var i = 0; i < s.Length; i++)
            {
                var c = s[i];
                if (i == 0)
                    builder.Append(c);
                else
                {
                    if (char.IsUpper(c))
                    {
                        if (!char.IsUpper(s[i - 1]) || (i < s.Length - 1 && !char.IsUpper(s[i + 1])))
                            builder.Append(' ');
                    }

                    builder.Append(c);
                }
            }

            return builder.ToString();
        }

        /// <summary>
        /// Takes the smaller minimums and larger maximums of both boxes; e.g. (0,0)-(2,2) with
        /// (1,-1)-(3,1) gives (0,-1)-(3,2).
        /// </summary>
        public static Bound2 Union(this Bound2 b, Bound2 b2)
        {
            var xMin = Math.Min(b.XMin, b2.XMin);
            var xMax = Math.Max(b.XMax, b2.XMax);
            var yMin = Math.Min(b.YMin, b2.YMin);
            var yMax = Math.Max(b.YMax, b2.YMax);
            return new Bound2(xMin, yMin, xMax, yMax);
        }

        /// <summary>
        /// Direct cast: a wrong type throws InvalidCastException, and a null obj with a value-type
        /// T throws NullReferenceException.
        /// </summary>
        public static T As<T>(this object obj) => (T)obj;

        /// <summary>
        /// Translation of an enum member ("Type.Member" key), of a text, or of a formatted enum text.
        /// Generic, so these take precedence over the CUILib and CAMLib forms for enum values.
        /// </summary>
        public static string X<T>(this T e) where T : Enum => CUILib.Extensions.X(e);
        public static string X<T>(this T e, params object[] args) where T : Enum => CUILib.Extensions.X(e, args);
        public static string X(string input) => CUILib.Extensions.X(input);
        public static string ToS<T>(this T e) where T : Enum => CUILib.Extensions.ToS(e);

        /// <summary>
        /// Translated text of the member's SettingsNameAttribute id, or an empty string when the
        /// member has no such attribute.
        /// </summary>
        public static string XLTranslate(this MemberInfo mi)
        {
            var attr = mi.GetCustomAttribute<SettingsNameAttribute>();
            return attr != null ? XLTranslate(attr.StrID) : "";
        }

        /// <summary>
        /// Falls back to the number's own text when no translation comes back.
        /// </summary>
        public static string XLTranslate(this int n)
        {
            var s = n.X();
            return s ?? n.ToString();
        }

        #endregion Public Methods

        #region LayoutEditor
        /// <summary>
        /// With a null page, only a raw transfer carrying -1 is sent. Otherwise PField 2006 gets
        /// the page id, or -1 for a DCA write, which also sets PField 2001 to -1. Every table field
        /// with a non-negative PFieldAddr follows, except in tables named technology..., and the
        /// page id message is sent after the bulk write.
        /// </summary>
        public static void WritePfields(this LaserTableConfigurator.LaserDBPage page, Window owner, bool isDCA = false, bool iPrompt = true)
        {
            byte[] data;
            if (page == null)
            {
                // -1 encoded as an int is the payload that stands for no page.
                data = BitConverter.GetBytes(-1);
                Settings.Machine.SendPLCMsg(QUAROFEN.ESB0.RawDataTransfer, 0xfa, 0x80, 0x00, (short)data.Length, data);
                return;
            }
            ushort id_PF_DBId = 2006, id_PF_DCAsDBId = 2001;
            var DBId = isDCA ? -1 : page.Id;
            // The real page id is recorded here even for a DCA write.
            CAMLib.Lib.DBPageId = page.Id;
            var ids = new List<ushort> { id_PF_DBId };
            var values = new List<double> { DBId };
            if (isDCA)
            {
                ids.Add(id_PF_DCAsDBId);
                values.Add(DBId);
            }
            foreach (var t in page.Tables)
            {
                // Case-insensitive prefix test; a null culture means the current culture is used.
                if (t.S.Name.StartsWith("technology", true, null)) continue;
                // Found by display name; -1 when absent, so no index matches.
                var imgRatio = t.S.Fields.FindIndex(f => f.F.DisplayName == "Img Ratio");
                var bmiRatio = t.S.Fields.FindIndex(f => f.F.DisplayName == "BMI No.");
                for (var i = 0; i < t.S.Fields.Count; i++)
                {
                    var id = t.S.Fields[i].PFieldAddr;
                    if (id < 0) continue;
                    ids.Add((ushort)id);
                    // For Img Ratio, the focus diameter stored for this page overrides the table
                    // value, truncated to an int.
                    if (i == imgRatio)
                    {
                        float val;
                        if (LaserTableConfigurator.LaserDBBook.FocusDiameters.TryGetValue(page.Id, out var db))
                            val = (int)db;
                        else
                            val = t.Values[i];
                        values.Add(val);
                    }
                    else if (i == bmiRatio)
                    {
                        // BMI No. likewise takes this page's Varimode entry, when one exists, in
                        // place of the table value.
                        float bmino;
                        if (LaserTableConfigurator.LaserDBBook.Varimodes.TryGetValue(page.Id, out var db))
                            bmino = (int)db;
                        else
                            bmino = t.Values[i];
                        values.Add(bmino);
                    }
                    else
                        values.Add(t.Values[i]);
                }
            }

            // WRITE & CHECK
            Settings.Machine.WritePFields(ids.ToArray(), values.ToArray());

            // Carries the same DBId that was written into PField 2006.
            data = BitConverter.GetBytes(DBId);
            Settings.Machine.SendPLCMsg(QUAROFEN.ESB0.RawDataTransfer, 0xfa, 0x80, 0x00, (short)data.Length, data);

            // Without prompting, PField 2006 is neither read back nor reset.
            if (!iPrompt) return;

            bool bChanged;
            // The success test differs: a DCA write waits 100 ms and expects PField 2001 to read
            // 0, while a normal write expects PField 2006 to still hold the page id.
            if (isDCA)
            {
                // Wait start CDA
                Thread.Sleep(100);
                var val = Settings.Machine.ReadPField(id_PF_DCAsDBId);
                bChanged = (val == 0); // Complete apply new DB
            }
            else
            {
                var val = Settings.Machine.ReadPField(id_PF_DBId);
                bChanged = (val == DBId); // New DB
            }
            Settings.Machine.WritePFields(new ushort[] { id_PF_DBId }, new double[] { 0 }); // Reset ID_PF_DBId
            if (owner != null)
                PromptBox.Alert(bChanged ? EMsg.WritePFieldsDone.X() : EMsg.WritePFieldsError.X(), owner, false, PromptBox.EType.Info);
        }

        /// <summary>
        /// LTTData form of the write. PField ids come from LTTPFieldIdAttribute on the properties
        /// of the listed sections, in list order, skipping Material. The closing transfer is a
        /// 20-byte block: the page id in bytes 0-3, then the nozzle type name in ASCII, zero
        /// padded.
        /// </summary>
        public static void WritePfields(this LTTData page, Window owner, bool iPrompt = true)
        {
            byte[] data;
            if (page == null)
            {
                data = BitConverter.GetBytes(-1);
                Settings.Machine.SendPLCMsg(QUAROFEN.ESB0.RawDataTransfer, 0xfa, 0x80, 0x00, (short)data.Length, data);
                return;
            }
            ushort id_PF_DBId = 2006;
            // The page id is General.LDMId.
            var DBId = page.General.LDMId;
            CAMLib.Lib.DBPageId = DBId;
            var ids = new List<ushort> { id_PF_DBId };
            var values = new List<double> { DBId };
            var sections = new List<object>()
            {
                page.General,
                page.GeneralCut, page.CuttingLargeContour, page.LaserPowerCtrl, page.CuttingMediumContour,page.CuttingSmallContour,
                page.PierceNormal, page.PierceGentle, page.PierceGentleLevel2, page.PierceGentleLevel3, page.PierceWidening,
                page.Vaporize, page.Marking, page.DotMarking
            };
            var filterParams = new string[] { "Material" };
            foreach (var sect in sections)
            {
                foreach (var p in sect.GetType().GetProperties())
                {
                    if (filterParams.Contains(p.Name)) continue;
                    var idAddr = p.GetCustomAttribute<LTTPFieldIdAttribute>();
                    if (idAddr == null) continue;
                    var valAddr = idAddr.StrID;
                    var val = Convert.ToDouble(p.GetValue(sect));
                    // The StrID text must parse as a ushort, otherwise Convert throws.
                    ids.Add(Convert.ToUInt16(valAddr));
                    // Focus diameters are sent as their code: the EFocusDiameter value (150 is 0,
                    // 200 is 1 and any other diameter is 2).
                    values.Add(val);
                }
            }

            // WRITE & CHECK
            Settings.Machine.WritePFields(ids.ToArray(), values.ToArray());

            var arrPart1 = new byte[20];
            data = BitConverter.GetBytes(DBId);
            for (var i = 0; i < 4; i++)
                arrPart1[i] = data[i];

            // Replacing "Point" with "." turns a name such as S1Point5 into S1.5.
            data = Encoding.ASCII.GetBytes(page.CuttingHeadData.NozzleType.ToString().Replace("Point", "."));
            var ptrDt = 4;

            // Stops at byte 20, so at most 16 name bytes fit and unused bytes stay 0.
            for (var j = 0; j < data.Length && ptrDt < 20; j++, ptrDt++)
                arrPart1[ptrDt] = data[j];

            data = arrPart1.ToArray();
            Settings.Machine.SendPLCMsg(QUAROFEN.ESB0.RawDataTransfer, 0xfa, 0x80, 0x00, (short)data.Length, data);

            if (!iPrompt) return;

            // Reads back at once, without the delay the DCA path uses in the other overload.
            var val1 = Settings.Machine.ReadPField(id_PF_DBId);
            var bChanged1 = val1 == DBId; // New DB
            Settings.Machine.WritePFields(new ushort[] { id_PF_DBId }, new double[] { 0 }); // Reset ID_PF_DBId
            if (owner != null)
                PromptBox.Alert(bChanged1 ? EMsg.WritePFieldsDone.X() : EMsg.WritePFieldsError.X(), owner, false, PromptBox.EType.Info);
        }

        /// <summary>
        /// Writes, for each property carrying both LTTParamIdAttribute and LTTPFieldIdAttribute,
        /// the parameter id number itself instead of the property's value. The page id is then sent
        /// with command 0x90 instead of 0x80. PField 2006 is neither read back nor reset here.
        /// </summary>
        public static void TestPfields(this LTTData page)
        {
            ushort id_PF_DBId = 2006;
            var DBId = page.General.LDMId;
            var ids = new List<ushort> { id_PF_DBId };
            var values = new List<double> { DBId };
            var sections = new List<object>()
            {
                page.General,
                page.GeneralCut, page.CuttingLargeContour, page.LaserPowerCtrl, page.CuttingMediumContour,page.CuttingSmallContour,
                page.PierceNormal, page.PierceGentle, page.PierceGentleLevel2, page.PierceGentleLevel3, page.PierceWidening,
                page.Vaporize, page.Marking, page.DotMarking
            };
            var filterParams = new string[] { "Material" };
            foreach (var sect in sections)
            {
                foreach (var p in sect.GetType().GetProperties())
                {
                    if (filterParams.Contains(p.Name)) continue;
                    var spAddr = p.GetCustomAttribute<LTTParamIdAttribute>();
                    var idAddr = p.GetCustomAttribute<LTTPFieldIdAttribute>();
                    if (spAddr == null || idAddr == null) continue;
                    ids.Add(Convert.ToUInt16(idAddr.StrID));
                    // The value written is the parameter id parsed as a number, not the property
                    // value.
                    values.Add(Convert.ToDouble(spAddr.StrID));
                }
            }

            // WRITE & CHECK
            Settings.Machine.WritePFields(ids.ToArray(), values.ToArray());

            var data = BitConverter.GetBytes(DBId);
            Settings.Machine.SendPLCMsg(QUAROFEN.ESB0.RawDataTransfer, 0xfa, 0x90, 0x00, (short)data.Length, data); // DBPage use cmd 0x90
        }
        #endregion LayoutEditor

        /// <summary>
        /// Accepts any text ColorConverter parses, such as "#FF0000" or "Red", and throws
        /// otherwise; the brush is frozen so it can be shared across threads.
        /// </summary>
        public static Brush ToBrush(this string s)
        {
            var br = new SolidColorBrush((Color)ColorConverter.ConvertFromString(s));
            br.Freeze();
            return br;
        }
    }
}

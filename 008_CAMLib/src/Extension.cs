/*
 * Shared helpers for the library: WPF drawing of geometry segments, tolerance comparisons,
 * invariant-culture parsing that puts the failing text in the message, and text-key translation.
 * Add writes one segment as a WPF figure, and GetGeometry wraps that in a StreamGeometry.
 * ReadAllLines feeds the language tables, and the X overloads send enum values and strings through
 * CAMLibLangUtils.XLate.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;

using Flux.API;

namespace CAMLib
{
	static class Extension
	{
		const double Epsilon = 1e-06;

		public static void Add(this StreamGeometryContext sgx, Segment seg, bool iSegCWCircle)
		{
			// Each call starts a new unfilled, open figure at A.
			sgx.BeginFigure(seg.A.ToPoint(), false, false);
			if (seg.IsCurved)
			{
				var fRadius = seg.Center.DistTo(seg.A);
				// For a full circle the segment's own direction is ignored and the caller's flag
				// decides: true gives a clockwise sweep.
				var iCCW = seg.IsCircle ? !iSegCWCircle : seg.IsCCW;
				if (seg.IsCircle)
				{
					var v = seg.Center - seg.A;
					sgx.ArcTo((seg.Center + v).ToPoint(), new(fRadius, fRadius), 0.0, seg.IsMajorArc, iCCW ? SweepDirection.Counterclockwise : SweepDirection.Clockwise, true, true);
				}
				sgx.ArcTo(seg.B.ToPoint(), new(fRadius, fRadius), 0.0, seg.IsMajorArc, iCCW ? SweepDirection.Counterclockwise : SweepDirection.Clockwise, true, true);
			}
			else
			{
				sgx.LineTo(seg.B.ToPoint(), true, true);
			}
		}
		/// <summary>
		/// Both points need a non-negative Contains result at zero tolerance.
		/// </summary>
		public static bool Contains(this Pline p, Point2 p1, Point2 p2) => p.Contains(p1, 0.0) >= 0 && p.Contains(p2, 0.0) >= 0;
		/// <summary>
		/// Divides by degrees per radian, so 180.0 becomes Math.PI.
		/// </summary>
		public static double D2R(this double degrees) => degrees / (180.0 / Math.PI);
		public static bool FarFrom(this Bound2 b, Point2 pt, double fDistance)
		{
			// True when the point lies outside the box grown by fDistance on every side.
			return pt.X < (b.XMin - fDistance) || pt.X > (b.XMax + fDistance) || pt.Y < (b.YMin - fDistance) || pt.Y > (b.YMax + fDistance);
		}

		public static Pline GetPline(this Segment s)
		{
			if (s.IsCircle)
			{
				return Pline.MakeCircle(s.Center, s.Radius);
			}
			else if (s.IsCurved)
			{
				return Pline.MakeArc(s.A, s.Center, s.B, s.IsCCW);
			}
			else
			{
				return Pline.MakeLine(s.A, s.B);
			}
		}
		public static StreamGeometry GetGeometry(this Segment seg, bool freeze, bool iCWCircle)
		{
			var result = new StreamGeometry();
			using (var ctxt = result.Open())
			{
				ctxt.Add(seg, iCWCircle);
			}
			// Freezing makes the geometry read-only, so it can be shared across threads.
			if (freeze) result.Freeze();
			return result;
		}
		public static bool EQ(this double a, double b) => a.EQ(b, Epsilon);
		/// <summary>
		/// The difference is rounded to six decimals first: 1 and 1.0000004 differ by 4e-7, which
		/// rounds to 0 and counts as equal, while 1 and 1.000002 give 2e-6, above the default 1e-6.
		/// </summary>
		public static bool EQ(this double a, double b, double epsilon) => Math.Round(Math.Abs(a - b), 6) <= epsilon;
		public static bool IsDigit(this char ch) => ch >= '0' && ch <= '9';
		public static bool IsNaN(this double fValue) => double.IsNaN(fValue);
		public static bool IsStraight(this Pline p)
		{
			var segs = p.Segs;
			var iCount = segs.Count();
			// An empty polyline is never straight.
			if (iCount == 0) return false;
			var s = segs.First();
			// A lone segment counts only when horizontal or vertical within EQ tolerance.
			if (iCount == 1)
			{
				return s.A.X.EQ(s.B.X) || s.A.Y.EQ(s.B.Y);
			}
			var pt = s.B;
			// With more segments, every segment after the first must be a line starting where the
			// previous one ended.
			foreach (var seg in segs.Skip(1))
			{
				if (seg.IsCurved || !seg.A.EQ(pt)) return false;
				pt = seg.B;
			}
			return true;
		}
		/// <summary>
		/// A NaN bound leaves that side open: with min NaN and max 10, the value 10.0000005 still
		/// passes.
		/// </summary>
		public static bool IsWithinRange(this double fValue, double min, double max) => (fValue >= min - Epsilon || min.IsNaN()) && (fValue <= max + Epsilon || max.IsNaN());
		public static Brush ToBrush(this Color32 color)
		{
			var result = new SolidColorBrush(Color.FromArgb(color.A, color.R, color.G, color.B));
			// Frozen so the brush can be shared across threads and drawn without change tracking.
			result.Freeze();
			return result;
		}
		public static double ToDouble(this string s)
		{
			try
			{
				return double.Parse(s, System.Globalization.CultureInfo.InvariantCulture);
			}
			catch (FormatException)
			{
				// Parse failures are rethrown with the offending text in the message, and the same
				// pattern repeats in the overloads below.
				throw new FormatException("Failed parsing " + s);
			}
			catch (OverflowException)
			{
				throw new OverflowException("Failed parsing " + s);
			}
		}
		public static double ToDouble(this ReadOnlySpan<char> s)
		{
			try
			{
				return double.Parse(s, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture);
			}
			catch (FormatException)
			{
				throw new FormatException("Failed parsing " + s.ToString());
			}
			catch (OverflowException)
			{
				throw new OverflowException("Failed parsing " + s.ToString());
			}
		}
		public static int ToInt(this string s)
		{
			try
			{
				return int.Parse(s, System.Globalization.CultureInfo.InvariantCulture);
			}
			catch (FormatException)
			{
				throw new FormatException("Failed parsing " + s);
			}
			catch (OverflowException)
			{
				throw new OverflowException("Failed parsing " + s);
			}
		}
		public static int ToInt(this ReadOnlySpan<char> s)
		{
			try
			{
				// Parses with the float number style rather than the integer default.
				return int.Parse(s, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture);
			}
			catch (FormatException)
			{
				throw new FormatException("Failed parsing " + s.ToString());
			}
			catch (OverflowException)
			{
				throw new OverflowException("Failed parsing " + s.ToString());
			}
		}
		public static Point ToPoint(this Point2 pt) => new Point(pt.X, pt.Y);
		public static Point2 ToPoint2(this Point pt) => new Point2(pt.X, pt.Y);
		public static IList<string> ReadAllLines(this Stream stm)
		{
			var lstContents = new List<string>();
			// A null stream, which ZipResource.Open returns for a missing entry, yields an empty
			// list, so a missing table adds nothing.
			if (stm != null)
			{
				// Disposing the reader also closes the stream.
				using (var sr = new StreamReader(stm))
				{
					while (true)
					{
						string str = sr.ReadLine();
						if (str == null)
						{
							break;
						}
						lstContents.Add(str);
					}
				}
			}
			return lstContents;
		}
		public static string ToS(this Enum e)
		{
			// Builds the lookup key, e.g. enum type Mode with value Fast becomes "Mode.Fast".
			return e.GetType().Name + "." + e.ToString();
		}
		public static string X(this Enum e) => CAMLibLangUtils.XLate(e.ToS());
		/// <summary>
		/// The translated text becomes the format string for args.
		/// </summary>
		public static string X(this Enum e, params object[] args) => string.Format(e.X(), args);
		public static string X(this string input) => CAMLibLangUtils.XLate(input);
	}
}

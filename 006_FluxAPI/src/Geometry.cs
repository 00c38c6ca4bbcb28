/*
 * Value types for 2D and 3D geometry and colour, with public mutable fields, copied on assignment.
 * Transforms use the row-vector form p * M, with the translation held in the DX/DY/DZ row, so in a
 * * b the transform a acts first. Bound2 and Size2 store floats while points and matrices use
 * doubles, so coordinates are narrowed to about seven significant digits when they enter a box or
 * a size. Text forms use the invariant culture, so '.' is the decimal mark on any locale.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Flux.API
{
	// 2D point (mm)
	public struct Point2
	{
		public double X, Y;

		public Point2(double x, double y) { X = x; Y = y; }

		public static Point2 Zero => new(0, 0);
		// "no point" sentinel
		public static Point2 Nil => new(double.NaN, double.NaN);
		/// <summary>
		/// Only X is tested, so any point whose X is NaN counts as nil.
		/// </summary>
		public bool IsNil => double.IsNaN(X);

		public double DistTo(Point2 p) => Math.Sqrt((X - p.X) * (X - p.X) + (Y - p.Y) * (Y - p.Y));
		/// <summary>
		/// The tolerance is per axis, so the match region is a square: (0,0) and (1e-6,1e-6) count
		/// as equal although they are about 1.4e-6 apart.
		/// </summary>
		public bool EQ(Point2 p) => Math.Abs(X - p.X) <= 1e-6 && Math.Abs(Y - p.Y) <= 1e-6;
		public Point2 WithX(double x) => new(x, Y);
		public Point2 WithY(double y) => new(X, y);

		public static Vector2 operator -(Point2 a, Point2 b) => new(a.X - b.X, a.Y - b.Y);
		public static Point2 operator +(Point2 a, Vector2 v) => new(a.X + v.X, a.Y + v.Y);
		public static Point2 operator *(Point2 p, Matrix2 m) => new(p.X * m.M11 + p.Y * m.M21 + m.DX, p.X * m.M12 + p.Y * m.M22 + m.DY);
		public static Point3 operator *(Point2 p, Matrix3 m) => new Point3(p.X, p.Y, 0) * m;

		public override string ToString() => X.ToString(CultureInfo.InvariantCulture) + "," + Y.ToString(CultureInfo.InvariantCulture);
		/// <summary>
		/// Reads the x,y text that ToString writes, e.g. "1.5,2" gives (1.5,2). Fewer than two
		/// parts throws IndexOutOfRangeException, and any extra parts are ignored.
		/// </summary>
		internal static Point2 Parse(string s)
		{
			var a = s.Split(',');
			return new(double.Parse(a[0], CultureInfo.InvariantCulture), double.Parse(a[1], CultureInfo.InvariantCulture));
		}
	}

	public struct Vector2
	{
		public double X, Y;
		public Vector2(double x, double y) { X = x; Y = y; }
	}

	public struct Point3
	{
		public double X, Y, Z;

		public Point3(double x, double y, double z) { X = x; Y = y; Z = z; }

		public static Point3 Zero => new(0, 0, 0);
		public Point3 WithX(double x) => new(x, Y, Z);
		public Point3 WithY(double y) => new(X, y, Z);
		public Point3 WithZ(double z) => new(X, Y, z);

		public static Point3 operator *(Point3 p, Matrix3 m) => new(
			p.X * m.M11 + p.Y * m.M21 + p.Z * m.M31 + m.DX,
			p.X * m.M12 + p.Y * m.M22 + p.Z * m.M32 + m.DY,
			p.X * m.M13 + p.Y * m.M23 + p.Z * m.M33 + m.DZ);
	}

	// 2D size, written as "3000x1500"
	public struct Size2
	{
		public float X, Y;

		public Size2(double x, double y) { X = (float)x; Y = (float)y; }
		/// <summary>
		/// Splits on x or X, so "3000x1500" gives (3000,1500); text without a second part throws
		/// IndexOutOfRangeException.
		/// </summary>
		public Size2(string s)
		{
			var a = s.Split('x', 'X');
			X = float.Parse(a[0], CultureInfo.InvariantCulture);
			Y = float.Parse(a[1], CultureInfo.InvariantCulture);
		}

		public static Size2 Zero => new(0, 0);
		public bool IsZero => X == 0 && Y == 0;

		public override string ToString() => X.ToString(CultureInfo.InvariantCulture) + "x" + Y.ToString(CultureInfo.InvariantCulture);
	}

	public struct Margin2
	{
		public double Left, Bottom, Right, Top;
		public Margin2(double left, double bottom, double right, double top) { Left = left; Bottom = bottom; Right = right; Top = top; }
	}

	// Axis-aligned 2D box; Empty is inverted so that unions (+) with it give the other box
	public partial struct Bound2
	{
		public float XMin, YMin, XMax, YMax;

		public Bound2(double xmin, double ymin, double xmax, double ymax) { XMin = (float)xmin; YMin = (float)ymin; XMax = (float)xmax; YMax = (float)ymax; }
		public Bound2(Point2 a, Point2 b) : this(Math.Min(a.X, b.X), Math.Min(a.Y, b.Y), Math.Max(a.X, b.X), Math.Max(a.Y, b.Y)) { }
		public Bound2(Size2 size) : this(0, 0, size.X, size.Y) { }
		/// <summary>
		/// Starts from Empty and unions in each pline's box, so an empty sequence gives Empty, for
		/// which IsEmpty is true.
		/// </summary>
		public Bound2(IEnumerable<Pline> plines)
		{
			this = Empty;
			foreach (var p in plines)
				this += p.Bound;
		}
		internal Bound2(Bound2 q) => this = q;
		internal Bound2 Q => this;

		/// <summary>
		/// Min with +infinity and max with -infinity return the other value, so Empty + b equals b.
		/// </summary>
		public static Bound2 Empty => new() { XMin = float.PositiveInfinity, YMin = float.PositiveInfinity, XMax = float.NegativeInfinity, YMax = float.NegativeInfinity };
		public static Bound2 Zero => new(0, 0, 0, 0);

		public bool IsEmpty => XMin > XMax || YMin > YMax;
		public float Width => XMax - XMin;
		public float Height => YMax - YMin;
		public Size2 Size => new(Width, Height);

		// scaled about the centre by factor
		public Bound2 InflatedF(double factor)
		{
			// Keeps the centre and multiplies each extent: (0,0,10,4) with factor 2 becomes
			// (-5,-2,15,6). Factor 0 shrinks the box to its centre point, and a negative factor
			// inverts it so that IsEmpty is true.
			double cx = (XMin + XMax) / 2.0, cy = (YMin + YMax) / 2.0, dx = Width * factor / 2, dy = Height * factor / 2;
			return new(cx - dx, cy - dy, cx + dx, cy + dy);
		}
		public Bound2 Translated(double dx, double dy) => new(XMin + dx, YMin + dy, XMax + dx, YMax + dy);

		public static Bound2 operator +(Bound2 a, Bound2 b) => new() { XMin = Math.Min(a.XMin, b.XMin), YMin = Math.Min(a.YMin, b.YMin), XMax = Math.Max(a.XMax, b.XMax), YMax = Math.Max(a.YMax, b.YMax) };
		/// <summary>
		/// Transforms the four corners and boxes them, so a rotated box grows: the square (0,0,1,1)
		/// turned 45 degrees spans about 1.414 in X. The Z of the result is dropped.
		/// </summary>
		public static Bound2 operator *(Bound2 b, Matrix3 m)
		{
			// Empty's infinite corners could give NaN or infinity through the matrix, so it is
			// passed back unchanged.
			if (b.IsEmpty)
				return b;
			var r = Empty;
			foreach (var (x, y) in new[] { (b.XMin, b.YMin), (b.XMax, b.YMin), (b.XMax, b.YMax), (b.XMin, b.YMax) })
			{
				var p = new Point2(x, y) * m;
				r += new Bound2(new Point2(p.X, p.Y), new Point2(p.X, p.Y));
			}
			return r;
		}
	}

	// 2D affine transform, row-vector convention (p * M), as WPF's Matrix
	public struct Matrix2
	{
		public double M11, M12, M21, M22, DX, DY;

		public Matrix2(double m11, double m12, double m21, double m22, double dx, double dy) { M11 = m11; M12 = m12; M21 = m21; M22 = m22; DX = dx; DY = dy; }

		public static Matrix2 Identity => new(1, 0, 0, 1, 0, 0);
		public static Matrix2 Translation(double dx, double dy) => new(1, 0, 0, 1, dx, dy);
		// counter-clockwise rotation by angle (radians) about centre
		public static Matrix2 Rotation(Point2 centre, double angle)
		{
			// Moves the centre to the origin, rotates, then moves back; rotating (1,0) about Zero
			// by pi/2 gives (0,1).
			double c = Math.Cos(angle), s = Math.Sin(angle);
			return Translation(-centre.X, -centre.Y) * new Matrix2(c, s, -s, c, 0, 0) * Translation(centre.X, centre.Y);
		}
		// mirror about the X axis (y -> -y)
		public static Matrix2 VMirror => new(1, 0, 0, -1, 0, 0);

		internal double Det => M11 * M22 - M12 * M21;

		// a, then b
		public static Matrix2 operator *(Matrix2 a, Matrix2 b) => new(
			a.M11 * b.M11 + a.M12 * b.M21, a.M11 * b.M12 + a.M12 * b.M22,
			a.M21 * b.M11 + a.M22 * b.M21, a.M21 * b.M12 + a.M22 * b.M22,
			a.DX * b.M11 + a.DY * b.M21 + b.DX, a.DX * b.M12 + a.DY * b.M22 + b.DY);

		/// <summary>
		/// Z is left alone, so Point2 * ToMatrix3() matches Point2 * Matrix2 in X and Y. Order
		/// matters: Translation(1,0) * Rotation(Zero, pi/2) sends the origin to (0,1), while the
		/// reverse order sends it to (1,0).
		/// </summary>
		public Matrix3 ToMatrix3() => new(M11, M12, 0, M21, M22, 0, 0, 0, 1, DX, DY, 0);
	}

	// 3D affine transform, row-vector convention (p * M)
	public struct Matrix3
	{
		public double M11, M12, M13, M21, M22, M23, M31, M32, M33, DX, DY, DZ;

		public Matrix3(double m11, double m12, double m13, double m21, double m22, double m23, double m31, double m32, double m33, double dx, double dy, double dz)
		{
			M11 = m11; M12 = m12; M13 = m13; M21 = m21; M22 = m22; M23 = m23; M31 = m31; M32 = m32; M33 = m33; DX = dx; DY = dy; DZ = dz;
		}

		public static Matrix3 Identity => new(1, 0, 0, 0, 1, 0, 0, 0, 1, 0, 0, 0);
		public static Matrix3 Translation(double x, double y, double z) => new(1, 0, 0, 0, 1, 0, 0, 0, 1, x, y, z);
		// counter-clockwise rotation (radians) about an axis given by an enum whose values are X = 0, Y = 1, Z = 2
		public static Matrix3 Rotation(Enum axis, double angle)
		{
			double c = Math.Cos(angle), s = Math.Sin(angle);
			// Works with any enum whose values are 0, 1 or 2. About Z by pi/2, (1,0,0) goes to
			// (0,1,0); any other value throws ArgumentException.
			return Convert.ToInt32(axis) switch {
				0 => new(1, 0, 0, 0, c, s, 0, -s, c, 0, 0, 0),
				1 => new(c, 0, -s, 0, 1, 0, s, 0, c, 0, 0, 0),
				2 => new(c, s, 0, -s, c, 0, 0, 0, 1, 0, 0, 0),
				_ => throw new ArgumentException("Bad axis " + axis),
			};
		}

		public Matrix3 GetInverse()
		{
			// Cofactor expansion along the first row. A singular matrix gives det 0, and the
			// divisions below then give infinities or NaN rather than an exception.
			double det = M11 * (M22 * M33 - M23 * M32) - M12 * (M21 * M33 - M23 * M31) + M13 * (M21 * M32 - M22 * M31);
			var r = new Matrix3(
				(M22 * M33 - M23 * M32) / det, (M13 * M32 - M12 * M33) / det, (M12 * M23 - M13 * M22) / det,
				(M23 * M31 - M21 * M33) / det, (M11 * M33 - M13 * M31) / det, (M13 * M21 - M11 * M23) / det,
				(M21 * M32 - M22 * M31) / det, (M12 * M31 - M11 * M32) / det, (M11 * M22 - M12 * M21) / det, 0, 0, 0);
			// Since q = p * L + T, the inverse translation is -T pushed through the inverted
			// linear part. r still has zero translation here, so this product is purely linear.
			var t = new Point3(-DX, -DY, -DZ) * r;
			r.DX = t.X; r.DY = t.Y; r.DZ = t.Z;
			return r;
		}

		// a, then b
		public static Matrix3 operator *(Matrix3 a, Matrix3 b)
		{
			// Each direction row of a goes through b's linear part only, so b's translation is not
			// added to directions. Only a's translation row, three lines down, goes through all of
			// b.
			var x = new Point3(a.M11, a.M12, a.M13) * b.Linear;
			var y = new Point3(a.M21, a.M22, a.M23) * b.Linear;
			var z = new Point3(a.M31, a.M32, a.M33) * b.Linear;
			var t = new Point3(a.DX, a.DY, a.DZ) * b;
			return new(x.X, x.Y, x.Z, y.X, y.Y, y.Z, z.X, z.Y, z.Z, t.X, t.Y, t.Z);
		}
		Matrix3 Linear => new(M11, M12, M13, M21, M22, M23, M31, M32, M33, 0, 0, 0);
	}

	// pixel size
	public struct NPoint2
	{
		public int X, Y;
		public NPoint2(int x, int y) { X = x; Y = y; }
	}

	public struct Color32
	{
		public byte R, G, B, A;

		/// <summary>
		/// The int overloads cast to byte, so values wrap modulo 256: 256 becomes 0 and -1 becomes
		/// 255.
		/// </summary>
		public Color32(int r, int g, int b) : this(r, g, b, 255) { }
		public Color32(int r, int g, int b, int a) { R = (byte)r; G = (byte)g; B = (byte)b; A = (byte)a; }
		public Color32(byte r, byte g, byte b) : this(r, g, b, 255) { }
		// packed 0xAARRGGBB, as the engine keeps it
		internal Color32(uint q) : this((int)(q >> 16) & 255, (int)(q >> 8) & 255, (int)q & 255, (int)(q >> 24)) { }
		/// <summary>
		/// Packs the channels the way the uint constructor unpacks them: opaque (255,0,0) packs to
		/// 0xFFFF0000 and back.
		/// </summary>
		internal uint Q => (uint)A << 24 | (uint)R << 16 | (uint)G << 8 | B;

		public static Color32 Black => new(0, 0, 0);
		public static Color32 Transparent => new(0, 0, 0, 0);
	}

	public partial struct DRange
	{
		public double Min, Max;
		public DRange(double min, double max) { Min = min; Max = max; }
		internal DRange(DRange q) => this = q;
	}

	public struct Size3
	{
		public double X, Y, Z;
		public Size3(double x, double y, double z) { X = x; Y = y; Z = z; }
		/// <summary>
		/// Takes the extents of the box with no check, so an inverted box gives negative sizes.
		/// </summary>
		public Size3(Bound3 b) : this(b.XMax - b.XMin, b.YMax - b.YMin, b.ZMax - b.ZMin) { }
	}

	public struct Bound3
	{
		public double XMin, YMin, ZMin, XMax, YMax, ZMax;
		internal Bound3(Bound3 q) => this = q;
	}
}

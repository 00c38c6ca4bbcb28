using System;
using System.Collections.Generic;
using System.Linq;

namespace Flux.API
{
	// A line from A to B, or an arc from A to B about Center (a full circle when A == B)
	public partial struct Segment
	{
		public Point2 A, B, Center;
		readonly bool mCurved, mCCW;

		internal Segment(Point2 a, Point2 b) { A = a; B = b; Center = Point2.Nil; mCurved = mCCW = false; }
		internal Segment(Point2 a, Point2 b, Point2 center, bool ccw) { A = a; B = b; Center = center; mCurved = true; mCCW = ccw; }

		public bool IsCurved => mCurved;
		public bool IsCCW => mCCW;
		public bool IsCircle => mCurved && A.EQ(B);
		public bool IsMajorArc => Math.Abs(Sweep) > Math.PI;
		public double Radius => mCurved ? Center.DistTo(A) : 0;
		public double Length => mCurved ? Radius * Math.Abs(Sweep) : A.DistTo(B);

		// signed sweep angle of an arc in radians (positive = CCW)
		double Sweep
		{
			get
			{
				if (!mCurved) return 0;
				if (IsCircle) return mCCW ? 2 * Math.PI : -2 * Math.PI;
				double d = Angle(B) - Angle(A);
				if (mCCW) { while (d <= 0) d += 2 * Math.PI; while (d > 2 * Math.PI) d -= 2 * Math.PI; }
				else { while (d >= 0) d -= 2 * Math.PI; while (d < -2 * Math.PI) d += 2 * Math.PI; }
				return d;
			}
		}
		double Angle(Point2 p) => Math.Atan2(p.Y - Center.Y, p.X - Center.X);
		// position of the direction angle a along the arc, as a fraction of the sweep (> 1 when off the arc)
		double Frac(double a)
		{
			double d = mCCW ? a - Angle(A) : Angle(A) - a;
			d %= 2 * Math.PI;
			if (d < 0) d += 2 * Math.PI;
			return d / Math.Abs(Sweep);
		}

		public Bound2 Bound
		{
			get
			{
				var b = new Bound2(A, B);
				if (mCurved)
					for (int i = 0; i < 4; i++)
						if (Frac(i * Math.PI / 2) <= 1)
						{
							var p = new Point2(Center.X + Radius * Math.Cos(i * Math.PI / 2), Center.Y + Radius * Math.Sin(i * Math.PI / 2));
							b += new Bound2(p, p);
						}
				return b;
			}
		}

		// point at fraction t (0..1) of the way from A to B
		public Point2 GetPointAt(double t)
		{
			if (!mCurved)
				return new(A.X + (B.X - A.X) * t, A.Y + (B.Y - A.Y) * t);
			double a = Angle(A) + Sweep * t, r = Radius;
			return new(Center.X + r * Math.Cos(a), Center.Y + r * Math.Sin(a));
		}

		// fraction (0..1) of the point on the segment nearest to pt
		public double GetLie(Point2 pt)
		{
			if (mCurved)
			{
				double f = Frac(Angle(pt));
				// off the arc: the nearer end
				return f <= 1 ? f : pt.DistTo(A) <= pt.DistTo(B) ? 0 : 1;
			}
			double dx = B.X - A.X, dy = B.Y - A.Y, len2 = dx * dx + dy * dy;
			return len2 == 0 ? 0 : Math.Clamp(((pt.X - A.X) * dx + (pt.Y - A.Y) * dy) / len2, 0, 1);
		}

		internal Point2 GetClosest(Point2 pt)
		{
			if (mCurved && Frac(Angle(pt)) <= 1 && !pt.EQ(Center))
			{
				double a = Angle(pt), r = Radius;
				return new(Center.X + r * Math.Cos(a), Center.Y + r * Math.Sin(a));
			}
			return mCurved ? (pt.DistTo(A) <= pt.DistTo(B) ? A : B) : GetPointAt(GetLie(pt));
		}

		public double DistTo(Point2 pt) => GetClosest(pt).DistTo(pt);

		public static Segment operator *(Segment s, Matrix2 m)
		{
			if (!s.mCurved)
				return new(s.A * m, s.B * m);
			// a mirroring transform turns the arc the other way
			return new(s.A * m, s.B * m, s.Center * m, m.Det < 0 ? !s.mCCW : s.mCCW);
		}
	}

	// Polyline of lines and arcs: each vertex says whether the segment leaving it is an arc (and about which centre)
	public class Pline
	{
		struct Node
		{
			public Point2 Pt, Center;
			public bool Arc, CCW;
		}
		List<Node> mNodes = new();

		public Pline() { }
		public Pline(List<Point2> pts) { foreach (var p in pts) Add(p); }
		// parses the text ToString writes
		public Pline(string s)
		{
			var a = s.Split(' ', StringSplitOptions.RemoveEmptyEntries);
			IsClosed = a[0] == "C";
			foreach (var n in a.Skip(1))
			{
				var v = n.Split(';');
				mNodes.Add(v.Length == 1 ? new Node { Pt = Point2.Parse(v[0]) } : new Node { Pt = Point2.Parse(v[0]), Center = Point2.Parse(v[1]), Arc = true, CCW = v[2] == "+" });
			}
		}

		public bool IsClosed { get; set; }

		// next vertex; a repeat of the last (straight) vertex is dropped
		public Pline Add(Point2 p)
		{
			if (mNodes.Count == 0 || mNodes[^1].Arc || !mNodes[^1].Pt.EQ(p))
				mNodes.Add(new Node { Pt = p });
			return this;
		}
		// next vertex, from which an arc about centre leaves; it takes the place of an equal last vertex
		public Pline Add(Point2 p, Point2 centre, bool ccw)
		{
			if (mNodes.Count > 0 && mNodes[^1].Pt.EQ(p))
				mNodes.RemoveAt(mNodes.Count - 1);
			mNodes.Add(new Node { Pt = p, Center = centre, Arc = true, CCW = ccw });
			return this;
		}
		public Pline Add(Segment s)
		{
			if (s.IsCurved)
				Add(s.A, s.Center, s.IsCCW);
			else
				Add(s.A);
			return Add(s.B);
		}

		public IEnumerable<Segment> Segs
		{
			get
			{
				var list = new List<Segment>();
				for (int i = 0; i + 1 < mNodes.Count; i++)
					list.Add(MakeSeg(mNodes[i], mNodes[i + 1].Pt));
				// the closing segment, unless it has no length
				if (IsClosed && mNodes.Count > 0 && (mNodes[^1].Arc || !mNodes[^1].Pt.EQ(mNodes[0].Pt)))
					list.Add(MakeSeg(mNodes[^1], mNodes[0].Pt));
				return list;
			}
		}
		static Segment MakeSeg(Node n, Point2 b) => n.Arc ? new Segment(n.Pt, b, n.Center, n.CCW) : new Segment(n.Pt, b);

		public Segment this[int i] => Segs.ElementAt(i);
		public Point2 P1 => mNodes[0].Pt;
		public Point2 P2 => IsClosed ? P1 : mNodes[^1].Pt;

		public Bound2 Bound
		{
			get
			{
				var b = Bound2.Empty;
				foreach (var n in mNodes)
					b += new Bound2(n.Pt, n.Pt);
				foreach (var s in Segs)
					b += s.Bound;
				return b;
			}
		}

		public Pline Clone() => new Pline { mNodes = new(mNodes), IsClosed = IsClosed };

		// drops zero-length pieces and, with mergeCollinear, straight vertices between two collinear lines
		public Pline Cleanup(bool mergeCollinear, int flags)
		{
			for (int i = mNodes.Count - 1; i > 0; i--)
				if (!mNodes[i - 1].Arc && mNodes[i - 1].Pt.EQ(mNodes[i].Pt))
					mNodes.RemoveAt(i - 1);
			if (mergeCollinear)
				for (int i = mNodes.Count - 2; i > 0; i--)
				{
					Node a = mNodes[i - 1], b = mNodes[i], c = mNodes[i + 1];
					if (a.Arc || b.Arc)
						continue;
					double cross = (b.Pt.X - a.Pt.X) * (c.Pt.Y - b.Pt.Y) - (b.Pt.Y - a.Pt.Y) * (c.Pt.X - b.Pt.X);
					double dot = (b.Pt.X - a.Pt.X) * (c.Pt.X - b.Pt.X) + (b.Pt.Y - a.Pt.Y) * (c.Pt.Y - b.Pt.Y);
					if (Math.Abs(cross) <= 1e-6 * a.Pt.DistTo(b.Pt) * b.Pt.DistTo(c.Pt) + 1e-12 && dot > 0)
						mNodes.RemoveAt(i);
				}
			return this;
		}

		public Pline Xform(Matrix2 m)
		{
			var p = new Pline { IsClosed = IsClosed };
			foreach (var n in mNodes)
				p.mNodes.Add(new Node { Pt = n.Pt * m, Center = n.Arc ? n.Center * m : n.Center, Arc = n.Arc, CCW = m.Det < 0 ? !n.CCW : n.CCW });
			return p;
		}
		public Pline Rotate(Point2 centre, double angle) => Xform(Matrix2.Rotation(centre, angle));

		public static Pline MakeLine(Point2 a, Point2 b)
		{
			var p = new Pline();
			p.mNodes.Add(new Node { Pt = a });
			p.mNodes.Add(new Node { Pt = b });
			return p;
		}
		public static Pline MakeArc(Point2 a, Point2 centre, Point2 b, bool ccw)
		{
			var p = new Pline();
			p.mNodes.Add(new Node { Pt = a, Center = centre, Arc = true, CCW = ccw });
			p.mNodes.Add(new Node { Pt = b });
			return p;
		}
		public static Pline MakeCircle(Point2 centre, double radius) => new Pline { IsClosed = true }.Add(new Point2(centre.X + radius, centre.Y), centre, true);
		public static Pline MakeRectangle(Bound2 b) => new Pline(new List<Point2> { new(b.XMin, b.YMin), new(b.XMax, b.YMin), new(b.XMax, b.YMax), new(b.XMin, b.YMax) }) { IsClosed = true };

		// 1 inside, 0 on the outline (within tol), -1 outside
		public int Contains(Point2 pt, double tol)
		{
			var segs = Segs.ToList();
			if (segs.Any(s => s.DistTo(pt) <= Math.Max(tol, 1e-6)))
				return 0;
			if (!IsClosed)
				return -1;
			// even-odd rule on the outline, arcs taken in small steps
			var pts = new List<Point2>();
			foreach (var s in segs)
			{
				int n = s.IsCurved ? 64 : 1;
				for (int i = 0; i < n; i++)
					pts.Add(s.GetPointAt((double)i / n));
			}
			bool inside = false;
			for (int i = 0, j = pts.Count - 1; i < pts.Count; j = i++)
				if ((pts[i].Y > pt.Y) != (pts[j].Y > pt.Y) && pt.X < (pts[j].X - pts[i].X) * (pt.Y - pts[i].Y) / (pts[j].Y - pts[i].Y) + pts[i].X)
					inside = !inside;
			return inside ? 1 : -1;
		}

		public Point2 GetClosest(Point2 pt, out int segIndex)
		{
			Point2 best = Point2.Nil;
			segIndex = -1;
			int i = 0;
			foreach (var s in Segs)
			{
				var p = s.GetClosest(pt);
				if (segIndex < 0 || p.DistTo(pt) < best.DistTo(pt))
				{
					best = p;
					segIndex = i;
				}
				i++;
			}
			return best;
		}

		// this pline when other has the same segments within tol: in the same place, or anywhere when samePlace is false; else null
		public Pline SimilarTo(Pline other, bool samePlace, double tol = 1e-3)
		{
			var a = Segs.ToList();
			var b = other.Segs.ToList();
			if (a.Count != b.Count || a.Count == 0)
				return null;
			var d = samePlace ? new Vector2(0, 0) : b[0].A - a[0].A;
			for (int i = 0; i < a.Count; i++)
			{
				Segment s = a[i], t = b[i];
				if (s.IsCurved != t.IsCurved || (s.A + d).DistTo(t.A) > tol || (s.B + d).DistTo(t.B) > tol)
					return null;
				if (s.IsCurved && (s.IsCCW != t.IsCCW || (s.Center + d).DistTo(t.Center) > tol))
					return null;
			}
			return this;
		}

		// "O" (open) or "C" (closed), then the vertices: "x,y" or, where an arc leaves, "x,y;cx,cy;+" (CCW) / "-" (CW)
		public override string ToString() => string.Join(" ", mNodes.Select(n => n.Arc ? $"{n.Pt};{n.Center};{(n.CCW ? "+" : "-")}" : n.Pt.ToString()).Prepend(IsClosed ? "C" : "O"));
	}
}

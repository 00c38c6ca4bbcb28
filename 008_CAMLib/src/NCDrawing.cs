/*
 * Collects toolpath segments for display, hit-testing and PNG export. AddSegment appends to a
 * growable list, and Flush then freezes that list into the Segs array, which indexing, Bound,
 * hit-testing and rendering all read. Each NCSegment wraps a geometric segment with its type,
 * index, contour ID and originating Call, and builds its WPF geometry lazily. GetClosestSegmentTo
 * rotates the candidates by a view angle and picks the nearest one within a tolerance.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using Flux.API;
using System.Linq;

namespace CAMLib
{
	public class NCDrawing
	{
		/// <summary>
		/// Type, index and call are fixed at construction, while cut process, contour data and arc
		/// direction stay settable.
		/// </summary>
		public class NCSegment
		{
			private readonly Call mCallStack;
			private System.Windows.Media.StreamGeometry mGeometry;
			private readonly Segment mSeg;
			private readonly ESegmentType mType;
			private readonly int mIndex;

			internal NCSegment(Segment seg, ESegmentType type, int index, Call call)
			{
				mSeg = seg;
				mType = type;
				mIndex = index;
				mCallStack = call;
			}

			public ECutProcess		CutProcess { get; set; }
			public EContourType		ContourType { get; set; }
			public int				ContourID { get; set; }
			public Call					CallStack { get => mCallStack; }
			public System.Windows.Media.StreamGeometry
												Geometry { get {
													// Built once, on the first read, using the value
													// IsCWCircle has at that moment; changing IsCWCircle
													// later does not rebuild it.
													if (mGeometry == null)
														mGeometry = Extension.GetGeometry(mSeg, true, IsCWCircle);
													return mGeometry;
												} }
			public bool					IsCWCircle { get; set; }
			public Segment				Seg { get => mSeg; }

			public ESegmentType			SegType { get => mType; }
			public int					Index { get => mIndex; }
		}

		public enum ESegmentType : short
		{
			PartContour, Traverse, Approach, Corner, Arc, Marking
		}

		public NCSegment[]				Segs;
		public IEnumerable<NCSegment>	HighlightedSegments;

		public int						SegCount { get => Segs?.Length ?? 0; }
		public NCSegment				this[int i] { get => Segs[i]; }
		public Bound2					Bound {
			get {
				// Recomputed as the union of all segment bounds only while the cached bound is
				// empty; AddSegment empties it.
				if (mBound.IsEmpty && Segs != null)
					foreach (var seg in Segs)
						mBound += seg.Seg.Bound;
				return mBound;
			}
		}
		private List<NCSegment>			mSegs = new List<NCSegment>();
		private Bound2					mBound = Bound2.Empty;

		private NCSegment GetClosestSegment(IEnumerable<NCSegment> segments, Point2 pt, double dist, double angle)
		{
			var list = new List<Tuple<double, NCSegment>>();

			foreach (var i_seg in segments)
			{
				var seg = i_seg.Seg;

				// The angle is in degrees, and the rotation is about the origin; it is skipped
				// when the angle equals zero.
				if (!Extension.EQ(angle, 0))
					seg *= Matrix2.Rotation(Point2.Zero, Extension.D2R(angle));

				if (seg.IsCurved)
				{
					// An arc is rejected when the point's distance from the centre differs from
					// the radius by more than dist; for example, radius 10, a point 12 away and
					// dist 1 give an error of 2, so it is skipped.
					var radiusError = Math.Abs(seg.Center.DistTo(seg.A) - seg.Center.DistTo(pt));
					if (radiusError > dist)
						continue;
				}
				else
				{
					// A cheap box test runs before the exact distance: the segment's extent is
					// grown by dist on each side, so A(0,0), B(10,0) with dist 0.5 rejects a point
					// at x=11.
					var minX = Math.Min(seg.A.X, seg.B.X);
					if (pt.X < minX - dist)
						continue;
					var maxX = Math.Max(seg.A.X, seg.B.X);
					if (pt.X > maxX + dist)
						continue;
					var minY = Math.Min(seg.A.Y, seg.B.Y);
					if (pt.Y < minY - dist)
						continue;
					var maxY = Math.Max(seg.A.Y, seg.B.Y);
					if (pt.Y > maxY + dist)
						continue;
				}
				var dist2 = seg.DistTo(pt);
				if (dist2 <= dist)
					list.Add(new Tuple<double, NCSegment>(dist2, i_seg));
			}

			// The nearest surviving segment wins; the result is null when nothing lies within
			// dist.
			var rv = list.Count > 0 ? list.OrderBy(a => a.Item1).First().Item2 : null;
			return rv;
		}

		public NCSegment					AddSegment(Segment seg, ESegmentType type, int idx, Call callStack, int contourId)
		{
			mBound = Bound2.Empty; //no use to add to this since we re-create it next time
			var rv = new NCSegment(seg, type, idx, callStack) { ContourID = contourId };
			mSegs.Add(rv);
			return rv;
		}

		/// <summary>
		/// Reads Segs, so Flush must run first. The second value is the point's position along the
		/// rotated segment, or 0 when nothing is found.
		/// </summary>
		public (NCSegment, double /*rotatedPosition*/) GetClosestSegmentTo(System.Windows.Point pt, double dist, double angle)
		{
			var matrix = Matrix2.Rotation(Point2.Zero, Extension.D2R(angle));

			var point = new Point2(pt.X, pt.Y);
			var found = GetClosestSegment(Segs, point, dist, angle);

			if (found != null)
				return (found, (found.Seg * matrix).GetLie(point));
			else
				return (null, 0);
		}

		public void Flush()
		{
			// After this, mSegs is null, so any further AddSegment call would fail.
			Segs = mSegs.ToArray();
			mSegs = null;
		}

		public void SaveAsPNG(int cx, int cy, int DPI, Size2 sheetSize, Color32 bgrdColor, string filePath)
		{
			if (File.Exists(filePath))
				File.Delete(filePath);

			// The margin is one thirty-second of each dimension on every side.
			var uiElDraw = new NCDrawingElement(this, sheetSize, Size2.Zero, false, false, true) { Width = cx, Height = cy, Margin = new Thickness(cx/32.0, cy/32.0, cx/32.0, cy/32.0) };
			uiElDraw.Draw();
			uiElDraw.Measure(new System.Windows.Size(double.MaxValue, double.MaxValue));
			var bbSize = uiElDraw.DesiredSize;

			var border = new Border() { Width = bbSize.Width, Height = bbSize.Height, Background = bgrdColor.ToBrush(), Child = uiElDraw };
			border.Arrange(new Rect(0, 0, bbSize.Width, bbSize.Height));

			uiElDraw.ZoomExtents();

			// Pixel size scales device-independent units by DPI over 96 and rounds; for example,
			// 960 units at 300 DPI gives 3000 pixels.
			RenderTargetBitmap bmp = new RenderTargetBitmap((int)(bbSize.Width * DPI / 96.0 + .5), (int)(bbSize.Height * DPI / 96.0 + .5), DPI, DPI, System.Windows.Media.PixelFormats.Default);
			bmp.Render(border);
			using (var fileStream = File.Create(filePath))
			{
				PngBitmapEncoder encoder = new PngBitmapEncoder();
				encoder.Frames.Add(BitmapFrame.Create(bmp));
				encoder.Save(fileStream);
			}
		}
	}
}

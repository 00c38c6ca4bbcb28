/*
 * Owns the scene for an NC drawing: it builds an NCDwgVM root over the code file's contours,
 * computes the view bound and maps screen picks back to segments. Progress replays the cut. Its
 * integer part picks a segment from the de-duplicated list and its fraction a position along it;
 * it recolors passed contours, draws the partial path in a ProgressVM overlay and can move a
 * LaserPosVM marker. Overlays are added lazily to the root, and their references are dropped
 * whenever the root or its children are rebuilt, so the next use adds fresh ones.
 */
using Flux;
using Flux.API;
using LSTParser;
using System;
using System.Collections.Generic;
using System.Linq;
using static CAMLib.NCDrawing;

namespace CAMLib
{
	public class NCDwgEditor
	{
		double				mProgress;
		double				mGeometrtRotation;
		bool				mShowLaserHead;
		NCCodeFile			mNCCode;
		NCDwgVM				mDwgVM;
		LaserPosVM			mLaserPosVM;
		Bound2				mSceneBound;
		bool				mNoTooling;
		bool				mNoMacSheetVisible;
		NCSegment[]			mSegs;

		ProgressVM			mProgressVm;

		public NCDwgEditor(NCCodeFile nc, bool noTooling = false, bool noMacSheetVisible = false)
		{
			mNCCode = nc;
			mNoTooling = noTooling;
			mNoMacSheetVisible = noMacSheetVisible;

			// DistinctBy keeps the first segment for each Index, and Progress indexes this array
			// rather than the raw list.
			mSegs = mNCCode == null || mNCCode.Drawing.Segs == null ? null : mNCCode.Drawing.Segs.DistinctBy(x => x.Index).ToArray();

			CalculateBound();
			SetScene();
		}

		public double Progress
		{
			get => mProgress;
			set
			{
				if (mSegs == null)
					return;

				int len = mSegs.Length;
                // Values below 0, above len or equal to the current one are ignored. mProgress is
                // stored only at the end, so an ignored value leaves the state as it was. With 12
                // segments, 5.5 selects mSegs[5] at half its length, and 12 is the end of the last
                // segment.
                if (value < 0 || value == mProgress || value > len)
					return;

				int currProgress = (int)mProgress;
				int targetProgress = (int)value;

				if (currProgress < 0)
					return;

				// previous progress로 돌아감.
                NCSegment segment = null;
				NCContour currContour = null;
				Pline pline = new Pline();
				if (value < mProgress)
				{
					segment = currProgress < len ? mSegs[currProgress] : mSegs.Last();
					currContour = mNCCode.Contours.FirstOrDefault(x => x.Id == segment.ContourID);

					// Runs before currContour is reassigned below, so the upper limit is the index
					// of the contour being left. The start index is the target segment's
					// ContourID.
					HideToolings(mSegs[targetProgress].ContourID, true);

					currProgress = targetProgress;
                    segment = mSegs[currProgress];
					currContour = mNCCode.Contours.FirstOrDefault(x => x.Id == segment.ContourID);
					if (currContour != null)
					{
						// Collects the earlier non-traverse segments of the current segment's
						// contour, so the overlay shows that contour from its start up to the cut
						// point.
						foreach (NCSegment s in currContour.Segments)
						{
							if (s.Index == segment.Index)
								break;

							if (s.SegType != ESegmentType.Traverse)
								pline.Add(s.Seg);
						}
					}
				}
				// next 
				else
				{
                    // value > mProgress means targetProgress >= currProgress, so afterwards
                    // currProgress equals targetProgress, as on the backward path.
                    if (targetProgress > currProgress)
                        currProgress = targetProgress;

                    if (currProgress <		len)							segment = mSegs[currProgress];
					else											segment = mSegs.Last();
					currContour = mNCCode.Contours.FirstOrDefault(x => x.Id == segment.ContourID);
					if (currContour != null)
					{
						// Going forward resets NoTooling on child view models from 0 up to the
						// current contour's index.
						HideToolings(0, false);

						foreach (NCSegment s in currContour.Segments)
						{
							if (s.Index == segment.Index)
								break;

							if (s.SegType != ESegmentType.Traverse)
								pline.Add(s.Seg);
						}
					}
				}

				// dist is the fraction within the segment, e.g. 5.5 - 5 = 0.5. At value == len it
				// is 0, and iLast marks the end of the last segment.
				double dist = value - currProgress;
				bool iLast = currProgress == len;
				if (iLast)
					--currProgress;

				// Clockwise circles are measured from the other end, so 0.25 becomes 0.75.
				if (segment.IsCWCircle)
					dist = 1.0 - dist;

				// At a whole-number value no partial segment is added and the overlay is left
				// unchanged.
				if (!dist.EQ(0.0))
				{
					Segment seg = segment.Seg;
					if (seg.IsCurved)
					{
						// The arc starts at A and turns around its center. For full circles the
						// direction comes from the segment's clockwise flag, otherwise from IsCCW.
						// It ends at the point at dist.
						pline.Add(seg.A, seg.Center, seg.IsCircle ? !segment.IsCWCircle : seg.IsCCW);
						pline.Add(seg.GetPointAt(dist));
						SetProgressVM(currContour, pline, segment.SegType == ESegmentType.Traverse);
					}
					else
					{
						pline.Add(seg.A);
						pline.Add(seg.GetPointAt(dist));
						SetProgressVM(currContour, pline, segment.SegType == ESegmentType.Traverse);
					}

				}

                if (ShowLaserHead)
                {
                    Segment seg = segment.Seg;
                    // At the very end the marker sits at the last segment's end point; otherwise
                    // it goes to dist, which already has the clockwise flip applied.
                    SetLaserPos(seg.GetPointAt(iLast ? 1 : dist));
                }

                #region Local Functions
                // Creates the overlay on first use and adds it to the root; later calls only swap
                // its contour, path and traverse flag. The guard checks the captured currContour,
                // which is the value passed in as contour.
                void SetProgressVM(NCContour contour, Pline pline, bool iTraverse)
				{
					if (currContour == null)
						return;

					if (mProgressVm == null)
					{
						mProgressVm = new ProgressVM(contour, pline, iTraverse, mGeometrtRotation);
						mDwgVM.AddVM(mProgressVm);
					}

					mProgressVm.Contour = contour;
					mProgressVm.Pline = pline;
					mProgressVm.IsTraverse = iTraverse;
					mProgressVm.Redraw();
				}

				// Sets NoTooling on ContourVM children from idx up to, but not including, the
				// index of currContour in the contour array, and skips children of other types.
				void HideToolings(int idx, bool iNoTooling)
				{
					int idx1 = Array.IndexOf(mNCCode.Contours, currContour);
					for (int i = idx; i < idx1; i++)
					{
						ContourVM vm = mDwgVM.GetChildVM(i) as ContourVM;
						if (vm == null)
							continue;

						vm.NoTooling = iNoTooling;
						vm.Redraw();
					}
				}
				#endregion

				mProgress = value;
			}
		}

		public Scene Scene				{ get; private set; }

		public double GeometryRotation
		{
			get => mGeometrtRotation;
			set
			{
				mGeometrtRotation = value;
				// Clearing the root makes SetScene build a new NCDwgVM, so every ContourVM is
				// recreated with the new rotation.
				mDwgVM = null;
				CalculateBound();
				SetScene();
			}
		}

        public bool ShowLaserHead
        {
			get => mShowLaserHead;
			set => mShowLaserHead = value;
        }

		public Point2 GetPoint(Point2 pt)
		{
			// Undoes the root transform (the portrait turn) and then the geometry rotation,
			// turning a scene point into drawing coordinates for hit testing.
			Point3 p = pt * mDwgVM.GetXfm().GetInverse() * Matrix3.Rotation(EAxis.Z, mGeometrtRotation.D2R()).GetInverse();
			return new Point2(p.X, p.Y);
		}

		public void Plugin() => Flux.API.Lux.UIScene = Scene;

		public void HighlightSegments(IEnumerable<NCSegment> segs)
		{
			NCContour[] contours = mNCCode.Contours;
			if (segs == null || contours == null)
                return;

			foreach (NCContour c in contours)
				c.IsSelected = false;

			// All children are removed, so the overlay references are cleared and SetProgressVM or
			// SetLaserPos recreate them when next needed.
			mDwgVM.RemoveVMs();
			mProgressVm = null;
			mLaserPosVM = null;

			List<Pline> plines = new List<Pline>();
			foreach (NCSegment s in segs)
			{
				if (s == null)
					continue;

                // Segments whose contour is not found are skipped and select nothing.
                NCContour contour = contours.FirstOrDefault(x => x.Id == s.ContourID);
				if (contour != null)
				{
					contour.IsSelected = true;
					plines.Add(s.Seg.GetPline());
				}
			}

			mDwgVM.SelectVM(contours, plines);
		}

		public void Redraw(NCCodeFile nc)
		{
			mNCCode = nc;
			// As in the constructor, segments are de-duplicated by Index.
			mSegs = mNCCode.Drawing.Segs?.DistinctBy(x => x.Index).ToArray();

            // The NCCode setter rebuilds contour children but keeps overlays; the scene bound is
            // not recomputed here.
            mDwgVM.NCCode = nc;
		}

		public NCContour SelectContour(Point2 pt)
		{
			NCSegment seg = GetSeg(pt);
			// A hit on a traverse segment selects no contour.
			if (seg == null || seg.SegType == ESegmentType.Traverse)
				return null;

			return mNCCode.Contours.FirstOrDefault(c => c.Id == seg.ContourID);
		}

		public NCSegment SelectSeg(Point2 pt, bool iHighlight = true)
		{
			NCSegment seg = GetSeg(pt);
			if (seg == null) 
				return null;

			if (iHighlight)
				HighlightSegments(new[] { seg });

			return seg;
		}

		public void SetLaserPos(Point2 pos)
		{
			if (mLaserPosVM == null)
			{
				mLaserPosVM = new LaserPosVM();
				mDwgVM.AddVM(mLaserPosVM);
			}

			mLaserPosVM.Pos = pos;
			mLaserPosVM.Redraw();
		}

		public void Unplug() => Flux.API.Lux.UIScene = Scene = null;

		/// <summary>
		/// Raised for mouse events that the root view model forwards while it is shown.
		/// </summary>
		public Action<EMouse> OnMouseEvent;

		#region Private
		/// <summary>
		/// Unions three rectangles, then scales by InflatedF(1.1): the machine area shifted by the
		/// work offset, the rotated sheet rectangle and the rotated drawing bound. The first two
		/// are added only when visible and non-empty. In portrait mode the result is turned 90°
		/// about its center, which swaps width and height.
		/// </summary>
		void CalculateBound()
		{
			List<Bound2> bounds = new List<Bound2>();
			bool noNCCode = mNCCode == null;
			Size2 size = noNCCode ? Size2.Zero : mNCCode.SheetSize;
			Size2 mcSize = Lib.WorkArea;
			mSceneBound = noNCCode ? Bound2.Zero : mNCCode.Drawing.Bound;
			// draw machine size
			if (Lib.MachineVisibility && !mcSize.IsZero)
			{
				(double xOffset, double yOffset) = Lib.WorkOffset;
				bounds.Add(new Bound2(-xOffset, -yOffset, mcSize.X, mcSize.Y));
			}

			Matrix3 RotationXfm = Matrix3.Rotation(EAxis.Z, GeometryRotation.D2R());
			if (Lib.SheetVisibility && !size.IsZero)
				bounds.Add(new Bound2(0, 0, size.X, size.Y) * RotationXfm);

			bounds.Add(mSceneBound * RotationXfm);

			float xmin = bounds.Select(a => a.XMin).Min();
			float ymin = bounds.Select(a => a.YMin).Min();
			float xmax = bounds.Select(a => a.XMax).Max();
			float ymax = bounds.Select(a => a.YMax).Max();
			mSceneBound = new Bound2(xmin, ymin, xmax, ymax).InflatedF(1.1);
			if (Lib.IsPortraitMode)
			{
				Point2 center = new Point2((mSceneBound.XMin + mSceneBound.XMax) / 2, (mSceneBound.YMin + mSceneBound.YMax) / 2);
				Pline p = Pline.MakeRectangle(mSceneBound);
				p = p.Xform(Matrix2.Rotation(center, Math.PI / 2));
				mSceneBound = p.Bound;
			}
		}
		NCSegment GetSeg(Point2 pt)
		{
			Point2 conv = GetPoint(pt);
			NCContour[] contours = mNCCode.Contours;
			NCSegment seg = null;
			// Keeps the segment nearest the point within 10 drawing units. min shrinks with each
			// match, so later contours whose bound is farther than the best so far are skipped.
			// Ties keep the first segment found, and no segment within 10 gives null.
			double min = 10.0;
			foreach (NCContour c in contours)
			{
				if (new Bound2(c.Plines).FarFrom(conv, min))               
					continue;

				foreach (NCSegment s in c.Segments)
				{
					double d = s.Seg.DistTo(conv);
					if (d >= min)
						continue;

					min = d;
					seg = s;
                }
			}

			return seg;
		}
		void SetScene()
		{
			if (mDwgVM == null)
			{
				// NCCode is set last in the initializer, so the ContourVMs its setter builds
				// already see the rotation and the NoTooling flag.
				mDwgVM = new NCDwgVM()
				{
					DwgBound = mSceneBound,
					GeometryRotation = mGeometrtRotation,
					NoTooling = mNoTooling,
					NoMacSheetVisible = mNoMacSheetVisible,
					NCCode = mNCCode
				};

				// A new root view model holds no laser marker or progress overlay, so the old ones must not be reused.
				mLaserPosVM = null;
				mProgressVm = null;
				mDwgVM.OnMouseEvent += (EMouse s) =>
				{
					this.OnMouseEvent?.Invoke(s);
				};
			}

			// The scene is framed by the bound inflated once more.
			Scene = Lux.MakeScene(mDwgVM, mSceneBound.InflatedF(1.1));
		}
		#endregion
	}
}

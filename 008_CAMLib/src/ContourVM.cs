/*
 * Draws one NC contour as a child of the drawing view model, segment by segment, turned about the
 * Z axis by the geometry rotation through GetXfm. Traverse segments are drawn gray, and only while
 * traverse visibility is on. When selection polylines are given and the contour is selected,
 * segments matching one of them get the highlight color. NoTooling switches the base color to
 * green, and the editor flips it as playback moves.
 */
using Flux;
using Flux.API;
using static CAMLib.NCDrawing;
using System.Collections.Generic;
using System.Linq;

namespace CAMLib
{
	internal class ContourVM : IVModel
	{
		bool						mNoTooling;
		NCContour					mContour;
		IEnumerable<Pline>			mPlines;
		double						mGeoRotation;

		public ContourVM(NCContour c, IEnumerable<Pline> plines, double geoRotation, bool noTooling)
		{
			mContour = c;
			mPlines = plines;
			mGeoRotation = geoRotation;

			mNoTooling = noTooling;
		}

		public bool NoTooling { get => mNoTooling; set => mNoTooling = value; }

		public override void Draw()
		{
			base.Draw();

			var segs = mContour.Segments;
			bool iTraverse = Lib.TraverseVisibility;

			Color32 prevColor = mNoTooling ? new Color32(56, 183, 56) : Lib.GetColor(mContour, mPlines);
			Lux.Color = prevColor;

            Color32 traversColor = new Color32(105, 105, 105);
			bool iSelected = mPlines != null && mContour.IsSelected;
			Color32 highlightColor = Lib.IsLORMETORTheme ? new Color32(234, 104, 23) : new Color32(0, 191, 255);
            foreach (NCSegment s in segs)
			{
				Pline pline = s.Seg.GetPline();
				bool bt = s.SegType == ESegmentType.Traverse;
				if(bt && !iTraverse)
				{
					continue;
                }

				// Traverse segments are fully drawn here and return true. For other segments
				// iForceDraw is false, so nothing is drawn and the selection or plain branch below
				// draws them.
				bool flag = Draw(pline, bt, traversColor, false, bt);
				if (!flag)
				{
					if (iSelected)
						Draw(pline, mPlines.Any(x => x.SimilarTo(pline, true) != null), highlightColor, true);
					else
						Lux.DrawPline(pline);
				}
			}

            #region Local Funcitons           
            // Draws in the given color only when iCondition holds, restoring prevColor afterwards.
            // Otherwise it draws with the current color only when iForceDraw is set. Inside,
            // iTraverse is the parameter, not the visibility flag.
            bool Draw(Pline pline, bool iCondition, Color32 color, bool iForceDraw = false, bool iTraverse = false)
			{
				if (!iCondition)
				{
					if (iForceDraw)
					{
						Lux.DrawPline(pline);
					}
					return false;
				}
				else
				{
					Lux.Color = color;
					if (iTraverse)
						Lux.DrawTraverse(pline);
					else
						Lux.DrawPline(pline);
					Lux.Color = prevColor;
					return true;
				}
			}
			#endregion

		}

		public override Matrix3 GetXfm() => Matrix3.Rotation(EAxis.Z, mGeoRotation.D2R());
	}
}

/*
 * Draws the playback path that the editor hands over, above the contours. It uses yellow for a
 * traverse and the contour's color otherwise, draws at Z level 250 and restores the previous level
 * afterwards. The path is rotated about the origin by the geometry rotation inside Draw itself.
 */
using Flux;
using Flux.API;
using static CAMLib.NCDrawing;

namespace CAMLib
{
	internal class ProgressVM : IVModel
	{
		NCContour mContour;
		Pline mPline;
		bool miTraverse;
		double mGeoRotation;

		public ProgressVM(NCContour contour, Pline p, bool iTraverse, double geoRotation)
		{
			mContour = contour;
			mPline = p;
			miTraverse = iTraverse;
			mGeoRotation = geoRotation;
		}

		public NCContour Contour		{ get => mContour;		set => mContour = value; }
		public Pline Pline				{ get => mPline;		set => mPline = value; }
		public bool IsTraverse			{ get => miTraverse;	set => miTraverse = value; }

		public override void Draw()
		{
			base.Draw();

			Lux.Color = miTraverse ? new Color32(255, 255, 0) : Lib.GetColor(mContour, null);
			int prev = Lux.ZLevel;
            Lux.ZLevel = 250;
            Lux.DrawPline(mPline.Xform(Matrix2.Rotation(Point2.Zero, mGeoRotation.D2R())));
            Lux.ZLevel = prev;
        }
	}
}

/*
 * Marks the laser head with an orange billboard "X" drawn at the origin and moved to Pos by its
 * transform.
 */
using Flux;
using Flux.API;
using static CAMLib.NCDrawing;

namespace CAMLib
{
	internal class LaserPosVM : IVModel
	{
		public override void Draw()
		{
			base.Draw();

			Lux.Color = new Color32(251, 142, 39);
			Lux.DrawBillboardText("X", Point3.Zero, 25);
        }

		public Point2 Pos { get; set; }
		public override Matrix3 GetXfm() => Matrix3.Translation(Pos.X, Pos.Y, 0);
	}
}

// Stands in for the Flux Lux renderer (OpenGL scene of view models): keeps the drawing state and view extent; it draws nothing.
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace Flux.API
{
	public enum ELType { SOLID, DASH }
	public enum EDraw { LINES }

	public static class Lux
	{
		public static Color32 Color { get; set; }
		public static float LineWidth { set { } }
		public static ELType LineType { set { } }
		public static int ZLevel { get; set; }
		public static Scene UIScene { get; set; }

		public static void DrawPline(Pline p) { }
		public static void DrawTraverse(Pline p) { }
		public static void FillPline(Pline p, int level) { }
		public static void DrawRectangle(Bound2 b) { }
		public static void Draw(EDraw kind, Point2[] pts) { }
		public static void DrawPointMarkers(IEnumerable<Point2> pts, int shape, int size) { }
		public static void DrawBillboardText(string text, Point3 pos, int size) { }
		public static Scene MakeScene(IVModel root, Bound2 view) => new(view);
		// a blank picture of the scene
		public static Figure RenderToFigure(Scene scene, NPoint2 size) => Figure.Wrap(new() { Width = size.X, Height = size.Y });
		// the GL panel: an empty element here
		public static UIElement CreatePanel() => new Grid();
		// no panel shows the scene, so no pixel belongs to the point
		public static Point2 WorldToPixel(Point2 pt) => Point2.Nil;
	}

	public class Scene
	{
		readonly Bound2 mExtents;

		internal Scene(Bound2 view) => Bound2 = mExtents = view;

		// the visible extent
		public Bound2 Bound2 { get; set; }
		// zooms in by factor (about the centre: there is no panel here to place the pixel)
		public void Zoom(Point2 pixel, double factor) => Bound2 = Bound2.InflatedF(1 / factor);
		public void ZoomExtents(double margin) => Bound2 = mExtents.InflatedF(1 + margin);
	}

	// a view model: a node of the scene that draws itself
	public abstract class IVModel
	{
		public virtual void Draw() { }
		public virtual IVModel GetChildVM(int n) => null;
		public virtual Matrix3 GetXfm() => Matrix3.Identity;
		protected virtual void OnShow() { }
		protected virtual void OnHide() { }
		protected void ChildAdded() { }
		public void Redraw() { }
		public void Removed(IVModel parent) { }
	}
}

// Stands in for Flux's layout editor in the GL view: it keeps the layout, view models and mouse handlers it is given; picking tooling under the mouse is the CAD engine's work and finds nothing.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Flux.API
{
	public static class GLEditor
	{
		public enum EMouseEvent { PreviewLBtnDown, LBtnDown, LBtnUp, MouseMove }
	}

	public class LayoutEditor
	{
		readonly List<IVModel> mVMs = new();
		readonly List<Func<GLEditor.EMouseEvent, bool>> mHandlers = new();

		public LayoutEditor(Layout lyt) => Layout = lyt;

		public Layout Layout { get; }
		public Point2 MousePos2D => GLMouse.Pos2D;

		public void Plugin()
		{
			Lux.UIScene = Lux.MakeScene(null, Layout.Bound);
			GLMouse.Register(OnMouse, EMouse.LeftAllAndMove);
		}
		public void Unplug()
		{
			GLMouse.Unregister(OnMouse);
			Lux.UIScene = null;
		}
		public void AddVM(IVModel vm) => mVMs.Add(vm);
		public void RemoveVM(IVModel vm) => mVMs.Remove(vm);

		public LayInsert GetInsertUnderPt(Point2 pt) => Layout.Inserts.LastOrDefault(i => i.GetBound() is var b && pt.X >= b.XMin && pt.X <= b.XMax && pt.Y >= b.YMin && pt.Y <= b.YMax);
		public (CutStep, LayInsert)? GetPartTooling(Point2 pt) => null;
		public (short, PlineCut)? GetCornerTooling(Point2 pt) => null;
		public object GetLayoutToolingAt(Point2 pt) => null;

		public void RegisterMouseHandler(Func<GLEditor.EMouseEvent, bool> handler) => mHandlers.Add(handler);
		public void UnregisterMouseHandler(Func<GLEditor.EMouseEvent, bool> handler) => mHandlers.Remove(handler);

		// a press goes to the handlers as a preview first; the first handler that takes an event ends it
		void OnMouse(EMouse e)
		{
			var events = e switch
			{
				EMouse.LeftDown => [GLEditor.EMouseEvent.PreviewLBtnDown, GLEditor.EMouseEvent.LBtnDown],
				EMouse.LeftUp => [GLEditor.EMouseEvent.LBtnUp],
				EMouse.Move => new[] { GLEditor.EMouseEvent.MouseMove },
				_ => [],
			};
			foreach (var ev in events)
				mHandlers.ToList().Any(h => h(ev));
		}
	}
}

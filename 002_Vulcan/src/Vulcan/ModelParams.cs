/*
 * Defines drawable view models that render lines, a selection rectangle and support-pin markers,
 * plus a wrapper that groups an entity's cut steps within one insert. Each view model sets its own
 * colour and line style in Draw before drawing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Flux.API;
using PelbeRex;

namespace Vulcan
{
    internal class ApproachVM(Pline line) : IVModel
	{
		public readonly Pline Line = line;

		public override void Draw()
		{
			Lux.Color = CUILib.UILib.Blue;
			Lux.LineWidth = 1.5f;
			Lux.DrawPline(Line);
		}
	}

	internal class RectSelectVM : IVModel
	{
		public Bound2 Bound { get; set; } = Bound2.Empty;

		public override void Draw()
		{
			Lux.Color = CUILib.UILib.Blue;
			Lux.DrawRectangle(Bound);
		}
	}

	internal class SlatVM : IVModel
	{
		public readonly Layout Layout;

		public SlatVM(Layout lyt) 
		{
			Layout = lyt;
		}

		public override void Draw()
		{
			Lux.DrawPointMarkers(GetSupportingPins(), 3, 10);
		}

		private IEnumerable<Point2> GetSupportingPins()
		{
			var bb = ((IStepCollection)Layout).Bound;
			WorkSupportSettings ss = Layout.Settings.Support;

			double xPitch = ss.SlatDistance, yPitch = ss.SupportPinDistance;
			double xoffset = ss.FirstSlatOffset, yoffset = 0;
			// Pitches below 5 yield no pins, which also keeps a zero or negative pitch out of the
			// loops below.
			if (xPitch < 5 || yPitch < 5)
				yield break;

			// This snaps down to the first grid line at or below XMin. With XMin 120, offset 10
			// and pitch 50, (int)(110/50) is 2, so xStart is 110.
			double xStart = (int)(Math.Max(0, bb.XMin - xoffset) / xPitch) * xPitch + xoffset;
			// The small tolerance lets a pin lying exactly on the bound's maximum survive
			// floating-point error in the repeated additions.
			double xMax = bb.XMax + 0.000001;

			double yStart = (int)(Math.Max(0, bb.YMin - yoffset) / yPitch) * yPitch + yoffset;
			double yMax = bb.YMax +0.000001;

			for (double x = xStart; x < xMax; x += xPitch)
			{
				for (double y = yStart; y < yMax; y += yPitch)
					yield return new Point2(x, y);
			}
		}
	}

	internal class SliceLineVM(SliceLine line) : IVModel
	{
		public readonly SliceLine Line = line;

		public override void Draw()
		{
			Lux.Color = CUILib.UILib.Blue;
			Lux.LineWidth = 1.0f;
			Lux.LineType = ELType.DASH;

			Lux.Draw(EDraw.LINES, new[] { Line.Start, Line.End });
		}
	}

	internal class TContour
	{
		public readonly Entity2 Ent;
		public readonly LayInsert Insert;

		public TContour(Entity2 ent, LayInsert insert)
		{
			Ent = ent; Insert = insert;
			// The steps are fetched once, so a later change in the insert's technology is not seen
			// unless CutSteps is reassigned.
			CutSteps = Insert.Tech.GetAllStepsOf(Ent);
		}

		public IEnumerable<CutStep> CutSteps { get; set; }

		public bool IsSelected
		{
			set {
				// There is no getter; setting the value pushes it to every cut step.
				foreach (var step in CutSteps) step.IsSelected = value;
			}
		}

		public override bool Equals(object? obj)
		{
			// Two contours are equal when they share both the entity and the insert, matching the
			// combined hash below.
			return obj is TContour contour &&
				   contour.Ent.Equals(Ent) & contour.Insert.Equals(Insert);
		}

		public override int GetHashCode()
		{
			unchecked
			{
				return Ent.GetHashCode() + 2 * Insert.GetHashCode();
			}
		}
	}
}

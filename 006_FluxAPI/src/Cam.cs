using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Flux.API
{
	[Flags] public enum EDoFlags { PierceAlgorithm = 1 }
	public enum EPierce { Pulsing, Pulseless }
	public enum ECornerTreatment { None, Rounded, Arced, Dwell, Backup }

	// the cut steps of a part or a layout
	public interface IStepCollection
	{
		CutConfig Config { get; }
		Bound2 Bound { get; }
		IEnumerable<CutStep> AllSteps { get; }
		List<CutStep> GetAllStepsOf(Entity2 ent);
		bool HasWirejoints(E2Pline pl);
		void IncreaseWirejoints(E2Pline pl, bool reduce);
		void Scrap(E2Pline pl);
		void Unscrap(E2Pline pl);
		// position: segment index plus the fraction along that segment
		void MoveApproach(TraceCut tc, double position);
		void DoCutTooling(EDoFlags flags);
	}

	// the tooling of a part; computing it is the CAM engine's work, so DoCutTooling leaves the steps as they are
	internal class PartTech : IStepCollection
	{
		internal readonly global::Flux.PartTech Q;

		PartTech(global::Flux.PartTech q) => Q = q;
		internal static PartTech Wrap(global::Flux.PartTech q) => q is null ? null : new PartTech(q);

		public CutConfig Config => CutConfig.Wrap(Q.Config);
		public Bound2 Bound => new(Q.Steps.Select(s => s.Entity).OfType<E2Pline>().Select(e => e.Pline));
		public IEnumerable<CutStep> AllSteps => Q.Steps;
		public List<CutStep> GetAllStepsOf(Entity2 ent) => Q.Of(ent);
		public bool HasWirejoints(E2Pline pl) => Q.Of(pl).Any(s => s.IsWirejointed);
		public void IncreaseWirejoints(E2Pline pl, bool reduce) => Q.IncreaseWirejoints(pl, reduce);
		public void Scrap(E2Pline pl) => Q.Scrap(pl);
		public void Unscrap(E2Pline pl) => Q.Unscrap(pl);
		public void MoveApproach(TraceCut tc, double position) => tc.AppPosition = position;
		public void DoCutTooling(EDoFlags flags) { }
	}

	// a part placed on a layout's sheet
	public class LayInsert
	{
		internal readonly global::Flux.LayInsert Q;

		LayInsert(global::Flux.LayInsert q) => Q = q;
		internal static LayInsert Wrap(global::Flux.LayInsert q) => q is null ? null : new LayInsert(q);

		global::Flux.Part Part => Q.Owner.Parts[Q.Part].Part;
		public IStepCollection Tech => PartTech.Wrap(Part.CutTech);
		public Matrix2 Xfm => Q.Xfm;
		public Bound2 GetBound() => new Bound2(Part.Dwg.Size) * Q.Xfm.ToMatrix3();
		public bool IsSelected { get => Q.Selected; set => Q.Selected = value; }
		public void Translate(Vector2 v) => Move(Matrix2.Translation(v.X, v.Y));
		public void RotateAbout(Point2 centre, double angle) => Move(Matrix2.Rotation(centre, angle));
		public void Remove()
		{
			Q.Owner.Inserts.Remove(Q);
			Q.Owner.Modified = true;
		}
		void Move(Matrix2 m)
		{
			Q.Xfm *= m;
			Q.Owner.Modified = true;
		}

		public override bool Equals(object obj) => obj is LayInsert i && i.Q == Q;
		public override int GetHashCode() => Q.GetHashCode();
	}

	// a part of a layout's part list
	public class NestPart
	{
		public enum ERotationConstraint { None, Rot180, Rot90 }

		internal readonly global::Flux.NestPart Q;

		NestPart(global::Flux.NestPart q) => Q = q;
		internal static NestPart Wrap(global::Flux.NestPart q) => q is null ? null : new NestPart(q);

		public Part Part => Part.Wrap(Q.Part);
	}

	public partial class PartInfo
	{
		internal readonly global::Flux.PartInfo Q;

		PartInfo(global::Flux.PartInfo q) => Q = q;
		internal static PartInfo Wrap(global::Flux.PartInfo q) => q is null ? null : new PartInfo(q);

		public string Name => Q.Name;
		public Size2 FlatSize => Q.FlatSize;
	}

	// the 2D drawing of a part
	public partial class Drawing2
	{
		internal readonly global::Flux.Drawing2 Q;

		internal Drawing2(global::Flux.Drawing2 q) => Q = q;
		internal static Drawing2 Wrap(global::Flux.Drawing2 q) => q is null ? null : new Drawing2(q);

		public Size2 Size => Q.Size;
		public Figure GetThumbnail(int width, int height, Color32 bgrd) => Figure.Wrap(new() { Width = width, Height = height });
	}

	// a rendered picture
	public class Figure
	{
		internal readonly global::Flux.Figure Q;

		Figure(global::Flux.Figure q) => Q = q;
		internal static Figure Wrap(global::Flux.Figure q) => q is null ? null : new Figure(q);

		public BitmapSource Bitmap => BitmapSource.Create(Q.Width, Q.Height, 96, 96, PixelFormats.Pbgra32, null, new byte[Q.Width * Q.Height * 4], Q.Width * 4);
		public void Save(string pngFile)
		{
			var enc = new PngBitmapEncoder();
			enc.Frames.Add(BitmapFrame.Create(Bitmap));
			using var stm = File.Create(pngFile);
			enc.Save(stm);
		}
	}

	// an entity of a drawing; entities are equal when their geometry is
	public abstract class Entity2 { }

	public class E2Pline : Entity2
	{
		public Pline Pline { get; set; }

		public override bool Equals(object obj) => obj is E2Pline e && $"{e.Pline}" == $"{Pline}";
		public override int GetHashCode() => $"{Pline}".GetHashCode();
	}

	// a line cutting the sheet skeleton, across the sheet through Pt: along X when Angle is 0, else along Y
	public class SliceLine
	{
		internal global::Flux.Layout Owner;

		public Point2 Pt { get; set; }
		public double Angle { get; set; }
		public bool FinalCut { get; set; }
		Bound2 Sheet => new(Owner.SheetSize);
		public Point2 Start => Angle == 0 ? new(Sheet.XMin, Pt.Y) : new(Pt.X, Sheet.YMin);
		public Point2 End => Angle == 0 ? new(Sheet.XMax, Pt.Y) : new(Pt.X, Sheet.YMax);
		public void Delete()
		{
			Owner.Tech.Steps.RemoveAll(s => s is SliceCut sc && sc.Line == this);
			Owner.Modified = true;
		}
	}

	// technology on a contour; the tooling editor sets the properties of the subclasses by name
	public abstract class CutStep
	{
		internal global::Flux.CutConfig Cfg;

		public CutConfig Config => CutConfig.Wrap(Cfg);
		public Entity2 Entity { get; set; }
		public bool IsSelected { set => Selected = value; }
		internal bool Selected;
		public int Wirejoints { get; set; }
		public bool IsWirejointed => Wirejoints > 0;
	}

	// a cut along a polyline, with the treatment of its corners
	public abstract class PlineCut : CutStep
	{
		public struct CornerData
		{
			public short Node { get; set; }
			public ECornerTreatment Treatment { get; set; }
			public float Param { get; set; }
		}

		// what the tooling chose for each corner; an overrule replaces it at its node
		public List<CornerData> AutoCorners { get; set; } = new();
		public List<CornerData> CornerOverrules { get; set; } = new();
		public IEnumerable<CornerData> Corners => AutoCorners.Where(c => !CornerOverrules.Any(o => o.Node == c.Node)).Concat(CornerOverrules).OrderBy(c => c.Node);
		public void OverrideCornerTreatment(CornerData c)
		{
			RemoveCornerTreatmentOverride(c.Node);
			CornerOverrules.Add(c);
		}
		public void RemoveCornerTreatmentOverride(short node) => CornerOverrules.RemoveAll(o => o.Node == node);

		public bool Reversed { get; set; }
		// cuts the contour the other way
		public void Flip(bool b) => Reversed = !Reversed;
	}

	public class TraceCut : PlineCut
	{
		public EPierce Pierce { get; set; }
		public LaserCondition CutCondition { get; set; }
		public float AppLength { get; set; }
		public float AppRadius { get; set; }
		public float AppAngle { get; set; }
		public float WirejointWidth { get; set; }
		public bool? EndJoint { get; set; }
		public Pline AppPline { get; set; }
		// where the approach meets the contour: segment index plus fraction
		public double AppPosition { get; set; }
		public E2Pline EntityPline => Entity as E2Pline;
	}

	public class StitchCut : PlineCut
	{
		public LaserCondition CutCondition { get; set; }
	}

	public class ScrapCut : CutStep
	{
		public LaserCondition CutCondition { get; set; }
		public float AppLength { get; set; }
		public float GridSize { get; set; }
	}

	public class PointCut : CutStep
	{
		public EPierce Pierce { get; set; }
	}

	public class LaserPathCut : CutStep
	{
		public LaserCondition CutCondition { get; set; }
	}

	public class SliceCut : CutStep
	{
		public SliceLine Line { get; set; }
	}
}

/*
 * Thin public wrappers over the engine objects of the Flux namespace for bending and loading. Each
 * wrapper keeps its engine object in a readonly field Q and reads through it on every access, so
 * values follow the engine rather than a snapshot. Most types pair a private constructor with an
 * internal Wrap that turns a null engine object into a null wrapper. BackGaugeDef, BendCAMSettings
 * and the nested CenteringInfo only have an internal constructor, which wraps whatever it is
 * given.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Flux.API
{
	public enum EGapFlags { ADAPT, KEEP2D, KEEP3D, APPSETTING }
	public enum EBendCalc { Default, KFactor }
	public enum ESaveFX { Default }

	public partial class Part
	{
		/// <summary>
		/// Powers of two, so they combine: an engine value of 9 reads as GAPAdapt | GAPAdjusted.
		/// </summary>
		[Flags] public enum EFlags { GAPAdapt = 1, GAPKeep2D = 2, GAPKeep3D = 4, GAPAdjusted = 8 }

		/// <summary>
		/// A plain numeric cast, so bits of the engine's value that have no name here still come
		/// through.
		/// </summary>
		public EFlags Flags => (EFlags)Q.Flags;
		internal global::Flux.BendTech BendTech => Q.BendTech;
		public FoldTech FoldTech => FoldTech.Wrap(Q.FoldTech);

		// a part file (.fx)
		public static Part LoadFX(Stream stm) => Wrap(global::Flux.Part.LoadFX(stm));
		public void SaveFX(string file, ESaveFX flags) => Q.SaveFX(file);
	}

	public partial class PartInfo
	{
		public string FileName => Q.FileName;
		public Material Matl => Material.Wrap(Q.Material);
		public string MatlName => Q.MatlName;
		public Guid Guid => Q.Guid;
	}

	public class FoldTech
	{
		internal readonly global::Flux.FoldTech Q;

		FoldTech(global::Flux.FoldTech q) => Q = q;
		internal static FoldTech Wrap(global::Flux.FoldTech q) => q is null ? null : new FoldTech(q);

		/// <summary>
		/// Built with new rather than through a Wrap, so this is never null, and each read makes a
		/// fresh wrapper.
		/// </summary>
		public CenteringInfo Centering => new(Q.Centering);

		public class CenteringInfo
		{
			internal readonly global::Flux.FoldTech.CenteringInfo Q;

			internal CenteringInfo(global::Flux.FoldTech.CenteringInfo q) => Q = q;

			/// <summary>
			/// Lazy: the engine's stacks are enumerated again each time this sequence is walked,
			/// and a null stack becomes a null entry.
			/// </summary>
			public IEnumerable<KB40Memo> KB40Stacks => Q.KB40Stacks.Select(KB40Memo.Wrap);
		}
	}

	// a stack of the KB40 loading device
	public class KB40Memo
	{
		internal readonly global::Flux.KB40Memo Q;

		KB40Memo(global::Flux.KB40Memo q) => Q = q;
		internal static KB40Memo Wrap(global::Flux.KB40Memo q) => q is null ? null : new KB40Memo(q);

		public double BoostTheta => Q.BoostTheta;
		public Drawing2 HeadDrawing => new(Q.HeadDrawing);
	}

	public class BToolList
	{
		internal readonly global::Flux.BToolList Q;

		BToolList(global::Flux.BToolList q) => Q = q;
		internal static BToolList Wrap(global::Flux.BToolList q) => q is null ? null : new BToolList(q);
	}

	public class BToolLibrary
	{
		internal readonly global::Flux.BToolLibrary Q;

		BToolLibrary(global::Flux.BToolLibrary q) => Q = q;
		internal static BToolLibrary Wrap(global::Flux.BToolLibrary q) => q is null ? null : new BToolLibrary(q);
	}

	public class SSTableConfig
	{
		internal readonly global::Flux.SSTableConfig Q;

		SSTableConfig(global::Flux.SSTableConfig q) => Q = q;
		internal static SSTableConfig Wrap(global::Flux.SSTableConfig q) => q is null ? null : new SSTableConfig(q);
	}

	public class Mechanism
	{
		internal readonly global::Flux.Mechanism Q;

		Mechanism(global::Flux.Mechanism q) => Q = q;
		internal static Mechanism Wrap(global::Flux.Mechanism q) => q is null ? null : new Mechanism(q);
	}

	public class BackGaugeDef
	{
		internal readonly global::Flux.BackGauge Q;

		internal BackGaugeDef(global::Flux.BackGauge q) => Q = q;
	}

	public class BendCAMSettings
	{
		internal readonly global::Flux.BendCAMSettings Q;

		internal BendCAMSettings(global::Flux.BendCAMSettings q) => Q = q;
	}
}

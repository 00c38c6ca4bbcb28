/*
 * Mutable settings trees for cutting, DXF import and sheet handling, made of plain classes with
 * public get/set properties and no behaviour. Every nested settings object and every array starts
 * as a new instance or an empty array. A fresh tree can therefore be walked property by property,
 * for instance by reflection, without meeting a null. FinishRule is the exception: its properties
 * are init-only, so a rule is changed by building a replacement rather than by editing it in
 * place.
 */
namespace Flux.API
{
	// what is done with a part after it is cut
	public enum EAfterCut { None }
	/// <summary>
	/// Only None is defined, so ContFlags holds 0 unless some other value is cast in.
	/// </summary>
	[System.Flags] public enum EContourFlags { None = 0 }
	public enum EVaporization { ON, CONTACT, FIRST_PASS, OFF }
	// rolling direction of the sheet
	public enum EGrain { None, X, Y }

	// a finishing rule of the CAM settings (edited as a table row)
	public class FinishRule
	{
		/// <summary>
		/// Leaves Action at None, the value 0; the init-only properties can still be set in an
		/// object initializer.
		/// </summary>
		public FinishRule() { }
		public FinishRule(EAfterCut action) => Action = action;

		public EAfterCut Action { get; init; }
		public EContourFlags ContFlags { get; init; }
		public bool Disabled { get; init; }
		public Size2 Size { get; init; }
	}

	// CAM settings of a machine (and of a layout); the settings editor edits them by reflection
	public class CutCAMSettings
	{
		/// <summary>
		/// Starts as an empty array rather than null.
		/// </summary>
		public FinishRule[] FinishRules { get; set; } = [];
		public double WirejointWidth { get; set; }
		public double MaxDipIntoSlats { get; set; }
		public int MaxMicrojoints { get; set; }
		public int ElemSortStart { get; set; }
		public int ElemSortDirection { get; set; }
		/// <summary>
		/// Each CutCAMSettings gets its own Laser, Layout and View objects at construction, so two
		/// settings trees built with new share none of them.
		/// </summary>
		public LaserCAMSettings Laser { get; set; } = new();
		public LayoutCAMSettings Layout { get; set; } = new();
		public ViewSettings View { get; set; } = new();
	}

	public class LaserCAMSettings
	{
		public int ChooseCCBy { get; set; }
		public int OpenPlineProcess { get; set; }
		public bool BackCutOpenPlines { get; set; }
		public double StitchCutDist { get; set; }
		public bool ApproachOverCenter { get; set; }
		public double CornerRoundingTolerance { get; set; }
		public double MaxLoopingExtension { get; set; }
		public double ScrapGridSize { get; set; }
		public double ScrapGridAppLength { get; set; }
		public EVaporization Vaporize { get; set; }
		public LaserSeqSettings Sequence { get; set; } = new();
	}

	public class LaserSeqSettings
	{
		public int LaserProcessSeq { get; set; }
		public int LaserSeq { get; set; }
		public bool PrePiercePartwise { get; set; }
		public bool MovePiercePts { get; set; }
		public bool MovePiercePtsForTipping { get; set; }
		public bool MicrojointNestedHoles { get; set; }
		public double RouteSmallHoleThreshold { get; set; }
		public double OvershootHeight { get; set; }
		public bool RouteAroundHoles { get; set; }
		public double RouteAllowance { get; set; }
		public double RouteMaxPenalty { get; set; }
		public double RouteAllowanceTipping { get; set; }
		public double MaxHeadDownTraverseDist { get; set; }
		public bool CutWithSingleHead { get; set; }
	}

	public class LayoutCAMSettings
	{
		/// <summary>
		/// This is a separate NestSettings from LayoutSettings.Nest. A PartGap set on one leaves
		/// the other unchanged unless both properties are pointed at the same object.
		/// </summary>
		public NestSettings Nest { get; set; } = new();
	}

	public class NestSettings
	{
		public float PartGap { get; set; }
	}

	public class ViewSettings
	{
		public bool ShowSequenceLines { get; set; }
	}

	// DXF import settings
	public class IOSettings
	{
		public int DXFUnit { get; set; }
		public double StitchThreshold { get; set; }
		public double MaxThickness { get; set; }
		public bool IgnoreLayers { get; set; }
		public bool ExplodeBlock2D { get; set; }
		public bool DXFWhiteToBlack { get; set; }
		public bool DarkenColors { get; set; }
		public double DXFInteriorAngle { get; set; }
		public bool SplineConvert { get; set; }
		/// <summary>
		/// Both layer lists default to empty arrays, so a loop over them needs no null check until
		/// a setter assigns null.
		/// </summary>
		public string[] AuxilaryLayerNames { get; set; } = [];
		public string[] MarkLayerNames { get; set; } = [];
	}

	// sheet settings of a machine (and of a layout)
	public class LayoutSettings
	{
		public WorkSupportSettings Support { get; set; } = new();
		public SkeletonSettings Skeleton { get; set; } = new();
		public NestSettings Nest { get; set; } = new();
	}

	/// <summary>
	/// All six values start at 0, and no member here enforces a range or a sign.
	/// </summary>
	public class WorkSupportSettings
	{
		public double SlatDistance { get; set; }
		public double FirstSlatOffset { get; set; }
		public double SupportPinDistance { get; set; }
		public double ShtLoadErrorX { get; set; }
		public double ShtLoadErrorY { get; set; }
		public double ShtLoadErrorAng { get; set; }
	}

	public class SkeletonSettings
	{
		public bool SliceSheet { get; set; }
		public double SliceSheetXSpacing { get; set; }
		public double SliceSheetYSpacing { get; set; }
		public bool CreateRemnantSheet { get; set; }
		public bool MarkRemainderSheet { get; set; }
		public double MinRemnantSheetWidth { get; set; }
		public double FinalCutXOffset { get; set; }
		public bool SliceAtEnd { get; set; }
		public double SliceJointGapSheet { get; set; }
		public double SliceJointGapPart { get; set; }
		public double SlicePierceDistFromPart { get; set; }
		public double SliceMeasureDist { get; set; }
		public double SliceOvertravel { get; set; }
	}
}

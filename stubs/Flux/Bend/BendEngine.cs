// Stands in for the Flux engine's bending side (bend/fold machines, bend and fold technology, simulation states, tooling, Boost jobs, TSO batches): the data is kept as curl text; simulation, tooling and NC output are not computed.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Flux.API;

namespace Sheaf
{
	public enum EBendCalc { Default, KFactor }
	public enum ESurface { None }
}

namespace Flux
{
	public enum EUnit { MM, Inch }
	public enum EBValency { None }
	public enum EBendCell { None }
	[Flags] public enum EBStatus : long { DieOverload = 1L << 1, PunchOverload = 1L << 2, MachineOverload = 1L << 3, ACBNoRef = 1L << 10 }
	[Flags] public enum EBCStatus : long { PayloadExceeded = 1L << 0 }
	[Flags] public enum EFStatus : long { }
	[Flags] internal enum EDoFlags { Boost = 1, GAPKeep2D = 2, GAPKeep3D = 4, GAPAdapt = 8 }
	internal enum EResult { OK, BadGeometry, NoLicense, NoMCLicense, PartTooThin, PartTooThick, PartTooSmall, PartTooBig }

	internal class Env { internal ELanguage Language; }

	internal static partial class FX
	{
		internal static Env Env { get; } = new();
		internal static EUnit DefaultUnit => EUnit.MM;
		internal static void SetLanguage(ELanguage language, bool b) => Env.Language = language;

		// a part file (.fx) holds the part as curl text
		internal static Part LoadPart(string file, Part.EFXLoadFlags flags, Dictionary<string, object> args)
		{
			using var stm = File.OpenRead(file);
			var part = Part.LoadFX(stm);
			part.Info.FileName = file;
			return part;
		}
		internal static Part TryLoadPart(string file)
		{
			try { return LoadPart(file, Part.EFXLoadFlags.All, null); }
			catch { return null; }
		}
	}

	internal static partial class Hub
	{
		static EUnit sUnit;
		internal static EUnit GetUIUnit() => sUnit;
		internal static void SetUIUnit(EUnit unit) => sUnit = unit;
	}

	public static partial class BA
	{
		internal static string BoostCmd { get; set; }
		internal static void DeleteFile(string file) => File.Delete(file);
	}

	internal partial class Part
	{
		[Flags] internal enum EFlags { GAPAdapt = 1, GAPKeep2D = 2, GAPKeep3D = 4, GAPAdjusted = 8 }
		[Flags] internal enum EFXLoadFlags { All = -1 }

		public FoldTech FoldTech;
		public EFlags Flags;
		public PartSettings Settings = new();
		public Mesh3[] BoostMeshes;

		internal string MatlName { get => Info.MatlName; set => Info.MatlName = value; }

		internal static Part LoadFX(Stream stm)
		{
			var part = (Part)AuCurl.Load(stm);
			if (part.BendTech != null)
				part.BendTech.Owner = part;
			if (part.FoldTech != null)
				part.FoldTech.Owner = part;
			return part;
		}
		internal void SaveFX(string file) => AuCurl.Save(this, file);

		// unfolding to a 3D model is the CAD engine's work: the part gets an empty model
		internal EResult DoSwitchTo3D(int flags)
		{
			Model = new();
			return EResult.OK;
		}
		// folding technology on the machine, with no fold sequence computed
		internal EResult DoSwitchToFolding(EDoFlags flags, FoldMachine fmc)
		{
			FoldTech = new() { MachineId = fmc.Id, Owner = this };
			return EResult.OK;
		}
	}
	internal partial class PartInfo
	{
		public Dictionary<string, string> Dict = new();
		public Material Material = new();
		public string MatlName = "", Comments = "";
		public Guid Guid;
		public int ProgNo;
		public EUnit Unit, BoostUnit;
		public ELanguage BoostLanguage;
	}
	internal class PartSettings { public BendSettings Bend = new(); }
	internal class BendSettings { public Sheaf.EBendCalc BendCalc; }
	internal class Mesh3 { }

	internal partial class Material
	{
		public int BendAlias;
		public float Tensile, Density;
	}

	internal partial class Drawing2
	{
		public List<Pline> OuterPlines = new();
		public object FormInfos;
		internal Bound2 Bound => new(OuterPlines);
	}

	internal partial class Model3
	{
		// the Boost summary (.out) of the model: the stand-in writes it empty
		internal void GenOutFileForBoost(string file) => File.WriteAllText(file, "");
	}

	// polygon booleans are the CAD engine's work: the outlines are handed back as they are
	internal static class PlineBoolean
	{
		internal enum EOp { Union }
		internal static IEnumerable<Pline> DoOperation(EOp op, IEnumerable<Pline> plines) => plines;
	}

	public partial class Machine
	{
		// the machine's NC licence is on the engine's dongle, which is not here
		internal bool IsNCAllowed => false;
	}

	internal partial class MCIndex
	{
		internal static IEnumerable<MCIndex> Installed => Machine.Installed;
	}

	// a folding machine
	internal class FoldMachine : Machine
	{
		internal FoldMachine(string id) : base(id) { }
		internal static FoldMachine Get(string id) => Machine.Get(id) as FoldMachine;
	}

	// a press brake; its data is kept in machine.curl
	public partial class BendMachine : Machine
	{
		internal enum ESATModel { Base, I, Beam }

		public string NCName, BGSystem = "";
		public Dictionary<string, string> Extra, MaterialMap, ToolMap;
		public BackGauge[] Gauges = [];
		public bool HasSSTable, BGXManual, BGY1NearY2, BGYTogether, BGZTogether, CanBendFast, HasACBClassic, HasACBLaser, HasACBWireless, HasAnyCMFuncs,
			HasBendAidLeft, HasBendAidRight, HasBendGuard, HasHemTable, HasPilzSafety, HasSwivelHemUnit, HasSwivelToolUnit, IsTrumpf, UseProgramNo;
		internal BendCAMSettings Settings = new();
		internal IBendCalc BendCalc = new TBSBendCalc();
		internal SSTableConfig SSConfig;
		internal BToolList Inventory;
		internal BToolLibrary[] ToolSystems = [];
		public double NCXCenter, ClosedHeight, OpenHeight, TableLength, Tonnage;
		public float MinTonnageFactor;
		public EBValency[] DieValency = [], PunchValency = [];
		public BendAidDef[] BendAids = [];
		public int BGCount;
		public EBendCell ECell;

		BendMachine() { }

		internal static BendMachine Load(string id)
		{
			var file = Dir(id) + "/machine.curl";
			var m = File.Exists(file) ? (BendMachine)AuCurl.Load(file) : new BendMachine();
			m.Init(id);
			return m;
		}
		internal void SaveSettings() => AuCurl.Save(this, Dir(Id) + "/machine.curl");

		internal static BendMachine Default { get; set; }
		internal static BendMachine Get(string id) => Machine.Get(id) as BendMachine;

		internal int IdN => int.TryParse(Id, out int n) ? n : 0;
		// text of a file of the machine's data folder ("" when there is none)
		internal string GetMCDataText(string file) => File.Exists(Dir(Id) + "/" + file) ? File.ReadAllText(Dir(Id) + "/" + file) : "";
		internal string GetSATModel(ESATModel model) => GetMCDataText(model + ".sat");
		// whether a tool fits the machine is the tooling's work
		internal bool CanUse(BTool tool) => tool != null;
		// rendering is the CAD engine's work: a blank picture of the size asked for
		internal Figure GetThumbnail(int cx, int cy, bool antialias, uint bgrd) => new() { Width = cx, Height = cy };
	}
	public class BackGauge
	{
		public double GapToNext;
		public Bound3 Stroke;
	}
	internal class BendCAMSettings { }
	internal class SSTableConfig { }
	internal class BToolList { }
	internal class BToolLibrary { }
	internal class Mechanism { }

	// copies the machine's files into a folder
	internal class ExportBendMC(int idN)
	{
		internal void ExportTo(string folder) => API.Machine.Wrap(Machine.Get(idN.ToString())).GetConfig(folder);
	}

	internal readonly struct Vector3(double x, double y, double z)
	{
		readonly double X = x, Y = y, Z = z;
		public static Bound3 operator +(Bound3 b, Vector3 v) => new() { XMin = b.XMin + v.X, YMin = b.YMin + v.Y, ZMin = b.ZMin + v.Z, XMax = b.XMax + v.X, YMax = b.YMax + v.Y, ZMax = b.ZMax + v.Z };
	}
	internal static class Geo
	{
		internal static Vector3 V3(double x, double y, double z) => new(x, y, z);
	}

	// a bend aid (sheet follower) of the machine
	public class BendAidDef
	{
		public API.BendAidDef.EKind Kind;
		public bool AdvancedControl, CanChangeForwardSpeed, CanStopAtReturn;
		public API.DRange DieHeight, DieV, XExtent;
		public float MaxAngle, Payload, Speed;
		public Bound2 Table;

		public override string ToString() => Kind.ToString();
		// the bend aid's kinematics are the simulation's work
		internal Mechanism LoadMech(int index, double dz) => new();
		internal Mechanism LoadMech(int index, double dy, double dzCarriage) => new();
	}

	// set-up of a B23 bend cell from its machine (XML) and tool (JSON) files: the cell's own work, not done here
	public class B23Init
	{
		internal IEnumerable<BToolList> Inventory => [];
		internal void Exec() { }
		internal int InitializeMachine(string xmlFile, string testDir) => 0;
		internal B23Init InitializeTools(string jsonFile) => this;
	}

	// bend calculation (force, deduction, tool choice) is the CAD engine's work: no values are computed
	public enum EBendKind { Air }
	internal struct BendStaples
	{
		public float Force, Deduction, BendStroke, SpringbackD, ActualRadius;
		public bool Custom, DINFormula;
	}
	public record Workpiece
	{
		internal Workpiece(Material material, string matlName, Guid partGuid, double thickness) { }
	}
	public record ToolSet(double BendLen, double BendAngle, double PunchR, double PunchA, double DieV, double DieR, double DieA, double TransA, double TractrixR);
	internal interface IBendCalc
	{
		double GetBendRadiusFactor(double thickness, double interiorAngle) => 0;
		BendStaples GetBendStaples(Workpiece workpiece, ToolSet toolSet, EBendKind kind) => new();
		void GetDieVRange(double thickness, out int min, out int max) => min = max = 0;
		double SuggestDieWidth(double thickness, double radius, double interiorAngle) => 0;
		double SuggestPunchRadius(double thickness) => 0;
	}
	internal class TBSBendCalc : IBendCalc { }

	// technology of a part: the outputs it generates
	internal class Tech
	{
		public string MachineId;
		public List<ProgOutput> Outputs = new();
		public TechSettings Settings = new();
		public int ErrorCount;
		internal Part Owner;

		// the NC post-processor is the CAD engine's work: each output is written empty into its destination folder
		protected void GenOutputs(Func<ProgOutput, bool> filter, string codeDir, string repDir)
		{
			foreach (var o in Outputs.Where(filter))
			{
				o.OutputFile = Path.Combine(o.Kind == ProgOutput.EKind.Report ? repDir : codeDir, Path.GetFileName(o.OutputFile));
				File.WriteAllText(o.OutputFile, "");
			}
		}
	}
	internal class TechSettings { public OutputSettings Outputs = new(); }
	internal class OutputSettings { public string BendCodeDestination, BendRepDestination, FoldCodeDestination, FoldRepDestination; }
	internal class ProgOutput
	{
		internal enum EKind { BendNC, FoldNC, RobotNC, LaserNC, ExtraNC, Report, FX, OUT }
		public EKind Kind;
		public string OutputFile;
	}

	internal partial class BendTech : Tech
	{
		public List<BendOp> Stages = new();
		public BendCell Cell = new();
		public bool OverbendBNC, ReadyForTSO;

		internal BendMachine BMachine => BendMachine.Get(MachineId);
		internal void GenAllOutputs(bool b) => GenOutputs(o => true, Settings.Outputs.BendCodeDestination, Settings.Outputs.BendRepDestination);

		// bend technology for the part on the machine, with no bend sequence computed
		internal static int Make(Part part, BendMachine machine, int flags)
		{
			part.BendTech = new() { MachineId = machine.Id, Owner = part };
			return 0;
		}
	}
	internal class BendCell
	{
		public double PartWeight, Payload;
		public Gripper Gripper = new();
	}
	internal class Gripper { public double Weight; }

	internal interface ISimStage { string Name { get; } }
	internal interface IBSimStage
	{
		EBStatus State { get; }
		EBCStatus CState { get; }
	}
	// a bend of the bend sequence, with the states the simulation gave it
	internal class BendOp : IBSimStage, ISimStage
	{
		public string Name { get; set; }
		public EBStatus State { get; set; }
		public EBCStatus CState { get; set; }
		public ACBInfo ACB = new();
		public float LinearForce;
		public double MCLoadFactor;
		public BTool UsedDie, UsedPunch;
		public override string ToString() => Name;
	}
	internal class ACBInfo { public int RefBend; }
	internal partial class BTool { public float MaxLoad; }
	// the simulation's error texts of bend and cell states (none here: the states' own names are used)
	internal static class BSimCell
	{
		internal static Dictionary<EBStatus, int> ErrId { get; } = new();
		internal static Dictionary<EBCStatus, int> CErrId { get; } = new();
	}
	// choosing tools is the CAD engine's work
	internal static class BendTooler
	{
		internal static void Process(BendTech tech, EDoFlags flags, object a, object b) { }
	}

	internal class FoldTech : Tech
	{
		internal class CenteringInfo { public List<KB40Memo> KB40Stacks = new(); }

		public List<FoldOp> Ops = new();
		public CenteringInfo Centering = new();

		internal FoldMachine FMachine => FoldMachine.Get(MachineId);
		internal void GenAllOutputs(Func<ProgOutput, bool> filter) => GenOutputs(filter, Settings.Outputs.FoldCodeDestination, Settings.Outputs.FoldRepDestination);
	}
	internal class FSimStage { public EFStatus State; }
	internal class FoldOp : FSimStage
	{
		public int SeqNo;
		public bool IsSkipped;
	}
	// a stack of KB40 loading-device segments and the part angle it picks the part at
	internal class KB40Memo
	{
		public KB40Pallet.Data.EFlags Flags;
		public double BoostTheta;
		public Drawing2 HeadDrawing;
	}
	internal static class KB40Pallet
	{
		internal static class Data
		{
			[Flags] internal enum EFlags { SegmentIsHead = 1, SegmentIsCentral = 2, SegmentIsFoot = 4 }
		}
	}

	public static class FBoost
	{
		public enum E { Other, FileMissing, CantLoadPart, BadGeometry, CantSwitchTo3D, CantSwitchToBending, BadWorkplace, NoLicense, NoMCLicense, PartTooThin, PartTooThick, PartTooSmall, PartTooBig, BendSkipped, DifferentMachines, NotReadyForTSO }

		// form meshes are CAD geometry: none are read
		internal static Dictionary<string, Mesh3> LoadBoostMeshes(string file, double thickness) => new();
		// applying JUPIDU angle corrections is the bend simulation's work, not done here (null = done)
		internal static E? UpdateJupidu(string file, string jupiduFile, string newFile, bool console) => FX.TryLoadPart(file) is null ? E.CantLoadPart : E.Other;
	}

	internal partial class TSOBatch
	{
		internal class BatchSettings { public bool CopyPartsToInput; }
		public BatchSettings Settings { get; } = new();

		internal void AddPart(Part part) => Data.Add(new() { Part = part, OriginalFile = part.Info.FileName });
		// the tool set-up optimisation is the CAD engine's work: the parts keep their own set-ups
		internal void Optimize() => Setups = Data.SelectMany(d => d.Part.BendTech.Setups).ToArray();
		// the batch file; the engine takes Windows paths
		internal void SaveResults(Action<int> progress) => AuCurl.Save(Data.Select(d => d.OriginalFile).ToList(), Filename.Replace('\\', '/'));
	}
}

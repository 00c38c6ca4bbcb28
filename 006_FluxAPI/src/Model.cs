/*
 * Public entry points for start-up, config reload, cut machines and their settings, cutting
 * configs, layouts, parts and materials. Each class wraps an engine object in Q (CutMachine also
 * in Q2), and most offer a Wrap that maps a null engine object to null, so lookups that find
 * nothing yield null. Reads go through to the engine on every access, with fresh wrappers each
 * time. Layout implements IStepCollection: it reads steps from the engine layout's AllSteps and
 * sends wirejoint and scrap edits to its Tech.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Sheaf;

namespace Flux.API
{
	public enum ELib { FLUX_API_LASER, Vulcan }

	// API library start-up
	public static class Library
	{
		public static void Init(ELib lib) { }
		public static void LoadMetadata(Stream stm) => FX.LoadMetadata(stm);
	}

	// the engine's configuration (machines, materials, ...)
	public static class Settings
	{
		public static void RefreshConfig() => FX.ReloadConfig();
	}

	public class APIException : Exception
	{
		public APIException(string message) : base(message) { }
	}

	public class CutMachine : Machine
	{
		/// <summary>
		/// Holds the same engine object that is passed to the base class, kept typed as a cut
		/// machine for the members below.
		/// </summary>
		internal readonly global::Flux.CutMachine Q2;

		internal CutMachine(global::Flux.CutMachine q) : base(q) => Q2 = q;
		internal static CutMachine Wrap(global::Flux.CutMachine q) => q is null ? null : new CutMachine(q);

		// null when no such machine is installed (or it is no cut machine)
		public static CutMachine Get(int id) => Wrap(global::Flux.Machine.Get(id.ToString()) as global::Flux.CutMachine);

		/// <summary>
		/// Makes a new wrapper on each read; the result is null when the engine machine has no
		/// laser database.
		/// </summary>
		public LaserDB LaserDB => LaserDB.Wrap(Q2.LaserDB);
		public CutCAMSettings SettingsCAM => Q2.SettingsCAM;
		public IOSettings SettingsIO => Q2.SettingsIO;
		public LayoutSettings SettingsLayout => Q2.SettingsLayout;
		public void SaveSettings() => Q2.SaveSettings();
		// replaces the machine's laser database with the pages of a Vulcan laser database (LaserMaster.config)
		public void ImportVulcanLaserDB(string file) => global::Flux.LaserDBExchange.ImportVulcanLaserDB(Id, file);
	}

	// an entry of the machine catalogue
	public class MCIndex
	{
		internal readonly global::Flux.MCIndex Q;

		MCIndex(global::Flux.MCIndex q) => Q = q;
		internal static MCIndex Wrap(global::Flux.MCIndex q) => q is null ? null : new MCIndex(q);

		/// <summary>
		/// Ids are text. CutMachine.Get looks a machine up by the decimal text of its int argument,
		/// so 7 is sought as "7".
		/// </summary>
		public string Id => Q.Id;
		public string NCName => Q.NCName;
	}

	public class CutConfig
	{
		internal readonly global::Flux.CutConfig Q;

		CutConfig(global::Flux.CutConfig q) => Q = q;
		internal static CutConfig Wrap(global::Flux.CutConfig q) => q is null ? null : new CutConfig(q);

		/// <summary>
		/// Machine.Wrap's result is cast, so a wrapper that is not a CutMachine throws
		/// InvalidCastException, while null passes through as null.
		/// </summary>
		public CutMachine Machine => (CutMachine)API.Machine.Wrap(Q.Machine);
		public LaserDBPage LaserPage
		{
			// Only the page Id is stored. Each read scans the machine's pages for it and gives
			// null when there is no machine or no matching page.
			get => Machine?.LaserDB.Pages.FirstOrDefault(p => p.Id == Q.LaserPage);
			// Assigning null stores 0, so a later read finds a page only if one has Id 0.
			set => Q.LaserPage = value?.Id ?? 0;
		}
		public string Material => Q.Material;
		/// <summary>
		/// Reads the same engine field as Material, but can also be written.
		/// </summary>
		public string MaterialName { get => Q.Material; set => Q.Material = value; }
		public float Thickness { get => Q.Thickness; set => Q.Thickness = value; }
		public EFilm Film { get => Q.Film; set => Q.Film = value; }
		public ETreatment SurfaceTreatment { get => Q.SurfaceTreatment; set => Q.SurfaceTreatment = value; }
	}

	public class Layout : IStepCollection
	{
		internal readonly global::Flux.Layout Q;

		Layout(global::Flux.Layout q) => Q = q;
		internal static Layout Wrap(global::Flux.Layout q) => q is null ? null : new Layout(q);
		// a new layout for the machine, starting from its CAM and sheet settings
		public Layout(CutMachine machine) : this(global::Flux.Layout.New(machine.Q2)) { }

		public static Layout Load(Stream stm) => Wrap(global::Flux.Layout.Load(stm));
		public void Save(Stream stm) => Q.Save(stm);
		/// <summary>
		/// File.Create makes Filename or truncates it, and the using declaration closes the stream
		/// after the write.
		/// </summary>
		public void Save()
		{
			using var stm = File.Create(Filename);
			Save(stm);
		}

		public string Filename { get => Q.Filename; set => Q.Filename = value; }
		/// <summary>
		/// Without a stored name, this falls back to the file name without its extension, e.g.
		/// sheet12 for sheet12.dat. It gives null when Filename is null as well.
		/// </summary>
		public string Name { get => Q.Name ?? Path.GetFileNameWithoutExtension(Filename); set => Q.Name = value; }
		public string MatlName => Q.Config.Material;
		public CutConfig Config => CutConfig.Wrap(Q.Config);
		/// <summary>
		/// Both setters flag the layout as modified, even when the value is unchanged.
		/// </summary>
		public Size2 SheetSize { get => Q.SheetSize; set { Q.SheetSize = value; Q.Modified = true; } }
		public Margin2 SheetMargin { get => Q.SheetMargin; set { Q.SheetMargin = value; Q.Modified = true; } }
		public CutCAMSettings SettingsCAM => Q.SettingsCAM;
		public LayoutSettings Settings => Q.Settings;
		/// <summary>
		/// Lazy and live: each enumeration wraps the engine's current inserts again. LayInsert
		/// equality compares engine objects, so wrappers from different passes still match.
		/// </summary>
		public IEnumerable<LayInsert> Inserts => Q.Inserts.Select(LayInsert.Wrap);
		/// <summary>
		/// Returns a new list on each read, so adding to or removing from it leaves the layout's
		/// own list as it was.
		/// </summary>
		public List<NestPart> Parts => Q.Parts.Select(NestPart.Wrap).ToList();
		// the sheet
		public Bound2 Bound => new(Q.SheetSize);
		/// <summary>
		/// Keeps only inserts lying wholly inside b, edges included, judged by each insert's
		/// transformed drawing-size box. With b = (0,0,100,100), an insert spanning X from 90 to
		/// 110 is left out.
		/// </summary>
		public IEnumerable<LayInsert> GetInsertsUnderBound(Bound2 b) => Inserts.Where(i => i.GetBound() is var ib && ib.XMin >= b.XMin && ib.YMin >= b.YMin && ib.XMax <= b.XMax && ib.YMax <= b.YMax);
		public void AddParts(string[] files) => Q.AddParts(files);
		public void Renest() => Q.Renest();
		public bool Modified => Q.IsModified;
		// parts share cut lines only when the nesting made them so
		public bool HasCommonlinedParts => false;
		public bool IsInEditToolingMode => Q.EditingTooling;
		public void BeginPartToolingEdit(object part) => Q.EditingTooling = true;
		public void EndPartToolingEdit() => Q.EditingTooling = false;

		// NC program text of the layout
		public string GenerateCode(string ncFile) => Q.GenerateCode(ncFile);
		public Figure GetThumbnail(int width, int height, Color32 bgrd, bool b) => Figure.Wrap(new() { Width = width, Height = height });

		public IEnumerable<CutStep> AllSteps => Q.AllSteps;
		/// <summary>
		/// Matches with Equals, which for E2Pline compares the geometry text, so a separate E2Pline
		/// holding the same Pline finds the same steps. A null ent matches the steps that have no
		/// entity.
		/// </summary>
		public List<CutStep> GetAllStepsOf(Entity2 ent) => Q.AllSteps.Where(s => Equals(s.Entity, ent)).ToList();
		public bool HasWirejoints(E2Pline pl) => GetAllStepsOf(pl).Any(s => s.IsWirejointed);
		/// <summary>
		/// Edits go to the engine layout's Tech, while the reads above come from its AllSteps.
		/// </summary>
		public void IncreaseWirejoints(E2Pline pl, bool reduce) => Q.Tech.IncreaseWirejoints(pl, reduce);
		public void Scrap(E2Pline pl) => Q.Tech.Scrap(pl);
		public void Unscrap(E2Pline pl) => Q.Tech.Unscrap(pl);
		/// <summary>
		/// Only the step's AppPosition changes; for example, 2.5 means halfway along segment 2.
		/// </summary>
		public void MoveApproach(TraceCut tc, double position) => tc.AppPosition = position;
		public void DoCutTooling(EDoFlags flags) { }
	}

	public partial class Part
	{
		internal readonly global::Flux.Part Q;

		Part(global::Flux.Part q) => Q = q;
		internal static Part Wrap(global::Flux.Part q) => q is null ? null : new Part(q);

		public static Part Load(string file) => Wrap(global::Flux.Part.Load(file));
		public Drawing2 Dwg => Drawing2.Wrap(Q.Dwg);
		public IStepCollection CutTech => PartTech.Wrap(Q.CutTech);
		public PartInfo Info => PartInfo.Wrap(Q.Info);
	}

	// a sheet material
	public partial class Material
	{
		internal readonly global::Flux.Material Q;

		Material(global::Flux.Material q) => Q = q;
		internal static Material Wrap(global::Flux.Material q) => q is null ? null : new Material(q);

		// null for a blank name; with add set an unknown name joins the material list
		public static Material Find(string name, bool add) => Wrap(global::Flux.Material.Find(name, add));
		public string Name => Q.Name;
	}

	public class NestJob
	{
		internal readonly global::Flux.NestJob Q;

		NestJob(global::Flux.NestJob q) => Q = q;
		internal static NestJob Wrap(global::Flux.NestJob q) => q is null ? null : new NestJob(q);
	}

	public class BendSetup
	{
		internal readonly global::Flux.BendSetup Q;

		internal BendSetup(global::Flux.BendSetup q) => Q = q;
	}

	public class BTool
	{
		internal readonly global::Flux.BTool Q;

		internal BTool(global::Flux.BTool q) => Q = q;

		public class CatalogPiece
		{
			internal readonly global::Flux.CatalogPiece Q;

			internal CatalogPiece(global::Flux.CatalogPiece q) => Q = q;
			/// <summary>
			/// Shows the engine piece's own text.
			/// </summary>
			public override string ToString() => Q.ToString();
		}
	}

	// plug-in base class of a program repository (loaded from the host's PMonitor.dll)
	public abstract class Repository
	{
		protected Repository(string app) { }

		public abstract event Action<int, string> DbChanged;
		public abstract (int err, object result) Do(string cmd, params object[] args);
		public abstract IEnumerable<string> EnumFiles(string query);
		public abstract Stream Open(string url, FileAccess access);
		public abstract void Checkin(string url, Layout layout);
	}
}

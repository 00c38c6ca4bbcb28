// Stands in for the Flux engine's laser database: a machine's book of pages (kept as curl text) and its exchange formats.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Flux.API;
using Sheaf;

namespace Flux
{
	// the laser database of a machine, in <machine folder>/laserdb.curl; pages hold conditions whose Val columns are
	// the CCField (cutting) or PCField (piercing) columns of the book
	public class LaserDBBook
	{
		public string MachineId;
		public int[] PCField, CCField;
		public List<LaserDBPage> Pages { get; set; } = new();

		LaserDBBook() { }
		public LaserDBBook(string machineId, int[] pcFields, int[] ccFields)
		{
			MachineId = machineId;
			PCField = pcFields;
			CCField = ccFields;
		}

		static readonly Dictionary<string, LaserDBBook> sLoaded = new();
		static string FileOf(string machineId) => Machine.Dir(machineId) + "/laserdb.curl";

		// the machine's book, read once; a machine without one has an empty book
		internal static LaserDBBook Load(string machineId)
		{
			if (!sLoaded.TryGetValue(machineId, out var book))
			{
				var file = FileOf(machineId);
				sLoaded[machineId] = book = File.Exists(file) ? (LaserDBBook)AuCurl.Load(file) : new LaserDBBook(machineId, [], []);
				foreach (var page in book.Pages)
					foreach (var cond in page.Conds)
						cond.Owner = page;
			}
			return book;
		}
		public void Save() => AuCurl.Save(this, FileOf(MachineId));
		// the next Load reads the file again
		public static void Unload(string machineId) => sLoaded.Remove(machineId);
	}

	public static class LaserDBExchange
	{
		// page and condition settings
		public enum SH
		{
			AppRadius, AppDistToCorner, EscAngle, EscRadius, EscDistToCorner, CutValveOpenReduction, Pierce, PierceKeepOutZone, PierceMinDist,
			ApproachType, DwellAfterApproach, PreCutLen, CornerDetours, CornerRoundingRadius, CornerLoopRadius, CornerLoopAngle, CornerSlowdown, CornerSlowdownTime
		}
		// columns of a cutting condition
		public enum CCol { Geom, Curve, Kerf, Power, Freq, Speed, Nozzle, GasP }
		// columns of piercing data
		public enum PCData { Distance, GasPressure, Thickness, PierceType, Time, BlastTime, Oil, Gas }
		public enum ELaserProcessTypes { Cutting, PlasmaCutting, FilamentCutting, ArialAbalation, Nanofilm, Engraving, Perforation, Marking, Scoring, Punching, LayerEtching, Patterning }
		[Flags] public enum ELaserProcessOptions { None = 0, BridgeCutting = 1, DoubleLaser = 2, DoubleFrequency = 4, HighSpeed = 8, NanoJoint = 16 }

		// a column of the LST master data (STAMM) a page carries; the engine's table of them is not known here, so it is empty
		public class LstLTTParameter
		{
			public static LstLTTParameter[] Parameters = [];
			public short LstColumnId;
			public bool IsNumeric;
		}

		// the book as XML: pages with their conditions
		public static XDocument ToXML(LaserDBBook book) => new(new XElement("LaserDB", new XAttribute("MachineId", book.MachineId),
			new XAttribute("PCFields", string.Join(" ", book.PCField)), new XAttribute("CCFields", string.Join(" ", book.CCField)),
			book.Pages.Select(p => new XElement("Page", new XAttribute("Id", p.Id), new XAttribute("Name", p.Name), new XAttribute("Material", p.MatrlName),
				new XAttribute("Thickness", p.Thickness), new XAttribute("Gas", p.GasType), new XAttribute("Surface", p.SurfaceTreatment), new XAttribute("Film", p.Film),
				new XAttribute("ProcType", p.ProcType), new XAttribute("ProcOptions", p.ProcOptions), new XAttribute("Lense", p.Lense ?? ""),
				new XAttribute("FocalLength", p.FocalLength), new XAttribute("AccelerationLimit", p.AccelerationLimit),
				p.Conds.Select(c => new XElement("Cond", new XAttribute("Id", c.Id), new XAttribute("Kind", c.Kind), new XAttribute("LaserOp", c.LaserOp),
					new XAttribute("Name", c.Name), new XAttribute("Layer", c.Layer), new XAttribute("GeomSize", c.GeomSize), new XAttribute("Val", string.Join(" ", c.Val.Select(v => v.ToString(CultureInfo.InvariantCulture))))))))));

		// A Vulcan laser database (LaserMaster.config: pages of tables, each table under a table definition) replaces the
		// machine's book: a page per Page, named as the NC programs name it (material_thickness mm_gas_surface_film_nozzle mm),
		// and a cutting condition per table, named after its table definition. A missing file leaves the book as it is.
		internal static void ImportVulcanLaserDB(string machineId, string file)
		{
			if (!File.Exists(file))
				return;
			var doc = XDocument.Load(file);
			var defs = doc.Descendants("TableDef").ToDictionary(t => (int)t.Attribute("Id"), t => (string)t.Attribute("Name"));
			var book = new LaserDBBook(machineId, [], []);
			foreach (var pg in doc.Descendants("Pages").Elements("Page"))
			{
				string S(string name) => (string)pg.Attribute(name) ?? "";
				var thickness = float.Parse(S("Thickness"), CultureInfo.InvariantCulture);
				var page = new LaserDBPage(int.Parse(S("Id")), book, API.Material.Find(S("Material"), true), thickness,
					$"{S("Material")}_{S("Thickness")}mm_{S("Gas")}_{S("Surface")}_{S("Film")}_{S("NozzleDiameter")}mm")
				{
					Lense = S("NozzleDiameter"),
					GasType = Enum.Parse<EGasTypes>(S("Gas")),
					SurfaceTreatment = Enum.Parse<ETreatment>(S("Surface")),
					Film = Enum.Parse<EFilm>(S("Film")),
				};
				var dwell = (string)pg.Element("Settings")?.Attribute("CornerDwellTime");
				if (dwell != null)
				{
					page.Settings.CornerDwellTime = float.Parse(dwell, CultureInfo.InvariantCulture);
					page.Settings.CornerDwell = page.Settings.CornerDwellTime > 0.001;
				}
				foreach (var tb in pg.Descendants("Table"))
				{
					float F(string name) => float.Parse((string)tb.Attribute(name) ?? "0", CultureInfo.InvariantCulture);
					var name = defs[(int)tb.Attribute("TableDefId")];
					page.Conds.Add(new LaserCondition
					{
						Id = page.Conds.Count + 1,
						Owner = page,
						Name = name,
						Layer = name,
						Val = ((string)tb.Attribute("Values") ?? "").Split(' ', StringSplitOptions.RemoveEmptyEntries).Select(v => float.Parse(v, CultureInfo.InvariantCulture)).ToArray(),
						Settings = new()
						{
							NoCornerProcAngle = F("NoCornerProcAngle"),
							CornerRoundingRadius = new(F("CornerRoundingRadiusMin"), F("CornerRoundingRadiusIdeal")),
							CornerLoopingRadius = new(F("CornerLoopingRadiusMin"), F("CornerLoopingRadiusIdeal")),
						},
					});
				}
				book.Pages.Add(page);
			}
			book.Save();
			LaserDBBook.Unload(machineId);
		}
	}
}

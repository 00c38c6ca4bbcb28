// Stands in for the Flux CAM engine's model: layouts (nested sheets) with their parts, inserts and tooling, cut configurations, materials.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Flux.API;
using Sheaf;

namespace Flux
{
	// a nested sheet; kept in its file as curl text. Nesting, tooling and the NC post-processor are the CAD engine's work:
	// here parts stay where they are, tooling stays as it was given and no code is generated
	internal class Layout
	{
		public string Name;
		public CutConfig Config = new();
		public Size2 SheetSize;
		public Margin2 SheetMargin;
		public CutCAMSettings SettingsCAM = new();
		public LayoutSettings Settings = new();
		public List<NestPart> Parts = new();
		public List<LayInsert> Inserts = new();
		// tooling of the sheet itself (slice cuts)
		public PartTech Tech = new();
		internal string Filename;
		internal bool Modified, EditingTooling;
		// marked by the calls that change the layout, or its curl text differs from the text it was made, loaded or saved
		// with (settings, tooling and slice lines are changed in place)
		internal bool IsModified => Modified || Text != mSavedText;
		string mSavedText;
		string Text { get { var sw = new StringWriter(); AuCurl.Save(this, sw); return sw.ToString(); } }

		internal static Layout New(CutMachine mac)
		{
			var lyt = new Layout { Config = { MachineId = mac.Id }, SettingsCAM = Copy(mac.SettingsCAM), Settings = Copy(mac.SettingsLayout) };
			lyt.Bind();
			lyt.mSavedText = lyt.Text;
			return lyt;
		}
		static T Copy<T>(T obj)
		{
			var sw = new StringWriter();
			AuCurl.Save(obj, sw);
			return (T)AuCurl.Load(new MemoryStream(System.Text.Encoding.UTF8.GetBytes(sw.ToString())));
		}

		internal static Layout Load(Stream stm)
		{
			Layout lyt;
			string name = (stm as FileStream)?.Name;
			try { using (stm) lyt = AuCurl.Load(stm) as Layout; }
			catch (Exception e) { throw new APIException(e.Message); }
			if (lyt == null)
				throw new APIException("Not a layout");
			if (name != null)
				lyt.Filename = name;
			lyt.Bind();
			lyt.mSavedText = lyt.Text;
			return lyt;
		}
		internal void Save(Stream stm)
		{
			using var tw = new StreamWriter(stm);
			AuCurl.Save(this, tw);
			Modified = false;
			mSavedText = Text;
		}

		// links inserts, tooling and slice lines back to this layout; the CAM and sheet settings share one nest settings
		internal void Bind()
		{
			Settings.Nest = SettingsCAM.Layout.Nest;
			foreach (var ins in Inserts)
				ins.Owner = this;
			foreach (var tech in Parts.Select(p => p.Part.CutTech).Append(Tech))
				tech.Bind(Config);
			foreach (var sc in Tech.Steps.OfType<SliceCut>())
				sc.Line.Owner = this;
		}
		internal IEnumerable<CutStep> AllSteps => Parts.SelectMany(p => p.Part.CutTech.Steps).Concat(Tech.Steps);

		internal void AddParts(string[] files)
		{
			foreach (var file in files)
				Parts.Add(new NestPart { Part = Part.Load(file) });
			Bind();
			Modified = true;
		}
		internal void Renest() { }
		internal string GenerateCode(string ncFile) => "";
	}

	internal class CutConfig
	{
		public string MachineId = "";
		public string Material = "";
		public float Thickness;
		public EFilm Film;
		public ETreatment SurfaceTreatment;
		// id of the page in the machine's laser database, 0 for none
		public int LaserPage;
		internal Machine Machine => Machine.Get(MachineId);
	}

	internal class NestPart
	{
		public Part Part;
	}

	// a part placed on the sheet: its index in the layout's parts and its transform
	internal class LayInsert
	{
		public int Part;
		public Matrix2 Xfm = Matrix2.Identity;
		internal Layout Owner;
		internal bool Selected;
	}

	// the cut steps on a part's (or the sheet's) contours
	internal class PartTech
	{
		public List<CutStep> Steps = new();
		internal CutConfig Config = new();

		internal void Bind(CutConfig cfg)
		{
			Config = cfg;
			foreach (var s in Steps)
				s.Cfg = cfg;
		}
		internal List<CutStep> Of(Entity2 ent) => Steps.Where(s => Equals(s.Entity, ent)).ToList();
		// adds a wire joint to each step of the contour, or takes one away
		internal void IncreaseWirejoints(E2Pline pl, bool reduce)
		{
			foreach (var s in Of(pl))
				s.Wirejoints = Math.Max(0, s.Wirejoints + (reduce ? -1 : 1));
		}
		internal void Scrap(E2Pline pl)
		{
			if (!Of(pl).Any(s => s is ScrapCut))
				Steps.Add(new ScrapCut { Entity = pl, Cfg = Config });
		}
		internal void Unscrap(E2Pline pl) => Steps.RemoveAll(s => s is ScrapCut && Equals(s.Entity, pl));
	}

	internal partial class PartInfo
	{
		public string Name = "", FileName = "";
		public Size2 FlatSize;
	}

	internal partial class Drawing2
	{
		public Size2 Size;
	}

	// a rendered picture; the renderer draws nothing, so it is blank
	internal partial class Figure
	{
		internal int Width, Height;
	}

	// the engine's material list; Find with add set enters a name it does not know yet
	internal partial class Material
	{
		internal int Id;
		internal string Name;
		static readonly List<Material> sAll = new();

		internal static Material Find(string name, bool add)
		{
			if (string.IsNullOrWhiteSpace(name))
				return null;
			var m = sAll.FirstOrDefault(a => string.Equals(a.Name, name, StringComparison.OrdinalIgnoreCase));
			if (m == null && add)
				sAll.Add(m = new Material { Id = sAll.Count + 1, Name = name });
			return m;
		}
	}

	// a min..max range of the engine
	public struct DRange
	{
		public double Min, Max;
		public DRange(double min, double max) { Min = min; Max = max; }
	}
}

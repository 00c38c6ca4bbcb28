using System;
using System.Collections.Generic;
using System.Linq;
using Sheaf;
using static Flux.LaserDBExchange;

namespace Flux.API
{
	// the laser database of a cut machine: its book of pages
	public class LaserDB
	{
		internal readonly global::Flux.LaserDBBook Q;

		LaserDB(global::Flux.LaserDBBook q) => Q = q;
		internal static LaserDB Wrap(global::Flux.LaserDBBook q) => q is null ? null : new LaserDB(q);

		public IEnumerable<LaserDBPage> Pages => Q.Pages;
		public EPierce[] AvailablePierces => Enum.GetValues<EPierce>();
		public void Save() => Q.Save();

		// the first page made for exactly this sheet
		public LaserDBPage GetDefaultPage(string material, float thickness, EFilm film, ETreatment treatment)
			=> Q.Pages.FirstOrDefault(p => Same(p.MatrlName, material) && p.Thickness == thickness && p.Film == film && p.SurfaceTreatment == treatment);
		// the page of the material nearest in thickness, preferring the same film and treatment
		public LaserDBPage GetBestPage(string material, float thickness, EFilm film, ETreatment treatment)
			=> Q.Pages.Where(p => Same(p.MatrlName, material)).OrderBy(p => Math.Abs(p.Thickness - thickness))
				.ThenBy(p => p.Film != film).ThenBy(p => p.SurfaceTreatment != treatment).FirstOrDefault();
		static bool Same(string a, string b) => string.Equals(a, b, StringComparison.OrdinalIgnoreCase);
	}

	// a page of the laser database: the sheet it is for and its cutting and piercing conditions
	public class LaserDBPage
	{
		LaserDBPage() { }
		public LaserDBPage(int id, global::Flux.LaserDBBook book, Material material, float thickness, string name)
		{
			Id = id;
			MatrlName = material.Name;
			Thickness = thickness;
			Name = name;
		}

		public int Id { get; set; }
		public string Name { get; set; }
		public string MatrlName { get; set; }
		public float Thickness { get; set; }
		public float FocalLength { get; set; }
		public string Lense { get; set; }
		public string Nozzle => Lense;
		public EGasTypes GasType { get; set; }
		public EGasTypes Gas => GasType;
		public ELaserProcessTypes ProcType { get; set; }
		public ELaserProcessOptions ProcOptions { get; set; }
		public EFilm Film { get; set; }
		public ETreatment SurfaceTreatment { get; set; }
		public float AccelerationLimit { get; set; }
		public string[] STAMMData { get; set; }
		public List<LaserCondition> Conds { get; set; } = new();
		public Dictionary<SH, object> SHDict { get; set; }
		public LaserPageSettings Settings { get; set; } = new();

		// the cutting conditions (the piercing data left out)
		public IEnumerable<LaserCondition> GetCCs() => Conds.Where(c => c.Kind == LaserCondition.EKind.Any);
	}

	public class LaserPageSettings
	{
		public float CornerDwellTime { get; set; }
		public bool CornerDwell { get; set; }
	}

	// a cutting condition (or piercing data) of a page; Val holds its columns (CCol or PCData)
	public class LaserCondition
	{
		public enum EKind { Any, PierData }

		public EKind Kind { get; set; }
		public short LaserOp { get; set; }
		[NonSerialized] public LaserDBPage Owner;
		public float GeomSize { get; set; }
		public string Layer { get; set; }
		public string Name { get; set; }
		public float[] Val { get; set; }
		public int Id { get; set; }
		public Dictionary<SH, object> SHDict { get; set; }
		public LaserCondSettings Settings { get; set; } = new();
	}

	public class LaserCondSettings
	{
		public float ReducedApp { get; set; }
		public float NoCornerProcAngle { get; set; }
		public ECornerDetours CornerDetours { get; set; }
		public DRange CornerRoundingRadius { get; set; }
		public DRange CornerLoopingRadius { get; set; }
	}
}

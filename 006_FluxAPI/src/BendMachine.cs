/*
 * Exposes a bend-press machine as a subclass of Machine. The same inner object is held twice: once
 * by the base class as Q, and once here as Q2, typed as the bend machine. Most members forward to
 * Q2, and the array and wrapper properties build new objects on every read. Extra, MaterialMap and
 * ToolMap read a null inner dictionary as the shared empty one. ToolMap keeps a normalized copy of
 * the inner tool map and rebuilds it only when that map's contents change.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;

using Flux.Utility;

namespace Flux.API
{
	public class BendMachine : Machine
	{
		/// <summary>
		/// Shared fallback returned by Extra and MaterialMap, and used as the tool-map source,
		/// whenever the machine's own dictionary is null.
		/// </summary>
		private static Dictionary<string, string> sEmptyDict = new();
		internal readonly global::Flux.BendMachine Q2;

		public static BendMachine Get(string id)
		{
			// Returns null when the lookup result is not an inner BendMachine, which includes a
			// null result.
			if (global::Flux.Machine.Get(id) is not global::Flux.BendMachine m)
			{
				return null;
			}
			return new BendMachine(m);
		}
		public static BendMachine Default
		{
			get => BendMachine.Wrap(global::Flux.BendMachine.Default);
			// Assigning null clears the inner default through the null-conditional access.
			set => global::Flux.BendMachine.Default = value?.Q2;
		}

		public string MachineType => Q2.Extra.SafeGet("MachineType");
		public string NCName => Q2.NCName ?? Q2.Name;
		/// <summary>
		/// Taken from the gauge at index 0 only.
		/// </summary>
		public double MinZSpacing => Q2.Gauges[0].GapToNext;
		public BendCAMSettings Settings => new BendCAMSettings(Q2.Settings);
		public string BGSystem => Q2.BGSystem.ToString();
		public BendCalc BendCalc => new BendCalc(Q2.BendCalc);
		public bool UsingTBS => Q2.BendCalc is TBSBendCalc;
		public bool HasSSTable => Q2.HasSSTable;
		public Dictionary<string, string> Extra => Q2.Extra ?? sEmptyDict;
		public Dictionary<string, string> MaterialMap => Q2.MaterialMap ?? sEmptyDict;
		/// <summary>
		/// _toolMapSource is a copy of the inner map as of the last rebuild, and _toolMap is the
		/// normalized result built from it.
		/// </summary>
		private Dictionary<string, string> _toolMap, _toolMapSource;
		public Dictionary<string, string> ToolMap
		{
			get
			{
				var map = Q2.ToolMap ?? sEmptyDict;
				// Rebuilt whenever the machine's map differs from the copy it was built from.
				if (_toolMapSource == null || _toolMapSource.Count != map.Count || map.Except(_toolMapSource).Any())
				{
					_toolMapSource = new Dictionary<string, string>(map);
					_toolMap = new Dictionary<string, string>();
					foreach (var (alias, real) in map)
					{
						var a = alias;
						// Combined aliases are trimmed and sorted so that any order gives one key.
						// For example, " P2 + P1" becomes "P1+P2". Empty pieces are kept, because
						// only TrimEntries is used.
						if(a.Contains('+'))
						{
							a = string.Join('+', a.Split(new[] { '+' }, StringSplitOptions.TrimEntries).OrderBy(a => a));
						}
						// When two aliases normalize to the same key, the one enumerated last
						// wins.
						_toolMap[a] = real;
					}
				}
				return _toolMap;
			}
		}
		public string BaseSAT => Q2.GetSATModel(global::Flux.BendMachine.ESATModel.Base);
		public string IAxisSAT => Q2.GetSATModel(global::Flux.BendMachine.ESATModel.I);
		public string BeamSAT => Q2.GetSATModel(global::Flux.BendMachine.ESATModel.Beam);
		public BToolList Inventory => BToolList.Wrap(Q2.Inventory);
		public BToolLibrary[] ToolSystems => Q2.ToolSystems.Select(a => BToolLibrary.Wrap(a)).ToArray();
		public BackGaugeDef[] Gauges => Q2.Gauges.Select(a => new BackGaugeDef(a)).ToArray();

		public void ExportTo(string folder)
		{
			new ExportBendMC(Q2.IdN).ExportTo(folder);
		}
		public void FlushInventory()
		{
			Q2.Inventory = null;
		}
		public Bound3 GetBGStroke(int nbg)
		{
			// Shifts the gauge's stroke along X by NCXCenter; for example, an NCXCenter of 1500
			// adds (1500,0,0). nbg must be a valid index into Gauges.
			return new Bound3(Q2.Gauges[nbg].Stroke + global::Flux.Geo.V3(Q2.NCXCenter, 0, 0));
		}
		public void SaveSettings()
		{
			Q2.SaveSettings();
		}

		/// <summary>
		/// Passes q to the base constructor, so Q and Q2 refer to the same object.
		/// </summary>
		protected internal BendMachine(global::Flux.BendMachine q) : base(q) => Q2 = q;
		internal static BendMachine Wrap(global::Flux.BendMachine q)
		{
			return q is null ? null : new BendMachine(q);
		}

		public override string ToString()
		{
			return Q2.ToString();
		}
		public override int GetHashCode()
		{
			return Q2.GetHashCode();
		}
		public override bool Equals(object obj)
		{
			// Accepts only BendMachine instances and compares the base Q, which is the same object
			// as Q2.
			return obj is BendMachine && ((BendMachine)obj).Q.Equals(Q);
		}

		public double ClosedHeight => Q2.ClosedHeight;
		/// <summary>
		/// Each element is converted from the inner EBValency to the API EBValency through the
		/// typed Select.
		/// </summary>
		public EBValency[] DieValency => Q2.DieValency.Select<global::Flux.EBValency, EBValency>(a => a).ToArray();
		public float MinTonnageFactor => Q2.MinTonnageFactor;
		public double NCXCenter => Q2.NCXCenter;
		[Rep(EGTag.OpenHeight)]
		public double OpenHeight => Q2.OpenHeight;
		public EBValency[] PunchValency => Q2.PunchValency.Select<global::Flux.EBValency, EBValency>(a => a).ToArray();
		[Rep(EGTag.TableLength)]
		public double TableLength => Q2.TableLength;
		public double Tonnage => Q2.Tonnage;
		public BendAidDef[] BendAids => Q2.BendAids.Select(a => BendAidDef.Wrap(a)).ToArray();
		[Rep]
		public int BGCount => Q2.BGCount;
		public bool BGXManual => Q2.BGXManual;
		public bool BGY1NearY2 => Q2.BGY1NearY2;
		public bool BGYTogether => Q2.BGYTogether;
		public bool BGZTogether => Q2.BGZTogether;
		public bool CanBendFast => Q2.CanBendFast;
		public EBendCell ECell => Q2.ECell;
		public bool HasACBClassic => Q2.HasACBClassic;
		public bool HasACBLaser => Q2.HasACBLaser;
		public bool HasACBWireless => Q2.HasACBWireless;
		public bool HasAnyCMFuncs => Q2.HasAnyCMFuncs;
		public bool HasBendAidLeft => Q2.HasBendAidLeft;
		public bool HasBendAidRight => Q2.HasBendAidRight;
		public bool HasBendGuard => Q2.HasBendGuard;
		public bool HasHemTable => Q2.HasHemTable;
		public bool HasPilzSafety => Q2.HasPilzSafety;
		public bool HasSwivelHemUnit => Q2.HasSwivelHemUnit;
		public bool HasSwivelToolUnit => Q2.HasSwivelToolUnit;
		public bool IsTrumpf => Q2.IsTrumpf;
		public SSTableConfig SSConfig => SSTableConfig.Wrap(Q2.SSConfig);
		public bool UseProgramNo => Q2.UseProgramNo;
		public bool CanUse(BTool tool)
		{
			// A null tool is passed to the inner CanUse as null.
			return Q2.CanUse(tool?.Q);
		}
		public string GetMCDataText(string file)
		{
			return Q2.GetMCDataText(file);
		}
		public Figure GetThumbnail(int cx, int cy, bool antialias, Color32 bgrd)
		{
			return Figure.Wrap(Q2.GetThumbnail(cx, cy, antialias, bgrd.Q));
		}
	}
}

/*
 * Forms the base wrapper for a machine, and also provides static calls to list, install, reload
 * and uninstall machines by id. Instance state is the wrapped inner machine Q. The Name setter,
 * GetConfig and SetConfig also read or write files in the machine's folder under
 * FX.DataDir/Machine/{Id}. Wrap picks the BendMachine or CutMachine wrapper from the inner
 * object's runtime type and throws for any other type.
 */
using System;
using System.IO;
using System.Collections.Immutable;
using System.Linq;

namespace Flux.API
{
    public class Machine
	{
		internal readonly global::Flux.Machine Q;

		public static string Missing => global::Flux.Machine.Missing;

		[Rep]
		public string Name
		{
			get
			{
				return Q.Name;
			}
			set
			{
				// Blank names are ignored. Line breaks become underscores, so "A\r\nB" is stored
				// as "A__B" both in memory and in options.ini, together with Version 4.
				if (!value.IsBlank())
				{
					Q.Name = value.Replace('\n', '_').Replace('\r', '_');
					// Save to mc profile also
					using (var ini = new Utility.IniFile(FX.DataDir + "/Machine/" + Id + "/options.ini"))
					{
						ini["Data"].Set("Version", 4).Set("Name", Q.Name);
					}
				}
			}
		}

		public void GetConfig(string folder)
		{
			Directory.CreateDirectory(folder);
			// Copies each listed local file that exists for this machine into the folder,
			// overwriting any existing copy; files that are absent are skipped.
			foreach (var file in global::Flux.Machine.LocalFiles)
			{
				var file2 = $"{FX.DataDir}/Machine/{Id}/{file}";
				var dest = Path.Combine(folder, file);
				if (file2.IsFile())
				{
					File.Copy(file2, dest, true);
				}
			}
		}

		public void SetConfig(string folder)
		{
			// Files missing from the folder leave the machine's current copies in place.
			foreach (var file in global::Flux.Machine.LocalFiles)
			{
				var src = Path.Combine(folder, file);
				var file2 = $"{FX.DataDir}/Machine/{Id}/{file}";
				if (src.IsFile())
				{
					File.Copy(src, file2, true);
				}
			}
			// Runs after all copies, so the machine is reloaded once from the complete new set,
			// and its laser data book for this id is unloaded.
			global::Flux.Machine.Reload(Id);
			global::Flux.LaserDBBook.Unload(Id);
		}

		protected internal Machine(global::Flux.Machine q) => Q = q;
		internal static global::Flux.API.Machine Wrap(global::Flux.Machine q)
		{
			if (q is null)
			{
				return null;
			}
			// BendMachine is tested before CutMachine; a null input gives null.
			if (q is global::Flux.BendMachine)
			{
				return BendMachine.Wrap(q as global::Flux.BendMachine);
			}
			if (q is global::Flux.CutMachine)
			{
				return CutMachine.Wrap(q as global::Flux.CutMachine);
			}
			throw new Exception("Unmapped type " + q.GetType().FullName);
		}

		public override string ToString()
		{
			return Q.ToString();
		}
		public override int GetHashCode()
		{
			return Q.GetHashCode();
		}
		public override bool Equals(object obj)
		{
			// Equality compares only the wrapped inner machines.
			return obj is Machine && ((Machine)obj).Q.Equals(Q);
		}

		[Rep]
		public string Brand
		{
			get
			{
				return this.Q.Brand;
			}
		}

		public string ControlType
		{
			get
			{
				return Q.ControlType;
			}
		}

		public string EquipmentNumber => Q.EquipmentNumber;

		[Rep]
		public string Id
		{
			get
			{
				return Q.Id;
			}
		}

		public string NCExtension => Q.NCExtension;

		public static ImmutableArray<MCIndex> Available
		{
			get
			{
				return global::Flux.Machine.Available
					.Select(i => MCIndex.Wrap(i)).ToIArray();
			}
		}
		public static ImmutableArray<MCIndex> Installed
		{
			get
			{
				return global::Flux.Machine.Installed
					.Select(i => MCIndex.Wrap(i)).ToIArray();
			}
		}

		public string InstanceSuffix => Q.InstanceSuffix;
		public static bool Install(string idMC, bool setAsDefault = false)
		{
			return global::Flux.Machine.Install(idMC, setAsDefault);
		}

		public static void Reload(string idMC)
		{
			global::Flux.Machine.Reload(idMC);
		}

		public static bool Uninstall(string sidMC)
		{
			return global::Flux.Machine.Uninstall(sidMC);
		}
	}
}

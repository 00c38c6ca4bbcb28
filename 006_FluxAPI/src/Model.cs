using System;
using System.Collections.Generic;
using System.IO;

namespace Flux.API
{
	public enum ELib { FLUX_API_LASER, Vulcan }

	// API library start-up
	public static class Library
	{
		public static void Init(ELib lib) { }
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
		internal readonly global::Flux.CutMachine Q2;

		internal CutMachine(global::Flux.CutMachine q) : base(q) => Q2 = q;
		internal static CutMachine Wrap(global::Flux.CutMachine q) => q is null ? null : new CutMachine(q);

		// null when no such machine is installed (or it is no cut machine)
		public static CutMachine Get(int id) => Wrap(global::Flux.Machine.Get(id.ToString()) as global::Flux.CutMachine);
	}

	// an entry of the machine catalogue
	public class MCIndex
	{
		internal readonly global::Flux.MCIndex Q;

		MCIndex(global::Flux.MCIndex q) => Q = q;
		internal static MCIndex Wrap(global::Flux.MCIndex q) => q is null ? null : new MCIndex(q);

		public string Id => Q.Id;
		public string NCName => Q.NCName;
	}

	public class CutConfig
	{
		internal readonly global::Flux.CutConfig Q;

		CutConfig(global::Flux.CutConfig q) => Q = q;
		internal static CutConfig Wrap(global::Flux.CutConfig q) => q is null ? null : new CutConfig(q);

		public CutMachine Machine => (CutMachine)API.Machine.Wrap(Q.Machine);
	}

	public class Layout
	{
		internal readonly global::Flux.Layout Q;

		Layout(global::Flux.Layout q) => Q = q;
		internal static Layout Wrap(global::Flux.Layout q) => q is null ? null : new Layout(q);

		public static Layout Load(Stream stm) => Wrap(global::Flux.Layout.Load(stm));
		public void Save(Stream stm) => Q.Save(stm);

		public string Filename { get => Q.Filename; set => Q.Filename = value; }
		public CutConfig Config => CutConfig.Wrap(Q.Config);

		// NC program text of the layout
		public string GenerateCode(string ncFile) => Q.GenerateCode(ncFile);
	}

	public partial class Part
	{
		internal readonly global::Flux.Part Q;

		Part(global::Flux.Part q) => Q = q;
		internal static Part Wrap(global::Flux.Part q) => q is null ? null : new Part(q);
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

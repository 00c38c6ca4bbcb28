using CAMLib;
using CUILib;
using Flux;
using Flux.API;
using PelbeRex;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Reflection;
using System.Windows;

namespace Vulcan
{
public partial class App : Application
{
static Dictionary<string, Assembly> sAssy = new Dictionary<string, Assembly>();

/// <summary>
/// Constructor.
/// </summary>
public App()
{
AppDomain.CurrentDomain.AssemblyResolve += new ResolveEventHandler(LibResolve);
AppDomain.CurrentDomain.UnhandledException += OnDomainUnhandledException;
DispatcherUnhandledException += OnUnhandledException;
}
/// <summary>
/// Called whenever a needed assembly is not found.
/// </summary>
/// <param name="sender">Unused.</param>
/// <param name="args">The assembly being requested.</param>
private static Assembly LibResolve(object sender, ResolveEventArgs args)
{
var name = args.Name.ToLower();
string resName = null;
// Only the enterprisevulcan assembly is served from resources; any other name returns null so
// normal probing continues.
if (name.StartsWith("enterprisevulcan,"))
resName = "Vulcan.Resource.EV";

if (resName != null)
{
// Loading the same bytes twice would create a second, distinct assembly, so each resource is
// loaded once and cached.
if (sAssy.ContainsKey(resName))
{
return sAssy[resName];
}
using Stream? stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(resName);
using BinaryReader rdr = new(stream);
var len = rdr.ReadInt32();
var data = new byte[len];
// The stream holds a 32-bit length prefix followed by raw deflate data; the reader has already
// consumed the prefix, so decompression starts at the payload.
var cs = new DeflateStream(stream, CompressionMode.Decompress);
int total = 0, read;
// A single Read may return fewer bytes than asked, so loop until the buffer is full or the stream
// ends.
while (total < data.Length && (read = cs.Read(data, total, data.Length - total)) > 0)
	total += read;
var a = Assembly.Load(data);
sAssy[resName] = a;
return a;
}
return null;
}
/// <summary>
/// This is called when the library has started.  It immediately causes the home page
/// to be shown.
/// </summary>
/// <param name="sender">Unused.</param>
/// <param name="e">Unused.</param>
void OnStartup(object sender, StartupEventArgs e)
{
// Set before Library.Init so the interface starts in the engine flavor.
Environment.SetEnvironmentVariable("FLUXAPI_FLAVOR", "Engine");
Library.Init(ELib.FLUX_API_LASER);

new HomePage(this).Show();
}
/// <summary>
/// Called when the application is exiting.
/// </summary>
/// <param name="e">The args.</param>
protected override void OnExit(ExitEventArgs e)
{
PStaticAttribute.Save(Path.Combine(Lib.ProgramDataPath, "pstatic.curl"));
var ini = new IniFile(Lib.EXperimentalIniPath, "File details");
foreach (var info in UILib.FilesInfo)
{
	ini.Set(info.Item1, info.Item2);
}

if (Experimental.IsTraceGathererActive)
{
	// Every process with this name is stopped, and each is awaited so none outlives the
	// application.
	var procs = System.Diagnostics.Process.GetProcessesByName("TraceGatherer");
	foreach (var p in procs)
	{
		p.Kill();
		p.WaitForExit();
		p.Dispose();
	}
}
Log.Info(Log.EModule.General, EMsg.ShutDownMsg.X());
}
/// <summary>
/// Called when all exceptions have not been handled.
/// </summary>
/// <param name="sender">Unused.</param>
/// <param name="e">The exception.</param>
void OnDomainUnhandledException(object sender, UnhandledExceptionEventArgs e)
{
Log.ReportError((Exception)e.ExceptionObject);
}
/// <summary>
/// Called when some exceptions have not been handled.
/// </summary>
/// <param name="sender">Unused.</param>
/// <param name="e">The exception.</param>
void OnUnhandledException(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
{
Log.ReportError(e.Exception);
// Marking the exception handled keeps the application running after it is logged.
e.Handled = true;
}
}
}

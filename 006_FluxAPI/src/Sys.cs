using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using System.Xml.Linq;
using Flux.UI;
namespace Flux.API {
// Flux script API root class
public class Sys
{
    public const int SteppingVersion = 1;

    static Window sWin;

    // internal constructor
    internal Sys () {}

    // info
    [Rep (659)] RIShape Shape;
    [Rep (658)] RILabel Label;
    [Rep (657)] RIBitmap Bitmap;
    [Rep (3029)] RILabel PageNo;
    [Rep (4531)] public string Date { get { return DateTime.Now.ToString ("yyyy.MM.dd"); } }

    // Location of Flux data (user settings, machines, reports, files, etc.)
    public static string DataDir { get { return FX.DataDir;  } }

    // Returns system's user-interface scale (DPI) factor
    public static double DPIScale { get { return BA.DPIScale; } }

    // revision of core config data - incremented any time FX.Config changes
    public static uint FluxConfigRevision { get { return ConfigSync.Revision; } }

    // set/reset marker
    public static void SetMarker (string dir, bool on)
    {
      FX.SetMarker (dir, on);
    }

    // curl serialization stuff
    public static void SaveCurl (object obj, string fileName)
    {
      AuCurl.Save (obj, fileName);
    }
    public static void SaveCurl (object obj, TextWriter tw)
    {
      AuCurl.Save (obj, tw);
    }
    public static object LoadCurl (string filename)
    {
      return AuCurl.Load (filename);
    }
    public static object LoadCurl (Stream stm)
    {
      return AuCurl.Load (stm);
    }

    // unwrap API object into its underlying core object
    static object Unwrap (object raw)
    {
      // ignore null or undefined C# variables
      if (raw == null)
        return null;

      // first call Wrap to initialize our tables if not already done
      if (sUnwrappers == null)
        Wrap (raw);

      // Types with no unwrapper entry pass through unchanged, so plain values and core objects can
      // be handed in directly.
      return sUnwrappers.TryGetValue (raw.GetType (), out FieldInfo field) ? field.GetValue (raw) : raw;
    }

    // change current selection in GUI
    public static event Action<Object> SelectionChanged;
    public static Object Selection { 
      get { 
        // get the selected object and ...
        object sel = BHub.Selection;

        // ... if nothing selected - null
        if (sel == null)
          return null;

        // ... if it's a list, convert to a list of wrapped objects
        if (sel is IList a) {
          // Each element is wrapped separately, so a multi-selection comes back as an object array
          // of wrappers, not the original list type.
          var a2 = a.ToObjArray ();
          for (int i = 0; i < a2.Length; i++)
            a2[i] = Wrap (a2[i]);
          return a2;
        }

        // ... otherwise wrap it
        return Wrap (sel);
      }
      set {
        // if Flux sent us a list for selection (usually an array) ...
        if (value is IList v) {
          // Any IList, including a single-element one, is passed on as an object array of
          // unwrapped items.
          object[] v2 = v.ToObjArray ();

          // ... unwrap coming things
          for (int i = 0; i < v2.Length; i++)
            v2[i] = Unwrap (v2[i]);

          // ... and set the selection
          BHub.Selection = v2;
        }
        else {
          BHub.Selection = Unwrap (value);
        }
      }
    }

    // screen background
    public static Color32 ScreenBgrd { 
      get { return new Color32 (BA.ScreenBgrd); }
      set { BA.ScreenBgrd = value.Q; }
    }

    // true if there at least one simulation runnig
    public static bool Simulating { get { return FX.Simulating; } }

    public static Action<string> FatalMessage {
      get { return BA.FatalMessage; }
      set { BA.FatalMessage = value; }
    }

    // flux version
    public static string FluxVersion { 
      get {
        // In test mode a fixed value is returned so output does not depend on the installed build.
        if (BA.Testing)
          return "108";
        return FX.Version; }
    }

    // app build
    public static string FluxBuild { 
      get {
        if (BA.Testing)
          return "108";
        return FX.BuildNo.ToString (); }
    }

    // main app window
    public static Window MainWin {  get {  return BA.MainWin; } }

    // main app window rectangle in screen coordinates
    public static Bound2 RCMain { 
      get { return new Bound2 (BA.RCMain); }
      set { BA.RCMain = value.Q; }
    }

    // file name of the current report
    public static string ReportFile { get { return Report.Current != null ? Report.Current.Filename : ""; } }

    // flag to check if Flux is being tested or not
    public static bool Testing { get { return BA.Testing; } }

    // switch to single-threaded mode (default is to use multithreaded)
    public static bool UseSingleThreadInNesting { get { return FX.UseSingleThreadInNesting; } set { FX.UseSingleThreadInNesting = value; } }

    // initialize API library mode
    public static void InitLibrary ()
    {
      // This only applies when a host window has been set. Otherwise the call does nothing, and an
      // existing panel is reused before a new one is created.
      if (sWin != null)
        sWin.Content = LuxPanel.It ?? LuxPanel.Create (false);
    }

    // print out a message
    public static void Out (EOut severity, string message) 
    {
      // The message is passed as an argument to "{0}", so braces inside it are not read as format
      // placeholders.
      FX.Out (severity, "{0}", message);
    }

    // print out a message embedded in another one
    public static void Out (EOut severity, int idFormat, string args)
    {
      FX.Out (severity, idFormat, args);
    }

    // Make the app visible on the primary screen
    public static void SetPrimaryScreen ()
    {
      FX.IssueCmd (ECmd.EnsureAppVisible);
    }

    // bins - open nest job editor
    public static void OpenEditor (NestJob job)
    {
      Hub.Edit (job.Q);
    }
    // bins - close nest job editor
    public static void CloseEditor (NestJob job)
    {
      FX.IssueCmd (ECmd.CloseEditor, job.Q);
    }
    // bins - open part editor
    public static void OpenEditor (Part part)
    {
      Hub.Edit (part.Q);
    }
    // bins - close part editor
    public static void CloseEditor (Part part)
    {
      FX.IssueCmd (ECmd.CloseEditor, part.Q);
    }
    // edit application settings
    public static bool RunAppSettings ()
    {
      return SheafEdit.Run (SheafEdit.EPreset.AppSettings);
    }
    // edit machine settings
    public static bool RunMachineSettings (string machineID)
    {
      return SheafEdit.Run (SheafEdit.EPreset.Machine, Flux.Machine.Get (machineID, false, false, false, false));
    }
    // edit laser database entries
    public static bool RunLaserDBEditor (CutConfig config)
    {
      return BA.RunDialog (new LaserDBEditor (config.Q, true));
    }
    // configure a machine
    public static bool RunMachineConfiguration (string machineId, CancelEventHandler onClosingDialogHandler = null)
    {
      return Hub.ConfigureMachine (machineId, onClosingDialogHandler);
    }

    /// <summary>
    /// The core editor events are hooked once, when Sys is first touched. Handlers added to
    /// EditorClosed or EditorActivated only fire after that.
    /// </summary>
    static Sys ()
    {
      // relay Flux's editor events as wrapper events
      Hub.EditorClosed += (sender, e) => { var v = WrapCore (sender); if (v != null) EditorClosed?.Invoke (v, e); };
      Hub.EditorActivated += (sender, e) => { var v = WrapCore (sender); if (v != null) EditorActivated?.Invoke (v, e); };
    }

    // get the XML of all the config data as an array of bytes (useful for a 
    // given consumer that has record of the last revision used)
    public static byte[] GetFluxConfig (uint incrementalStartRevision)
    {
      return ConfigSync.Get (incrementalStartRevision);
    }

    // load flux config data into the Flux config set via Flux script.
    public static void SetFluxConfig (byte[] data, bool fullReset)
    {
      ConfigSync.Set (data, fullReset);
    }

    // read the WIBU code for the given machine
    public static string GetWibu (int machineID)
    {
      return Permit.GetWibu (machineID);
    }

    // editor events defined in Sys so they won't get lost
    public static event EventHandler EditorClosed;
    public static event EventHandler EditorActivated;
    // event called when a flow-state has changed
    public static event Action<object, ETrigger> WorkFlowChanged;

    // relay a workflow trigger as a wrapped event
    static void TriggerExternal (object o, ETrigger trigger)
    {
      WorkFlowChanged?.Invoke (Wrap (o), trigger);
    }

    // set boost materials
    public static void SetBoostMaterials(IEnumerable<string> materials)
    {
      // The sequence is materialized once, so a lazy source is enumerated only a single time.
      var materialsList = materials.ToArray();

      //if there's no boost materials specified, do not create and write the boost-materials.txt file
      if (materialsList.Length == 0)
        return;

      // write the boost materials list to the recent folder in the data dir
      Directory.CreateDirectory (FX.DataDir + "/Recent");
      // The file is overwritten with one material per line.
      File.WriteAllLines (FX.DataDir + "/Recent/boost-materials.txt", materialsList);
    }

    // convects the warning flags of the cut status into their multilangual equivalent
    public static List<Dictionary<ELanguage, string>> TranslateCutStatus (ECutStatus cutStatus)
    {
      // split the warging flag into the indiviual dic entries as a flat map
      var translations = cutStatus.Split ().Select (warning => warning.AllTranslations ());
      // If any single warning lacks translations, the result is an empty list for the whole
      // status, never a partial one.
      return translations.Any (x => x == null) ? new List<Dictionary<ELanguage, string>> () : translations.Select (x => x.ToDictionary (kv => kv.Key, kv => kv.Value)).ToList ();
    }

    static void OnSelectionChanged (object sender, EventArgs e)
    {
      SelectionChanged?.Invoke (Wrap (Selection));
    }

    // print a message through the registered out printer
    static void OutPrint (EOut severity, string message, params object [] args)
    {
      // When no printer is set, the whole call is skipped, including the formatting. Otherwise the
      // message must be a valid format string for the args given.
      sOutPrinter?.Invoke (severity , string.Format (message, args));
    }

    static Action<EOut, string> sOutPrinter;
    public static Action<EOut, string> OutPrinter { set { sOutPrinter = value; } }

    /// <summary>
    /// Maps a core object to its API wrapper. Null and bare object instances give null, and types
    /// with no registered wrapper come back unchanged.
    /// </summary>
    static object Wrap (object raw)
    {
      // ignore null (undefined) objects
      if (raw == null)
        return null;

      // ignore plain object instances
      if (raw.GetType () == typeof (object))
        return null;

      // initialize wrapper methods table on demand
      if (sWrappers == null)
      {
        // The tables are built once by scanning this assembly with reflection. Unwrap relies on
        // this step, so it calls Wrap first when the tables are still empty.
        sWrappers = new Dictionary<Type, MethodInfo> ();
        sUnwrappers = new Dictionary<Type, FieldInfo> ();
        foreach (Type t in typeof (Sys).Assembly.GetTypes ())
        {
          // add all wrap methods
          MethodInfo m = t.GetMethod ("Wrap", BindingFlags.Static | BindingFlags.NonPublic);
          // Only a static non-public Wrap with exactly one parameter counts, and it is keyed by
          // that parameter's type. If two types declare Wrap for the same parameter type, the last
          // one scanned wins.
          if (m != null && m.GetParameters ().Length == 1)
            sWrappers [m.GetParameters ()[0].ParameterType] = m;

          // add unwrap field
          FieldInfo f = t.GetField ("Q", BindingFlags.NonPublic | BindingFlags.Instance);
          // Every type with a Q field gets an entry here, keyed by the wrapper type itself.
          // Unwrap reads the instance field Q from it.
          if (f != null)
            sUnwrappers [t] = f;
        }
      }

      // wrap from local object
      if (raw is VModel vm)
        raw = vm.Obj;

      // warp from internal object
      if (raw != null && sWrappers.TryGetValue (raw.GetType (), out MethodInfo wrapper))
        raw = wrapper.Invoke (null, new object [] { raw });

      // Without a matching wrapper the object is returned as is, so a caller may receive a raw
      // core object.
      return raw;
    }

    static Dictionary<Type, MethodInfo> sWrappers;
    static Dictionary<Type, FieldInfo> sUnwrappers;

    /// <summary>
    /// Only these three core types are wrapped. Anything else gives null, and the editor relays
    /// then skip raising their event.
    /// </summary>
    internal static object WrapCore (object coreObj)
    {
      return coreObj switch {
        Flux.Part          v => Part.Wrap (v),
        Flux.Layout        v => Layout.Wrap (v),
        Flux.NestJob       v => NestJob.Wrap (v),
        _ => null,
      };
    }
  }

  // application ID
  public static class FluxApp
  {
    // false if app closed
    public static bool IsRunning {
      // The app counts as running while its named mutex exists, and the same id is used as the
      // pipe name.
      get { return Mutex.TryOpenExisting (sAppId, out _); }
    }

    // submit a job to the running app
    public static void SubmitScriptFile (string file, int timeoutMS)
    {
      using (var p = new NamedPipeClientStream (".", sAppId, PipeDirection.Out))
      {
        // Connect throws if the server pipe is not available within timeoutMS.
        p.Connect (timeoutMS);
        // framed as the app's pipe reads it: a 4-byte length, then the UTF-8 text
        var bytes = System.Text.Encoding.UTF8.GetBytes ("-script[<sep>]" + file);
        p.Write (BitConverter.GetBytes (bytes.Length));
        p.Write (bytes);
      }
    }

    static readonly string sAppId = "meta-flux";
  }

  // TSO batch
  class TSOBatch
  {
    Flux.TSOBatch mJob;
    int mIndex;

    /// <summary>
    /// Study holds the two variants interleaved: even slots are variant 1 and odd slots are variant
    /// 2. For example, Study = {setups1, setups2, mounts1, mounts2, pieces1, pieces2}.
    /// </summary>
    [Rep(1122)] public int CSetups1 { get { return mJob.Study[0]; } }
    [Rep(1123)] public int CMounts1 { get { return mJob.Study[2]; } }
    [Rep(1124)] public int CPieces1 { get { return mJob.Study[4]; } }
    [Rep(1125)] public int CSetups2 { get { return mJob.Study[1]; } }
    [Rep(1126)] public int CMounts2 { get { return mJob.Study[3]; } }
    [Rep(1127)] public int CPieces2 { get { return mJob.Study[5]; } }
    /// <summary>
    /// A blank filename shows as "&lt;Untitled&gt;". Otherwise the extension is dropped and forward
    /// slashes become backslashes.
    /// </summary>
    [Rep(EGTag.Name)] public string Name { get { return mJob.Filename.IsBlank () ? "<Untitled>" : Path.GetFileNameWithoutExtension (mJob.Filename).Replace('/', '\\'); } }
    [Rep(1098)] public string Filename { get { return mJob.Filename; } }
    /// <summary>
    /// A blank filename shows as "&lt;Unknown&gt;". The directory part uses backslashes.
    /// </summary>
    [Rep(1115)] public string Folder { get { return mJob.Filename.IsBlank () ? "<Unknown>" : Path.GetDirectoryName (mJob.Filename).Replace ('/', '\\'); } }
    [Rep(1128)] public int PartCount { get { return mJob.Data.Count; } }
    [Rep(1110)] public int SetupCount { get { return mJob.Setups.Length; } }
    [Rep(1116)] public TSOSummary Summary { get { return new TSOSummary (mJob); } }
    [Rep(1117)] public TSOSlice Slice { get { return new TSOSlice (mJob, mIndex); } }
    /// <summary>
    /// The slice index is read from the job's RepIndex once, here. Later changes to RepIndex do not
    /// reach this report object.
    /// </summary>
    public TSOBatch (Flux.TSOBatch job) { mIndex = (mJob = job).RepIndex; }
  }

  // TSO bend setup
  class TSOBendSetup
  {
    Flux.TSOBatch mJob;
    Flux.BendSetup mSetup;

    [Rep(1120)] public int SetupNo { get { return mSetup.OptimizeID; } }
    [Rep(1119)] public IPictureSource Image { get { return new BendSetupPicture (mSetup); } }
    [Rep(1121)] public string PartsUsedBy {
      get {
        var indicies = new List<int> ();
        // Part numbers are 1-based. If parts 0 and 2 use this setup's OptimizeID, the list holds 1
        // and 3.
        for (int i = 0; i < mJob.Data.Count; i++)
          if (mJob.Data [i].Part.BendTech.Setups.Any (a => a.OptimizeID == mSetup.OptimizeID))
            indicies.Add (i + 1);
        return indicies.ToCSV (", ", "'");
      }
    }
    public TSOBendSetup (Flux.TSOBatch job, Flux.BendSetup setup) { mJob = job; mSetup = setup;}
  }

  // TSO summary
  class TSOSummary
  {
    Flux.TSOBatch mJob;

    [Rep(1099)] public TSOPart [] Parts { get {  return mJob.Data.Numbered ().Select (a => new TSOPart (a.Item1, a.Item2)).ToArray (); } }
    [Rep(1111)] public TSOBendSetup [] Setups { get { return mJob.Setups.Select (a => new TSOBendSetup (mJob, a)).ToArray (); } }
    [Rep(1113)] public TSOTool [] Tools { get {  return mJob.GetTools ().Numbered ().Select (a => new TSOTool (a.Item1, a.Item2)).ToArray (); } }

    public TSOSummary (Flux.TSOBatch job) { mJob = job; }
  }

  // TSO slice
  class TSOSlice
  {
    Flux.TSOBatch mJob;
    int mIndex;

    /// <summary>
    /// The displayed setup number is 1-based, so index 0 is labelled with text 1120 followed by
    /// "1".
    /// </summary>
    [Rep(1109)] public string SetupName { get { return 1120.XL () + (mIndex + 1).ToString (); } }
    /// <summary>
    /// mIndex must be a valid index into mJob.Setups, or this getter throws.
    /// </summary>
    [Rep(673)] public BendSetup Setup { get { return new BendSetup (mJob.Setups [mIndex]); } }
    [Rep(1099)] public TSOPart [] Parts { get { return mJob.GetParts (mIndex).Numbered ().Select (a => new TSOPart (a.Item1, a.Item2)).ToArray (); } }
    [Rep(1113)] public TSOTool [] Tools { get { return mJob.GetTools (mIndex).Numbered ().Select (a => new TSOTool (a.Item1, a.Item2)).ToArray (); } }

    public TSOSlice (Flux.TSOBatch job, int index) { mJob = job; mIndex = index; }
  }

  // TSO part
  class TSOPart
  {
    [Rep(1118)] public readonly int Index;

    IPictureSource mImage;
    Flux.TSOBatch.PartData mData;
    Flux.BendTech mTech;
    Flux.Part mPart;

    [Rep(EGTag.Size)] public Size3 Size {
      get {
        var b = new Size3 (new Bound3 (mPart.Model.Bound));
        // Each dimension of the model bound is rounded on its own.
        return new Size3 (b.X.Round (), b.Y.Round (), b.Z.Round ());
      }
    }
    [Rep(1101)] public int Bends { get { return mTech.ValidOps.Count; } }

    [Rep(EGTag.Name)] public string Name { get { return mPart.DisplayName; } }
    [Rep(1102)] public string Filename { get { return mData.OriginalFile; } }
    /// <summary>
    /// The picture is created on first access and reused afterwards.
    /// </summary>
    [Rep(1100)] public IPictureSource Image { get { return mImage ?? (mImage = new PartModelPicture (mPart)); } }

    /// <summary>
    /// Index is stored 1-based for the report, so the element at position 0 reports 1.
    /// </summary>
    public TSOPart (Flux.TSOBatch.PartData data, int index) { mData = data; Index = index + 1; mTech = (mPart = data.Part).BendTech; }
  }

  // TSO tool
  class TSOTool
  {
    [Rep(1118)] public readonly int Index;

    IPictureSource mImage;
    Flux.TSOBatch.ToolData mData;
    Flux.BTool mTool;

    [Rep(EGTag.Name, AutoInclude=true)] public string Name { get { return mTool.Name; } }
    [Rep(1100, AutoInclude=true)] public IPictureSource Image { get { return mImage ?? (mImage = new BendToolPicture (mTool)); } }
    /// <summary>
    /// Sums quantity times length over all pieces. For example, 2 × 500 plus 1 × 800 gives 1800.
    /// </summary>
    [Rep(1104)] public float TotalLength { get { return mData.Pieces.Sum (a => a.Qty * a.Length); } }
    /// <summary>
    /// Pieces are listed longest first, using each piece's string form.
    /// </summary>
    [Rep(1106, AutoInclude=true)] public string PieceList { get { return string.Join (", ", from p in mData.Pieces orderby p.Length descending select p); } }
    [Rep(1107)] public BTool.CatalogPiece [] Pieces { get { return (from p in mData.Pieces select new BTool.CatalogPiece (p)).ToArray (); } }

    /// <summary>
    /// Index is stored 1-based, as in TSOPart.
    /// </summary>
    public TSOTool (Flux.TSOBatch.ToolData data, int index) { mTool = (mData = data).Tool; Index = index + 1; }
  }
}

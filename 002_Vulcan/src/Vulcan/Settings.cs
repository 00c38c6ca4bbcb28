/*
 * Static application state for one machine: settings loaded on first use, machine limits and
 * flags, a laser-parameter export, floating drawing-panel placement, and restart helpers. Reading
 * GeneralSettings loads the stored settings, normalizes axis signs and PLC key ids, writes them
 * back, and then pushes display, theme and axis-limit values into shared library flags through
 * PopulateSettings. Setting Machine afterwards rebuilds the program-control bit map and copies
 * X/Y/Z homing offsets from the axis list that PopulateSettings stored, so the settings must be
 * loaded before a machine is assigned for offsets to appear. Program checkout state lives in one
 * shared flag, so each CanCheckOut is meant to be paired with a Checkin.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Threading;
using System.Xml.Linq;

using Flux;
using Flux.API;
using Sheaf;

using CAMLib;
using CUILib;
using PelbeRex;
using static Flux.LaserDBExchange;
using static CUILib.UILib;
using Toast = CUILib.Toast;
using Path = System.IO.Path;

using System.Runtime.InteropServices;
namespace Vulcan
{
  using static Log;
  using static Lib;
  using static CAMLibLangUtils;
  using static LangUtils;

  /// <summary>
  /// Static settings hub, so every member works on process-wide state. Several static field
  /// initializers read GeneralSettings, so the first access to any member of this type triggers the
  /// settings load.
  /// </summary>
  [PStatic] public class Settings
  {
    /// <summary>
    /// Borderless floating window that hosts the drawing scene. It is created by InitLuxPanel and
    /// then positioned over a host panel by LoadLuxPanel.
    /// </summary>
    public static Window LuxPanel { get; private set; }

    private static IMachine sMachine;
    /// <summary>
    /// Assigning a machine publishes the settings version and work area to Lib, rebuilds
    /// ProgramControls, and then, only for a non-null value, resolves CutMac from the machine id
    /// and rebuilds the homing offsets.
    /// </summary>
    public static IMachine Machine
    {
      get { return sMachine; }
      set
      {
        sMachine = value;
        Lib.SettingsVersion = Version;

        // WorkArea reads Settings.Machine, which at this point already returns the new value.
        Lib.WorkArea = WorkArea;
        PopulatePrgCtrls();

        // CutMac and homing offsets are set only when the value is non-null.
        bool hasMachine = sMachine != null;
        if (hasMachine)
          CutMac = Flux.API.CutMachine.Get(Convert.ToInt32(sMachine.Machine.Id));

        // sAxisSettings is filled only by PopulateSettings, so homing offsets are rebuilt only if
        // GeneralSettings was loaded before this assignment. Axis entries whose names are not X, Y
        // or Z are ignored.
        if (sAxisSettings != null && hasMachine)
        {
          // A fresh list replaces any offsets left over from an earlier assignment.
          sMachine.HomingOffset = new List<Tuple<EAxis, double>>();
          foreach (var item in sAxisSettings)
          {
            if (Enum.TryParse(item.AxisName, out EAxis axis) && (axis == EAxis.X || axis == EAxis.Y || axis == EAxis.Z))
              sMachine.HomingOffset.Add(new (axis, item.HomingOffset));
          }
        }
      }
    }

    /// <summary>
    /// Default step sizes that callers may replace.
    /// </summary>
    public static double[] StepSizes { get; set; } = { 1, 5, 20, 1, 5, 15 };

    /// <summary>
    /// Maps each program-control command to its status input word, output word and bit position. It
    /// is rebuilt by PopulatePrgCtrls on every Machine assignment.
    /// </summary>
    public static Dictionary<ECmd, (short input, short output, int shift)> ProgramControls { get; private set; }
    public static Flux.API.CutMachine CutMac { get; private set; }
    /// <summary>
    /// Backed by the two fields initialized from the display settings. The setter truncates to
    /// whole pixels, so a width of 1280.7 is stored as 1280.
    /// </summary>
    public static Size ScreenSize
    {
      get { return new Size(sScreenWidth, sScreenHeight); }
      set
      {
        sScreenWidth = (int)value.Width;
        sScreenHeight = (int)value.Height;
      }
    }
    public static string Version
    {
      get {
        if (sVersion == null)
        {
          var ver = typeof(Settings).Assembly.GetName().Version;
          sVersion = ver.Revision == 0 ? $"Rev {ver.Build}" : $"Rev {ver.Build}.{ver.Revision}";
        }
        return sVersion;
      }
    }
    private static string sVersion;

    /// <summary>
    /// Lazily loads and prepares the settings on first read; later reads return the cached object.
    /// The setter replaces the cache without running any of this preparation.
    /// </summary>
    public static GenSettings GeneralSettings
    {
      get
      {
        if (sGenSettings == null)
        {
          // The item list is positional: 0 is the general settings, 1 the axis list, and 2 and 3
          // are lists whose first elements are the technology and PLC settings.
          var items = MLib.LoadSettings();
          sGenSettings = items[0] as GenSettings;
          var axisels = items[1] as List<AxisSettings>;
          // Runs once per process. Each axis stores its sign as a direction plus a non-negative
          // magnitude: Positive with -5 increments becomes Negative with 5, and Negative with 5
          // stays Negative with 5. The homing sequence value is folded into HomingDirection in the
          // same way.
          if (siInit)
          {
            foreach (var item in axisels)
            {
              bool posDir = item.CountDirection == AxisSettings.EDirection.Positive && item.IncrementsPerDistance >= 0;
              item.IncrementsPerDistance = Math.Abs(item.IncrementsPerDistance);
              item.CountDirection = posDir ? AxisSettings.EDirection.Positive : AxisSettings.EDirection.Negative;
              item.HomingMode = item.HomingMode;
              int val = (int)item.HomingDirectionAndSequence;
              posDir = item.HomingDirection == AxisSettings.EDirection.Positive && val >= 0;
              item.HomingDirectionAndSequence = (AxisSettings.EHomingSequence)Math.Abs(val);
              item.HomingDirection = posDir ? AxisSettings.EDirection.Positive : AxisSettings.EDirection.Negative;
            }
            // Cleared so that a later reload (after the cache is reset through the setter) does
            // not fold the signs a second time.
            siInit = false;
          }

          // The laser power limit comes from the axis named LPC1. If that axis is absent,
          // LaserPower keeps its previous value.
          var lpcAxis = axisels.FirstOrDefault(x => x.AxisName == "LPC1");
          if (lpcAxis != null)
            LaserPower = lpcAxis.MaxLaserPower;

          var tmpDB = ((items[2] as List<object>)[0] as TechnologySettings).MachineDatabase;
          var plcPag = (items[3] as List<object>)[0] as PLCSettings;
          var plcOption = plcPag.PLCOptions;
          LaserType = plcOption.LaserType;
          HeadType = plcOption.LaserCutHeadType;
          Lib.IsNanoJointNotSupported = !plcOption.NanoJoints;
          // The display language code is mapped to the CAMLib enum by name, so a code with no
          // matching name there makes Enum.Parse throw.
          CAMLibLangUtils.Language = (CAMLib.ELangCode)Enum.Parse(typeof(CAMLib.ELangCode), sGenSettings.Display.LangCode.ToString());
          // Called before the loop below, which reads the Lib info tables.
          GetPLCKeysInfo();
          // Ensure PLC Setting is in sync with DB Controller state
          for (int i = 1; i < 13; i++)
          {
            var plcKeys = plcPag.PLCKeys.GetPLCKeys(i).Where(x => x.Function != null);
            Tuple<int, string, string> ctrlKey = null;
            foreach (var key in plcKeys)
            {
              ctrlKey = null;
              switch (key.Type)
              {
                case PLCKeyType.EPLCKeyState.MachineControl:
                  // A key matches the info entry whose id equals its TextId plus 100. On a match
                  // TextId takes that id, so TextId 5 with an entry 105 becomes 105. Keys of other
                  // types, or keys with no matching entry, keep their id.
                  ctrlKey = Lib.MachineControlInfo.FirstOrDefault(x => x.Item1 == key.TextId + 100);
                  break;
                case PLCKeyType.EPLCKeyState.ProgramSelection:
                  ctrlKey = Lib.ProgramSelectionInfo.FirstOrDefault(x => x.Item1 == key.TextId + 100);
                  break;
                case PLCKeyType.EPLCKeyState.PalletControl:
                  ctrlKey = Lib.PalletControlInfo.FirstOrDefault(x => x.Item1 == key.TextId + 100);
                  break;
                case PLCKeyType.EPLCKeyState.ServiceProgram:
                  ctrlKey = Lib.ServicePrgInfo.FirstOrDefault(x => x.Item1 == key.TextId + 100);
                  break;
              }
              if (ctrlKey != null)
                key.TextId = ctrlKey.Item1;
            }
          }

          // A missing machine database is replaced by a default one and attached to the technology
          // settings, so the save below writes it out.
          if (tmpDB == null)
          {
            var tel = (items[2] as List<object>)[0] as TechnologySettings;
            tmpDB = tel.MachineDatabase = new MachineDatabase() { DatabaseType = MachineDatabase.EDatabaseType.Default };
          }
          // Persists the normalized axis values, the renumbered key ids and any newly created
          // database.
          MLib.SaveSettings(items);
          Lib.IsTrumpfLTTDB = tmpDB.DatabaseType == MachineDatabase.EDatabaseType.TrumpfLTT;
          Lib.LoadingType = (byte)sGenSettings.MachineSettings.LoadingType;
          Lib.IsAxisKORDownload = sGenSettings.MachineSettings.DownloadToNC;
          Lib.ShowPLCServiceMsgs = CUILib.Experimental.ShowPLCServiceMsgs;
          Lib.IsLORMETORTheme = sGenSettings.Display.ThemeType == DisplaySettings.EThemeType.LORMETOR;
          // Runs last, after every Lib flag above is set, and stores the axis list that the
          // Machine setter uses for homing offsets.
          PopulateSettings(items);
        }
        return sGenSettings;
      }
      set { sGenSettings = value; }
    }
    private static GenSettings sGenSettings;
    private static List<AxisSettings> sAxisSettings;
    /// <summary>
    /// True until the first load has normalized the axis signs.
    /// </summary>
    private static bool siInit = true;
    public static LaserTableConfigurator.LaserDBBook LaserBook { get; set; }
    public static TrumpfLaserDBData LaserDBData { get; set; }
    public static TrumpfLaserDBData DefaultDBData { get; set; }
    public static TrumpfLaserDBData TrumpfDefaultDBData { get; set; }
    public static bool UseExternalKeys { get; set; }
    public static bool UseExternalOverride { get; set; }
    /// <summary>
    /// Read only from the current machine, so reading it while Machine is null fails.
    /// </summary>
    public static Size2 WorkArea { get { return new Size2(Settings.Machine.Machine.X.MaxLimit, Settings.Machine.Machine.Y.MaxLimit); } }
    public static double XLimitNeg { get; private set; }
    public static double XLimitPos { get; private set; }
    public static double YLimitNeg { get; private set; }
    public static double YLimitPos { get; private set; }
    public static double ZLimitNeg { get; private set; }
    public static double ZLimitPos { get; private set; }
    public static bool IsPLCPgmActive { get; set; } = false;
    public static DisplaySettings.EThemeType ThemeType
    {
      get { return sThemeType; }
      set { sThemeType = value; }
    }
    /// <summary>
    /// These initializers run while the type is initialized and pull the display settings through
    /// GeneralSettings. Because PopulateSettings replaces a zero width or height with 1280 or 1024
    /// first, ScreenSize starts with those defaults.
    /// </summary>
    private static double sScreenWidth = GeneralSettings.Display.Width;
    private static double sScreenHeight = GeneralSettings.Display.Height;
    private static DisplaySettings.EThemeType sThemeType = GeneralSettings.Display.ThemeType;

    public static PLCOptions.ELaserType LaserType { get; private set; }
    public static PLCOptions.ELaserCutHeadType HeadType { get; private set; }
    public static double LaserPower { get; private set; }

    /// <summary>
    /// Whether the last Checkout succeeded. Checkin uses it to decide whether to release anything.
    /// </summary>
    private static bool _checkedOut = false;

    #region Methods
    /// <summary>
    /// Returns false for a null program without any message. Otherwise it tries the checkout and
    /// shows an error toast when the program is already checked out elsewhere.
    /// </summary>
    public static bool CanCheckOut(Flux.API.Layout pgm, ECheckoutReason reason)
    {
      if (pgm == null) return false;

      var ok = Checkout(pgm, reason);
      if (!ok)
        Toast.Error(EMsg.LytCheckedOut.X());
      return ok;
    }
    /// <summary>
    /// Overwrites the shared flag on every attempt, so a failed attempt also clears an earlier
    /// successful checkout.
    /// </summary>
    private static bool Checkout(Flux.API.Layout pgm, ECheckoutReason reason)
    {
      _checkedOut = CUILib.Settings.PgmSrc.Checkout(pgm?.Filename, reason);
      return _checkedOut;
    }
    /// <summary>
    /// Releases the program only if the last checkout succeeded, and always resets the flag so a
    /// second call does nothing.
    /// </summary>
    public static void Checkin(Flux.API.Layout pgm)
    {
      if (_checkedOut)
        CUILib.Settings.PgmSrc.Checkin(pgm?.Filename);
      _checkedOut = false;
    }
    public static bool IsProductionPlanActive { get; set; } = false;
    /// <summary>
    /// Returns the stored list and calls the loader only when the field is null. The field starts
    /// as an empty list.
    /// </summary>
    public static List<Tuple<string, NCCodeFile>> ProductionPlanNCCodes
    {
      get
      {
        if (sProductionPlanNCCodes != null)
          return sProductionPlanNCCodes;
        GetProductionPlanNCCodes();

        return sProductionPlanNCCodes;
      }
    }
    private static List<Tuple<string, NCCodeFile>> sProductionPlanNCCodes = new List<Tuple<string, NCCodeFile>>();
    public static double MaxLaserPower { get; set; } = 0;

    /// <summary>
    /// Builds one laser database page for each usable row of the loaded LTT data and saves the book
    /// for the current cut machine. It then writes an XML copy and shuts the application down if
    /// the result or either default dataset is empty. CutMac and LaserDBData must already be set.
    /// </summary>
    public static void ExportTrumpfLTT()
    {
      var mid = CutMac.Id;
      var book = new LaserDBBook(mid, [0, 1, 2, 3, 4, 5, 6, 7], [6, 7, 9, 10, 11, 13, 14, 15]);

      // The book is created for CutMac's id with two fixed index sets that are passed through
      // unchanged.
      LaserDBData.FilterLTTs();
      var laserData = LaserDBData;
      var ruleDatum = laserData.RuleDatum;
      var pageNames = new HashSet<string>();
      // A row is skipped when it has no rule name, when no material matches the text before its
      // first '-', when the rule is not found, or when its page name was already exported. Because
      // of the last check, the first row with a given page name wins.
      foreach (var LTT in laserData.LTTDatum)
      {
        var gc = LTT.General;
        if (gc.RuleName == null)
          continue;
        var mat = Material.Find(gc.Material.Split('-')[0], true);
        if (mat == null)
          continue;
        var rule = ruleDatum.FirstOrDefault(x => x.Name == gc.RuleName);
        if (rule == null)
          continue;
        var pageName = gc.PageName;
        if (pageNames.Contains(pageName))
          continue;
        // Any PreferredLoop other than 1 counts as an outer loop, and this picks the direction of
        // round corner loops below.
        var isOuterLoop = rule.PreferredLoop != 1;
        // Approach types are looked up by the rule's 1-based approach code, so code 1 gives [0]
        // and code 2 gives [Transition, PerpToContour].
        var appTypes = new Sheaf.EAppType[][] { [0], [Sheaf.EAppType.Transition, Sheaf.EAppType.PerpToContour], [0, Sheaf.EAppType.Transition, Sheaf.EAppType.PerpToContour], [Sheaf.EAppType.Transition, Sheaf.EAppType.PerpToContour, 0] };
        var cc = LTT.GeneralCut;
        var cc1 = LTT.CuttingLargeContour;
        var cc2 = LTT.CuttingMediumContour;
        var cc3 = LTT.CuttingSmallContour;
        var ccV = LTT.Vaporize;
        var ccM = LTT.Marking;
        var ccDM = LTT.DotMarking;
        var ccP = LTT.PierceNormal;
        // The gas type is matched by enum name, so a GasType whose text has no counterpart in
        // EGasTypes makes Enum.Parse throw.
        var gasType = (EGasTypes)Enum.Parse(typeof(EGasTypes), cc.GasType.ToString());
        var procType = ELaserProcessTypes.Cutting;
        // Process codes 1 to 11 select a specific process, and any other code keeps Cutting.
        switch (gc.ProcType)
        {
          case 1: procType = ELaserProcessTypes.PlasmaCutting; break;
          case 2: procType = ELaserProcessTypes.FilamentCutting; break;
          case 3: procType = ELaserProcessTypes.ArialAbalation; break;
          case 4: procType = ELaserProcessTypes.Nanofilm; break;
          case 5: procType = ELaserProcessTypes.Engraving; break;
          case 6: procType = ELaserProcessTypes.Perforation; break;
          case 7: procType = ELaserProcessTypes.Marking; break;
          case 8: procType = ELaserProcessTypes.Scoring; break;
          case 9: procType = ELaserProcessTypes.Punching; break;
          case 10: procType = ELaserProcessTypes.LayerEtching; break;
          case 11: procType = ELaserProcessTypes.Patterning; break;
          default: break;
        }
        // Pages are numbered from 1 in the order they are added.
        var page = new LaserDBPage(book.Pages.Count + 1, book, mat, (float)gc.Thickness, pageName)
        {
          FocalLength = (float)gc.Lens,
          Lense = LTT.CuttingHeadData.NozzleType.ToString().Replace("Point", "."),
          GasType = gasType,
          ProcType = procType,
        };
        // Only codes 2, 3, 4 and 6 set an option, and all other codes mean None.
        page.ProcOptions = gc.ProcOptions switch
        {
          2 => ELaserProcessOptions.BridgeCutting,
          3 => ELaserProcessOptions.DoubleLaser,
          4 => ELaserProcessOptions.DoubleFrequency,
          6 => ELaserProcessOptions.HighSpeed,
          _ => ELaserProcessOptions.None,
        };
        // The nano-joint flag is added on top of that option when the large-contour set has a
        // positive nano-joint power.
        if (cc1.NanojointPower > 0)
          page.ProcOptions |= ELaserProcessOptions.NanoJoint;
        page.Film = gc.Film switch
        {
          1 => Sheaf.EFilm.Black,
          2 => Sheaf.EFilm.Silver,
          _ => Sheaf.EFilm.None
        };
        page.SurfaceTreatment = gc.SurfaceTreatment switch
        {
          1 => Sheaf.ETreatment.Hand,
          2 => Sheaf.ETreatment.Galvanized,
          3 => Sheaf.ETreatment.Polished,
          4 => Sheaf.ETreatment.Anodized,
          _ => Sheaf.ETreatment.None
        };
        page.AccelerationLimit = (float)cc.CutAcceleration;
        // One text value for each parameter in LstLTTParameter.Parameters, matched by column id. A
        // missing numeric parameter becomes "-1", and a missing non-numeric one stays null.
        if (LTT.STAMMData != null)
        {
          page.STAMMData = new string[LstLTTParameter.Parameters.Length];
          for (int i = 0, cnt = LstLTTParameter.Parameters.Length; i < cnt; i++)
          {
            var par = LstLTTParameter.Parameters[i];
            var td = LTT.STAMMData.FirstOrDefault(x => x.Item1 == par.LstColumnId);
            if (td == null)
            {
              if (par.IsNumeric)
                page.STAMMData[i] = "-1";
              continue;
            }
            page.STAMMData[i] = td.Item2;
          }
        }
        #region Conditions
        // Condition ids start at 1 for each page and increase across the geometry and operation
        // conditions.
        int condId = 1;
        var geomCodes = new string[] { "GR", "MI", "KL" };
        var loopCodes = new string[] { "NOR" };
        var condDef1 = new string[] { "L", "M", "S", "L.R", "M.R", "S.R" };
        var condDef2 = new string[] { "Large", "Medium", "Small", "Large.R", "Medium.R", "Small.R" };
        var szContours = new float[] { 100, 50, 0 };
        // Produces one condition for each loop code and geometry code pair, which is 3 here. The
        // name index i*3+j picks "L", "M" and "S" (Large, Medium, Small) for the first loop code.
        for (int i = 0; i < loopCodes.Length; i++)
        {
          for (int j = 0; j < geomCodes.Length; j++)
          {
            var cond = new LaserCondition();
            cond.Kind = LaserCondition.EKind.Any;
            cond.LaserOp = 0;
            cond.Owner = page;
            // This size is provisional; the switch after the geometry branches overwrites it with
            // the rule's size for that geometry.
            cond.GeomSize = szContours[j];
            cond.Layer = condDef1[i * geomCodes.Length + j];
            cond.Name = condDef2[i * geomCodes.Length + j];
            cond.Val = new float[book.CCField.Length];
            cond.Id = condId++;
            var geomCode = geomCodes[j];
            var loopCode = loopCodes[i];
            // Geom and Curve store the array indexes (0 to 2 and 0) as values.
            cond.Val[(int)CCol.Geom] = j;
            cond.Val[(int)CCol.Curve] = i;
            cond.SHDict = new();
            if (geomCode == "GR")
            {
              // Large geometry uses the large-contour cut data and the rule's Large* fields.
              cond.Val[(int)CCol.Kerf] = (float)cc1.Kerf;
              var appRadius = rule.LargeAppRadius;
              var escRadius = rule.LargeEscRadius;
              cond.SHDict[SH.AppRadius] = appRadius;
              // Corner distances add radius and length rounded to two places, so radius 1.5 and
              // length 2.25 give 3.75. The escape angle is stored as 90 minus the rule's angle, so
              // 30 becomes 60.
              cond.SHDict[SH.AppDistToCorner] = (float)Math.Round(appRadius + rule.LargeAppLength, 2);
              cond.SHDict[SH.EscAngle] = 90.0f - rule.LargeEscAngle;
              cond.SHDict[SH.EscRadius] = escRadius;
              cond.SHDict[SH.EscDistToCorner] = (float)Math.Round(escRadius + rule.LargeEscLength, 2);
              // Only when ReducedApp is 2 is the second value read as a percentage and clamped to
              // 0 to 1, so 40 gives 0.4 and 150 gives 1. Otherwise the reduction is 0.
              cond.SHDict[SH.CutValveOpenReduction] = (float)(rule.LargeReducedApp == 2.0 ? (rule.LargeReducedApp2 / 100.0).Clamp(0, 1) : 0);
              cond.SHDict[SH.Pierce] = rule.LargePierce == 1.0f ? EPierce.Pulsing : EPierce.Pulseless;
              cond.SHDict[SH.PierceKeepOutZone] = rule.LargeNoPierceZone;
              cond.SHDict[SH.PierceMinDist] = rule.LargeMinDist;
              // An approach code outside 1 to 4 falls outside the appTypes table and throws.
              cond.SHDict[SH.ApproachType] = appTypes[rule.LargeApproachType - 1];
              cond.SHDict[SH.DwellAfterApproach] = rule.LargeDwellAfterApproach;
              if (rule.LargeIsPreCut == 1)
                cond.SHDict[SH.PreCutLen] = rule.PreCutLen;
              bool isRound = rule.LargeIsRound == 1;
              bool isLoop = rule.LargeIsLoop == 1;
              // Round plus loop chooses outward or inward round loops from isOuterLoop. Round
              // alone, loop alone and neither map to RoundLoops, Loops and Straight.
              if (isRound || isLoop)
              {
                if (isRound && isLoop)
                  cond.SHDict[SH.CornerDetours] = isOuterLoop ? Sheaf.ECornerDetours.RoundLoopsOut : Sheaf.ECornerDetours.RoundLoopsIn;
                else if (isRound)
                  cond.SHDict[SH.CornerDetours] = Sheaf.ECornerDetours.RoundLoops;
                else if (isLoop)
                  cond.SHDict[SH.CornerDetours] = Sheaf.ECornerDetours.Loops;
              }
              else
                cond.SHDict[SH.CornerDetours] = Sheaf.ECornerDetours.Straight;

              cond.SHDict[SH.CornerRoundingRadius] = new Flux.DRange(rule.LargeMinCornerRoundingRadius, rule.LargeMaxCornerRoundingRadius);
              var minLooprRadius = rule.LargeMinLoopRadius;
              var maxLoopRAngle = rule.LargeMaxRoundAngle;
              // The loop radius range runs from the minimum to twice it, so 2 gives 2 to 4. The
              // loop angle is 180 minus the maximum round angle, so 120 becomes 60.
              cond.SHDict[SH.CornerLoopRadius] = new Flux.DRange(minLooprRadius, minLooprRadius * 2);
              cond.SHDict[SH.CornerLoopAngle] = 180.0f - maxLoopRAngle;

              if (loopCode == "NOR")
              {
                cond.Val[(int)CCol.Power] = cc1.LaserPower;
                cond.Val[(int)CCol.Freq] = cc1.GatingFrequency;
                cond.Val[(int)CCol.Speed] = (float)cc1.Speed;
                cond.Val[(int)CCol.Nozzle] = (float)cc1.NozzleDistance;
                cond.Val[(int)CCol.GasP] = (float)cc1.GasPressure;
              }
              else if (loopCode == "RED")
              {
                cond.Val[(int)CCol.Power] = cc1.ReducedLaserPower;
                cond.Val[(int)CCol.Freq] = cc1.ReducedGatingFrequency;
                cond.Val[(int)CCol.Speed] = (float)cc1.ReducedSpeed;
                cond.Val[(int)CCol.Nozzle] = (float)cc1.ReducedNozzleDistance;
                cond.Val[(int)CCol.GasP] = (float)cc1.ReducedGasPressure;
              }
            }
            else if (geomCode == "MI")
            {
              // Medium geometry repeats the large-geometry mapping using the medium-contour cut
              // data and the Medium* rule fields.
              cond.Val[(int)CCol.Kerf] = (float)cc2.Kerf;
              var appRadius = rule.MediumAppRadius;
              var escRadius = rule.MediumEscRadius;
              cond.SHDict[SH.AppRadius] = appRadius;
              cond.SHDict[SH.AppDistToCorner] = (float)Math.Round(appRadius + rule.MediumAppLength, 2);
              cond.SHDict[SH.EscAngle] = 90.0f - rule.MediumEscAngle;
              cond.SHDict[SH.EscRadius] = escRadius;
              cond.SHDict[SH.EscDistToCorner] = (float)Math.Round(escRadius + rule.MediumEscLength, 2);
              cond.SHDict[SH.CutValveOpenReduction] = (float)(rule.MediumReducedApp == 2.0 ? (rule.MediumReducedApp2 / 100.0).Clamp(0, 1) : 0);
              cond.SHDict[SH.Pierce] = rule.MediumPierce == 1.0f ? EPierce.Pulsing : EPierce.Pulseless;
              cond.SHDict[SH.PierceKeepOutZone] = rule.MediumNoPierceZone;
              cond.SHDict[SH.PierceMinDist] = rule.MediumMinDist;
              cond.SHDict[SH.ApproachType] = appTypes[rule.MediumApproachType - 1];
              cond.SHDict[SH.DwellAfterApproach] = rule.MediumDwellAfterApproach;
              if (rule.MediumIsPreCut == 1)
                cond.SHDict[SH.PreCutLen] = rule.PreCutLen;
              bool isRound = rule.MediumIsRound == 1;
              bool isLoop = rule.MediumIsLoop == 1;
              if (isRound || isLoop)
              {
                if (isRound && isLoop)
                  cond.SHDict[SH.CornerDetours] = isOuterLoop ? Sheaf.ECornerDetours.RoundLoopsOut : Sheaf.ECornerDetours.RoundLoopsIn;
                else if (isRound)
                  cond.SHDict[SH.CornerDetours] = Sheaf.ECornerDetours.RoundLoops;
                else if (isLoop)
                  cond.SHDict[SH.CornerDetours] = Sheaf.ECornerDetours.Loops;
              }
              else
                cond.SHDict[SH.CornerDetours] = Sheaf.ECornerDetours.Straight;
              cond.SHDict[SH.CornerRoundingRadius] = new Flux.DRange(rule.MediumMinCornerRoundingRadius, rule.MediumMaxCornerRoundingRadius);
              var minLooprRadius = rule.MediumMinLoopRadius;
              var maxLoopRAngle = rule.MediumMaxRoundAngle;
              cond.SHDict[SH.CornerLoopRadius] = new Flux.DRange(minLooprRadius, minLooprRadius * 2);
              cond.SHDict[SH.CornerLoopAngle] = 180.0f - maxLoopRAngle;

              if (loopCode == "NOR")
              {
                cond.Val[(int)CCol.Power] = cc2.LaserPower;
                cond.Val[(int)CCol.Freq] = cc2.GatingFrequency;
                cond.Val[(int)CCol.Speed] = (float)cc2.Speed;
                cond.Val[(int)CCol.Nozzle] = (float)cc2.NozzleDistance;
                cond.Val[(int)CCol.GasP] = (float)cc2.GasPressure;
              }
              else if (loopCode == "RED")
              {
                cond.Val[(int)CCol.Power] = cc2.ReducedLaserPower;
                cond.Val[(int)CCol.Freq] = cc2.ReducedGatingFrequency;
                cond.Val[(int)CCol.Speed] = (float)cc2.ReducedSpeed;
                cond.Val[(int)CCol.Nozzle] = (float)cc2.ReducedNozzleDistance;
                cond.Val[(int)CCol.GasP] = (float)cc2.ReducedGasPressure;
              }
            }
            else if (geomCode == "KL")
            {
              // Small geometry repeats the same mapping using the small-contour cut data and the
              // Small* rule fields.
              cond.Val[(int)CCol.Kerf] = (float)cc3.Kerf;
              var appRadius = rule.SmallAppRadius;
              var escRadius = rule.SmallEscRadius;
              cond.SHDict[SH.AppRadius] = appRadius;
              cond.SHDict[SH.AppDistToCorner] = (float)Math.Round(appRadius + rule.SmallAppLength, 2);
              cond.SHDict[SH.EscAngle] = 90.0f - rule.SmallEscAngle;
              cond.SHDict[SH.EscRadius] = escRadius;
              cond.SHDict[SH.EscDistToCorner] = (float)Math.Round(escRadius + rule.SmallEscLength, 2);
              cond.SHDict[SH.CutValveOpenReduction] = (float)(rule.SmallReducedApp == 2.0 ? (rule.SmallReducedApp2 / 100.0).Clamp(0, 1) : 0);
              cond.SHDict[SH.Pierce] = rule.SmallPierce == 1.0f ? EPierce.Pulsing : EPierce.Pulseless;
              cond.SHDict[SH.PierceKeepOutZone] = rule.SmallNoPierceZone;
              cond.SHDict[SH.PierceMinDist] = rule.SmallMinDist;
              cond.SHDict[SH.ApproachType] = appTypes[rule.SmallApproachType - 1];
              cond.SHDict[SH.DwellAfterApproach] = rule.SmallDwellAfterApproach;
              if (rule.SmallIsPreCut == 1)
                cond.SHDict[SH.PreCutLen] = rule.PreCutLen;
              bool isRound = rule.SmallIsRound == 1;
              bool isLoop = rule.SmallIsLoop == 1;
              if (isRound || isLoop)
              {
                if (isRound && isLoop)
                  cond.SHDict[SH.CornerDetours] = isOuterLoop ? Sheaf.ECornerDetours.RoundLoopsOut : Sheaf.ECornerDetours.RoundLoopsIn;
                else if (isRound)
                  cond.SHDict[SH.CornerDetours] = Sheaf.ECornerDetours.RoundLoops;
                else if (isLoop)
                  cond.SHDict[SH.CornerDetours] = Sheaf.ECornerDetours.Loops;
              }
              else
                cond.SHDict[SH.CornerDetours] = Sheaf.ECornerDetours.Straight;
              cond.SHDict[SH.CornerRoundingRadius] = new Flux.DRange(rule.SmallMinCornerRoundingRadius, rule.SmallMaxCornerRoundingRadius);
              var minLooprRadius = rule.SmallMinLoopRadius;
              var maxLoopRAngle = rule.SmallMaxRoundAngle;
              cond.SHDict[SH.CornerLoopRadius] = new Flux.DRange(minLooprRadius, minLooprRadius * 2);
              cond.SHDict[SH.CornerLoopAngle] = 180.0f - maxLoopRAngle;

              if (loopCode == "NOR")
              {
                cond.Val[(int)CCol.Power] = cc3.LaserPower;
                cond.Val[(int)CCol.Freq] = cc3.GatingFrequency;
                cond.Val[(int)CCol.Speed] = (float)cc3.Speed;
                cond.Val[(int)CCol.Nozzle] = (float)cc3.NozzleDistance;
                cond.Val[(int)CCol.GasP] = (float)cc3.GasPressure;
              }
              else if (loopCode == "RED")
              {
                cond.Val[(int)CCol.Power] = cc3.ReducedLaserPower;
                cond.Val[(int)CCol.Freq] = cc3.ReducedGatingFrequency;
                cond.Val[(int)CCol.Speed] = (float)cc3.ReducedSpeed;
                cond.Val[(int)CCol.Nozzle] = (float)cc3.ReducedNozzleDistance;
                cond.Val[(int)CCol.GasP] = (float)cc3.ReducedGasPressure;
              }
            }
            cond.GeomSize = geomCode switch
            {
              "GR" => rule.LargeGeomSize,
              "MI" => rule.MediumGeomSize,
              _ => rule.SmallGeomSize
            };
            page.Conds.Add(cond);
          }
        }
        // Adds the vaporize, mark and dot-mark conditions with LaserOp 1, 2 and 3 and no geometry
        // size.
        var condCodes = new string[] { "ABD", "KEN", "KOE_GEO" };
        var condDef_11 = new string[] { "Vaporize", "Mark", "DotMark" };
        var condDef_22 = new string[] { "Vaporize", "Mark", "Dot-mark" };
        for (int i = 0; i < condCodes.Length; i++)
        {
          var cond = new LaserCondition();
          cond.Kind = LaserCondition.EKind.Any;
          cond.LaserOp = (short)(i + 1);
          cond.Owner = page;
          cond.GeomSize = 0;
          cond.Layer = condDef_11[i];
          cond.Name = condDef_22[i];
          cond.Val = new float[book.CCField.Length];
          // The id is taken before the power check, so a dropped condition leaves a gap in the
          // ids.
          cond.Id = condId++;
          var condCode = condCodes[i];
          cond.Val[(int)CCol.Geom] = 0;
          cond.Val[(int)CCol.Curve] = 0;
          cond.Val[(int)CCol.Kerf] = 0; // Kerf is 0 for non-geom conditions
          if (condCode == "ABD")
          {
            cond.Val[(int)CCol.Power] = ccV.LaserPower;
            // A condition whose power is -1 is dropped.
            if (i == 0 && cond.Val[(int)CCol.Power] == -1)
              continue;
            cond.Val[(int)CCol.Freq] = ccV.GatingFrequency;
            cond.Val[(int)CCol.Speed] = (float)ccV.Speed;
            cond.Val[(int)CCol.Nozzle] = (float)ccV.NozzleDistance;
            cond.Val[(int)CCol.GasP] = (float)ccV.GasPressure;
          }
          else if (condCode == "KEN")
          {
            cond.Val[(int)CCol.Power] = ccM.LaserPower;
            if (cond.Val[(int)CCol.Power] == -1)
              continue;
            cond.Val[(int)CCol.Freq] = ccM.GatingFrequency;
            cond.Val[(int)CCol.Speed] = (float)ccM.Speed;
            cond.Val[(int)CCol.Nozzle] = (float)ccM.NozzleDistance;
            cond.Val[(int)CCol.GasP] = (float)ccM.GasPressure;
          }
          else if (condCode == "KOE_GEO")
          {
            cond.Val[(int)CCol.Power] = ccDM.LaserPower;
            if (cond.Val[(int)CCol.Power] == -1)
              continue;
            cond.Val[(int)CCol.Freq] = ccDM.GatingFrequency;
            cond.Val[(int)CCol.Speed] = (float)ccDM.Speed;
            cond.Val[(int)CCol.Nozzle] = (float)ccDM.NozzleDistance;
            cond.Val[(int)CCol.GasP] = (float)ccDM.GasPressure;
          }
          page.Conds.Add(cond);
        }
        // Pierce and mark-point conditions number again from 1 and are offset by 1000, which keeps
        // them apart from the ids above.
        condId = 1;
        // Piercing
        var cutMac = (Flux.CutMachine)AuCurl.Load("C:/ProgramData/Lanmetec/Flux/Machine/" + mid + "/machine.curl");
        var hasFlag = cutMac.Cut.Flags.HasFlag(CutDef.EFlags.Sync);
        // Adds four pierce conditions in this order: pt 1 normal (1001), pt 1 gentle (1002), pt 0
        // normal (1003), pt 0 gentle (1004). pt is stored as the Thickness value.
        for (int pt = 1; pt >= 0; pt--)
        {
          for (int int_pier_san = 0; int_pier_san < 2; int_pier_san++)
          {
            var pcSuf = pt == 0 ? "" : "_pcs";
            var pierceCond = new LaserCondition();
            pierceCond.Kind = LaserCondition.EKind.PierData;
            pierceCond.LaserOp = int_pier_san == 0 ? (short)0 : (short)2;
            pierceCond.Owner = page;
            pierceCond.GeomSize = 0;
            pierceCond.Layer = "";
            pierceCond.Name = int_pier_san == 0 ? "Normal" : "Gentle";
            pierceCond.Val = new float[book.PCField.Length];
            pierceCond.Id = 1000 + condId++;
            page.Conds.Add(pierceCond);
            var truGen = int_pier_san == 0 ? "nor" : "san";
            // Dictionary keys are the prefix, a field name and the suffix, for example
            // "lt_einst_nor_" + "zeit" + "_pcs". With the Sync flag, the first normal pierce uses
            // the "lt2_einst_" prefix and the "_pcs_schnell" suffix. A key missing from PierceInfo
            // throws.
            var expr = "lt_einst_" + truGen + "_";
            if (hasFlag && int_pier_san == 0 && pt == 1)
            {
              pcSuf += "_schnell";
              expr = "lt2_einst_" + truGen + "_";
            }
            pierceCond.Val[(int)PCData.Distance] = ccP.PierceInfo[expr + "duesenabst" + pcSuf];
            pierceCond.Val[(int)PCData.GasPressure] = ccP.PierceInfo[expr + "gasdruck" + pcSuf];
            pierceCond.Val[(int)PCData.Thickness] = pt;
            pierceCond.Val[(int)PCData.PierceType] = int_pier_san;
            var pTime = ccP.PierceInfo[expr + "zeit" + pcSuf];
            // A pierce time of -1 is stored as 0.
            pierceCond.Val[(int)PCData.Time] = pTime == -1 ? 0 : pTime;
            pierceCond.Val[(int)PCData.BlastTime] = ccP.PierceInfo[expr + "ausblaszeit" + pcSuf];
            pierceCond.Val[(int)PCData.Oil] = ccP.PierceInfo[expr + "oel_sprueh" + pcSuf];
            pierceCond.Val[(int)PCData.Gas] = ccP.PierceInfo[expr + "gasart" + pcSuf];
          }
        }
        // Mark-point data comes from the dot-marking set and takes the next id after the pierce
        // conditions, which is 1005.
        var markCond = new LaserCondition();
        markCond.Kind = LaserCondition.EKind.PierData;
        markCond.LaserOp = 5;
        markCond.Owner = page;
        markCond.GeomSize = 0;
        markCond.Layer = "";
        markCond.Name = "MarkPt";
        markCond.Val = new float[book.PCField.Length];
        markCond.Id = 1000 + condId++;
        page.Conds.Add(markCond);
        markCond.Val[(int)PCData.Distance] = (float)ccDM.PointNozzleDistance;
        markCond.Val[(int)PCData.GasPressure] = (float)ccDM.PointGasPressure;
        markCond.Val[(int)PCData.Thickness] = 0;
        markCond.Val[(int)PCData.PierceType] = 0;
        markCond.Val[(int)PCData.Time] = (float)ccDM.PiercingTime;
        markCond.Val[(int)PCData.BlastTime] = 0;
        markCond.Val[(int)PCData.Oil] = 0;
        markCond.Val[(int)PCData.Gas] = (int)ccDM.PointGasType;
        page.SHDict = new();
        var cornerTime = cc.CornerCoolingTime;
        // Corner slowdown is enabled only when the cooling time is above 0.001, and the time is
        // stored either way.
        page.SHDict[SH.CornerSlowdown] = cornerTime > 0.001;
        page.SHDict[SH.CornerSlowdownTime] = cornerTime;
        book.Pages.Add(page);
        #endregion Conditions
        pageNames.Add(pageName);
      }
      // The book is saved and unloaded for this machine id before the XML copy is written to a
      // fixed data path.
      book.Save();
      LaserDBBook.Unload(mid);
      var XML = ToXML(book);
      XML.Save(@"C:\ProgramData\Lanmetec\Vulcan\Data\LDM\ExportedLTT.xml");
      // An empty export, or an empty default dataset, reports the error through a toast, red
      // console text and the log, and then shuts the application down.
      if (book.Pages.Count == 0 || DefaultDBData.LTTDatum.Count == 0 || TrumpfDefaultDBData.LTTDatum.Count == 0)
      {
        var msg = EMsg.LaserDBEmpty.X();
        Toast.Error(msg, 3000);
        Console.ForegroundColor = ConsoleColor.Red;
        Console.WriteLine(msg);
        Console.ResetColor();
        Log.Error(EModule.LaserDB, msg);
        Application.Current.Shutdown();
      }
    }

    /// <summary>
    /// Builds a small axis indicator with two arrows drawn from (5,5), one to the right and one
    /// upward. In portrait mode the drawing is turned by -90 degrees and the X and Y labels swap
    /// places. Portrait or run mode aligns the panel to the right.
    /// </summary>
    public static DockPanel GetAxisPanel(bool iRunMode = false)
    {
      DockPanel dpAxis = new DockPanel() { VerticalAlignment = System.Windows.VerticalAlignment.Bottom, Background = RunPageBgrd, HorizontalAlignment = System.Windows.HorizontalAlignment.Left, Margin = new Thickness(5) };
      if (Lib.IsPortraitMode || iRunMode)
        dpAxis.HorizontalAlignment = System.Windows.HorizontalAlignment.Right;
      System.Windows.Shapes.Path pathAxis = new System.Windows.Shapes.Path() { Data = Geometry.Parse("M 5,5 L 30,5 L 25,0 M 30,5 L 25,10 M 5,5 L 5,-20 L 0,-15 M 5,-20 L 10,-15 "), Stroke = Brushes.Black };
      if (Lib.IsPortraitMode)
      {
        pathAxis.RenderTransform = new RotateTransform(-90);
        pathAxis.Margin = new Thickness(30, 0, 0, 0);
      }
      dpAxis.Children.Add(pathAxis);
      DockPanel.SetDock(pathAxis, Dock.Bottom);
      var txtb_Z_X = new TextBlock() { Margin = Lib.IsPortraitMode ? new Thickness(32, 0, 0, 18) : new Thickness(2, 0, 0, 15), Text = Lib.IsPortraitMode ? "X" : "Y", Foreground = Brushes.Black };
      dpAxis.Children.Add(txtb_Z_X);
      DockPanel.SetDock(txtb_Z_X, Dock.Top);
      var txtb_A_Y = new TextBlock() { Margin = Lib.IsPortraitMode ? new Thickness(-2, 0, 0, -2) : new Thickness(35, 0, 0, -10), Text = Lib.IsPortraitMode ? "Y" : "X", Foreground = Brushes.Black };
      dpAxis.Children.Add(txtb_A_Y);
      return dpAxis;
    }
    /// <summary>
    /// Maps a MeasureAttribute's measure to its unit text. A null or non-measure attribute, and any
    /// measure not listed, give null, while None gives an empty string, so callers can tell "no
    /// unit" apart from "unknown".
    /// </summary>
    public static string GetUnitLegend(Attribute attr)
    {
      if (attr == null)
        return null;
      MeasureAttribute unit = attr as MeasureAttribute;
      if (unit == null)
        return null;
      switch (unit.Value)
      {
        case AllSettings.EMeasure.Force:
          return "kN";
        case AllSettings.EMeasure.Length:
          return "mm";
        case AllSettings.EMeasure.Speed:
          return "mm/min";
        case AllSettings.EMeasure.Time:
          return "ms";
        case AllSettings.EMeasure.StiffnessForce:
          return "µm/T";
        case AllSettings.EMeasure.Valve:
          return "DA";
        case AllSettings.EMeasure.Pressure:
          return "bar";
        case AllSettings.EMeasure.Percent:
          return "%";
        case AllSettings.EMeasure.Resolution:
          return "µm";
        case AllSettings.EMeasure.Time5:
          return "5ms";
        case AllSettings.EMeasure.Acceleration:
          return "ms";
        case AllSettings.EMeasure.Current:
          return "mA";
        case AllSettings.EMeasure.LengthMicron:
          return "µm";
        case AllSettings.EMeasure.Voltage:
          return "V";
        case AllSettings.EMeasure.VoltageInmV:
          return "mV";
        case AllSettings.EMeasure.Tonnage:
          return "Ton";
        case AllSettings.EMeasure.TimeInS:
          return "s";
        case AllSettings.EMeasure.TorqueConstant:
          return "Nm/A";
        case AllSettings.EMeasure.RotationalSpeed:
          return "rpm";
        case AllSettings.EMeasure.TimeInH:
          return "h";
        case AllSettings.EMeasure.TimeInMin:
          return "min";
        case AllSettings.EMeasure.CurrentInA:
          return "A";
        case AllSettings.EMeasure.RotationalDisplacement:
          return "cc/rev";
        case AllSettings.EMeasure.VolumeInCC:
          return "cc";
        case AllSettings.EMeasure.Torque:
          return "Nm";
        case AllSettings.EMeasure.BaudRate:
          return "kbps";
        case AllSettings.EMeasure.Angle:
          return "°";
        case AllSettings.EMeasure.TimeInMS:
          return "ms";
        case AllSettings.EMeasure.Power:
          return "Watts";
        case AllSettings.EMeasure.AccDec:
          return "m/sec²";
        case AllSettings.EMeasure.DegreeInCelsius:
          return "℃";
        case AllSettings.EMeasure.SpeedInM:
          return "m/min";
        case AllSettings.EMeasure.SpeedInAngle:
          return "°/min";
        case AllSettings.EMeasure.AccDecInAngle:
          return "°/sec²";
        case AllSettings.EMeasure.PressureInMilli:
          return "mbar";
        case AllSettings.EMeasure.StorageInGB:
          return "GB";
        case AllSettings.EMeasure.Frequency:
          return "Hz";
        case AllSettings.EMeasure.TimeInMicroS:
          return "µs";
        case AllSettings.EMeasure.None:
          return "";
        default:
          return null;
      }
    }
    /// <summary>
    /// Creates the drawing window and then shows and hides it at once. This gives it a presentation
    /// source, which LoadLuxPanel requires before it will place the window. The screen background
    /// colour is chosen from the theme type.
    /// </summary>
    public static void InitLuxPanel()
    {
      LuxPanel = new Window() { ShowInTaskbar = false, ShowActivated = false, WindowStyle = WindowStyle.None, ResizeMode = ResizeMode.NoResize };
      // Set the Lux background color based on theme type UI screen Theme (light or dark)
      Sys.ScreenBgrd = ThemeType == DisplaySettings.EThemeType.OBVIBEX ? new Color32(200, 200, 208) : new Color32(247, 247, 247);
      LuxPanel.Deactivated += (s, t) =>
      {
        // Ensure LuxPanel remains Topmost.  Can get behind MessageBox
        if (Lux.UIScene != null)
          LuxPanel.Topmost = true;
      };
      LuxPanel.Content = Lux.CreatePanel();
      LuxPanel.Show();
      LuxPanel.Hide();
    }
    /// <summary>
    /// Places the drawing window over dwgPanel, leaving out the pan-and-zoom strip and, if one is
    /// given, the axis panel height. For example, 1000 wide minus 60 gives 940. Nothing happens
    /// until both windows are connected to a presentation source.
    /// </summary>
    public static void LoadLuxPanel(DockPanel dwgPanel, PanAndZoomCtrl panZoomCtrl, DockPanel axisPanel, bool iError = false)
    {
      if (System.Windows.PresentationSource.FromVisual(dwgPanel) == null || System.Windows.PresentationSource.FromVisual(LuxPanel) == null)
        return;
      var width = dwgPanel.ActualWidth - panZoomCtrl.ActualWidth;
      LuxPanel.Width = width;
      var height = axisPanel == null ? dwgPanel.ActualHeight : dwgPanel.ActualHeight - axisPanel.ActualHeight;
      LuxPanel.Height = height;
      var p = dwgPanel.PointToScreen(new Point(0, 0));
      LuxPanel.Left = p.X;
      LuxPanel.Top = p.Y;
      // The pan-and-zoom control receives the scene together with the size it now covers.
      panZoomCtrl.LuxPanelInfo = Tuple.Create(Lux.UIScene, width, height);
      LuxPanel.Owner = Application.Current.MainWindow;
      // The panel stays on top unless called for an error, so error dialogs are not hidden behind
      // it.
      LuxPanel.Topmost = !iError;
      LuxPanel.Show();
      // If a prompt or material-stock dialog is open, the first one found is raised above the
      // panel, which gives up its topmost state.
      foreach (var win in Application.Current.Windows.OfType<Window>().Where(x => x.Name == "PromptBox" || x.Name == "MaterialStockDlg"))
      {
        LuxPanel.Topmost = false;
        win.Topmost = true;
        break;
      }
    }
    public static void HideLuxPanel() => LuxPanel.Hide();
    /// <summary>
    /// Loads the stored production plans and, for each program entry, reads "&lt;program
    /// root&gt;/&lt;plan program&gt;/&lt;entry&gt;.lst". Each file that loads is kept together with
    /// its entry name. Each call appends to both UILib.ProductionPlans and the NC code list, and
    /// nothing here clears them.
    /// </summary>
    public static void GetProductionPlanNCCodes()
    {
      var productionplans = Sys.LoadCurl(Lib.ProductionPlanCurlPath) as List<ProductionPlan>;
      if (productionplans != null)
      {
        string pgmRoot = ProductionPlanPath;
        foreach (var pp in productionplans)
        {
          UILib.ProductionPlans.Add(pp);
          var nccodes = pp.Program;
          foreach (ProductionPlanInfo prgInfo in pp.Info)
          {

            var path = Path.Combine(pgmRoot, nccodes, $"{prgInfo.Program}.lst") ?? "";
            var nc = NCCodeFile.LoadNCCodeFile(path);
            if (nc != null)
            {
              nc.ProgramFile = path;
              sProductionPlanNCCodes.Add(new Tuple<string, NCCodeFile>(prgInfo.Program, nc));
            }
          }

        }
      }
    }
    #region PLC
    /// <summary>
    /// Assigns 16 commands to consecutive bits, 8 per word pair. The first 8 get input 3744 and
    /// output 3312 with bits 0 to 7, and the next 8 get 3745 and 3313 with bits 0 to 7. HMIKeys is
    /// rebuilt in the same order with every status false.
    /// </summary>
    private static void PopulatePrgCtrls()
    {
      CAMLib.Lib.HMIKeys = new List<(short hmiStatusInput, short hmiStatusOutput, int bit, bool status)>();
      var keys = new ECmd[]
      {
        ECmd.BlockStopOn,
        ECmd.AlarmOverride,
        ECmd.PierceEnd,
        ECmd.MarkingOn,
        ECmd.RetraceForward,
        ECmd.RetraceReverse,
        ECmd.EmissionOn,
        ECmd.EvaporatingOn,
        ECmd.StopAfterPierce,
        ECmd.AdjustOverride,
        ECmd.IncreaseGasPressure,
        ECmd.DecreaseGasPressure,
        ECmd.BoundaryCheck,
        ECmd.RestoreAngle,
        ECmd.DFCOn,
        ECmd.StopOnSheet
      };
      short statusInput = 3744;
      short statusOut = 3312;
      int shift = 0;
      ProgramControls = new Dictionary<ECmd, (short input, short output, int shift)>();
      foreach (var key in keys)
      {
        ProgramControls.Add(key, (statusInput, statusOut, shift));
        CAMLib.Lib.HMIKeys.Add((statusInput, statusOut, shift, false));
        if (shift == 7)
        {
          shift = 0;
          statusOut++;
          statusInput++;
        }
        else
          shift++;
      }
    }
    #endregion PLC

    #region UIPreference
    /// <summary>
    /// Thread-pool callback, which is why it takes an object argument it does not use. It removes
    /// backup subfolders older than the configured number of days, or 10 when no display settings
    /// are loaded. Only whole days count, so with 10 days a folder 10 days and 23 hours old is kept
    /// and one 11 days old is deleted.
    /// </summary>
    private static void DeleteBackupData(object other)
    {
      string path = CAMLib.Lib.ProgramBackUpPath;
      if (!Directory.Exists(path))
        return;
      int period = 10;
      if (sGenSettings?.Display != null)
        period = sGenSettings.Display.BackupMaximumDays;
      DirectoryInfo backUpdInfo = new DirectoryInfo(path);
      foreach (var item in backUpdInfo.EnumerateDirectories())
      {
        var timeDiff = DateTime.Now.Subtract(item.CreationTime);
        if (timeDiff.Days > period)
        {
          try
          {
            item.Delete(true);
          }
          catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
          {
            Log.Error(EModule.Settings, e.Message);
          }
        }
      }
    }

    /// <summary>
    /// configures the application settings and UI state based on the provided settings and axis configurations.
    /// </summary>
    /// <remarks>This method initializes various UI components and settings based on the provided
    /// configuration. It is typically called during the application's startup process to apply user preferences and
    /// display settings.</remarks>
    /// <param name="items">A list of settings objects containing general, display, axis, machine, and machine connection settings.  This
    /// includes information such as display dimensions, language codes, axis limits, and theme preferences.</param>
    private static void PopulateSettings(List<object> items)
    {
      // invoke DeleteBackupData() without waiting
      ThreadPool.QueueUserWorkItem(DeleteBackupData);
      // The backup cleanup is already queued, so it runs even when no settings are loaded.
      if (sGenSettings == null)
        return;
      var scrSettings = sGenSettings.Display;
      bool isPortrait = scrSettings.Orientation == DisplaySettings.EOrientation.Portrait;
      Lib.IsPortraitMode = isPortrait;
      CUILib.Settings.IsPortraitMode = isPortrait;
      CUILib.Settings.TurnOffCaptions = scrSettings.TurnOffCaptions;
      UILib.IncrementalStepSize = scrSettings.IncrementalStepSize;
      LangUtils.Language = scrSettings.LangCode;
      // The theme resources are applied before the screen size defaults and axis limits below.
      PopulateThemeRes();
      // A zero width or height becomes 1280 or 1024, and these values are what the static
      // ScreenSize fields pick up.
      if (sGenSettings.Display.Width == 0)
        sGenSettings.Display.Width = 1280;
      if (sGenSettings.Display.Height == 0)
        sGenSettings.Display.Height = 1024;
      sAxisSettings = items[1] as List<AxisSettings>;
      // Only axes named X, Y and Z set the software limits; the others leave them unchanged.
      foreach (var item in sAxisSettings)
      {
        if (item.AxisName == "X")
        {
          XLimitNeg = item.SoftwareLimitNegative;
          XLimitPos = item.SoftwareLimitPositive;
        }
        else if (item.AxisName == "Y")
        {
          YLimitNeg = item.SoftwareLimitNegative;
          YLimitPos = item.SoftwareLimitPositive;
        }
        else if (item.AxisName == "Z")
        {
          ZLimitNeg = item.SoftwareLimitNegative;
          ZLimitPos = item.SoftwareLimitPositive;
        }
      }

      // External override and jog keys are used only when the PLC options enable them and the
      // machine is not simulated.
      var isSim = Machine is SimMachine;
      UseExternalOverride = MLib.PLCOptions.OverrideKeys != 0 && !isSim;
      UseExternalKeys = MLib.PLCOptions.JogKeys != 0 && !isSim;
    }
    #endregion UIPreference

    /// <summary>
    /// Shows each outcome in a prompt owned by the UI window and also writes it to the machine
    /// communication log.
    /// </summary>
    public static void DownloadKORToNC()
    {
      var owner = CUILib.Settings.WindowOwner;
      string msg = "";
      string KORFilePath = Path.Combine(CAMLib.Lib.ProgramDataPath, "AXIS.KOR");
      if (!File.Exists(KORFilePath))
        msg = CUILib.EMsg.KORFileMissing.X();
      else if (Machine.ControllerStatus != EControllerStatus.Idle)
        msg = CUILib.EMsg.KORDownloadErr2.X();
      if (!string.IsNullOrWhiteSpace(msg))
      {
        PromptBox.Alert(msg, owner, false, PromptBox.EType.Error);
        Log.Error(EModule.MachineComm, msg);
        return;
      }
      // KOR download needs AXIS.KOR in the program data folder and an idle controller;
      // otherwise an error is shown and nothing is sent.
      msg = Machine.LoadKOR(KORFilePath).Failed ? CUILib.EMsg.KORDownloadErr.X() : CUILib.EMsg.KORDownloadDone.X();
      PromptBox.Alert(msg, owner, false, PromptBox.EType.Info);
      Log.Info(EModule.MachineComm, msg);
    }


    /// <summary>
    /// Chooses one of three theme files by theme type and loads it from the Vulcan.wad resource.
    /// Every key in its Brushes, Fonts and Images sections names a static UILib property, which
    /// receives a converted value.
    /// </summary>
    private static void PopulateThemeRes()
    {
      System.Collections.Generic.IList<string> lines;
      IniFile ini;
      Type ty;
      string[] names;
      string fileName = "";
      // Themes other than these three leave the file name empty, so the path resolves to the
      // Res folder itself.
      switch (sGenSettings.Display.ThemeType)
      {
        case DisplaySettings.EThemeType.OBVIBEX:
          // IsOBVIBEXTheme is only ever set to true here.
          Lib.IsOBVIBEXTheme = true;
          fileName = "UI/TMM.thm";
          break;
        case DisplaySettings.EThemeType.FENVATOR:
          fileName = "UI/TCN.thm";
          break;
        case DisplaySettings.EThemeType.LORMETOR:
          fileName = "UI/JFY.thm";
          break;
      }

      // The file is read as an INI whose sections are walked in the listed order, so a later
      // section can overwrite a property set by an earlier one.
      var res = new CAMLib.ZipResource("Vulcan.wad");
      lines = res.Open(Path.Combine("Res", fileName ?? "")).ReadAllLines();
      ini = new IniFile(lines, "Brushes");
      ty = typeof(CUILib.UILib);
      names = new string[] { "Brushes", "Fonts", "Images" };
      foreach (var name in names)
      {
        ini.Section = name;
        foreach (var kvp in ini.GetSection(name))
        {
          try
          {
            // Each key must name a public static UILib property. A missing property or a value
            // that fails conversion throws.
            var pr = ty.GetProperty(kvp.Key);
            var s = ini.GetS(kvp.Key);
            pr.SetValue(null, name switch
            {
              "Brushes" => s.ToBrush(),
              "Fonts" => new System.Windows.Media.FontFamily(s),
              "Images" => s,
              _ => throw new Exception(),
            });
          }
          catch (Exception e)
          {
            // The error is rethrown as a plain Exception carrying only the message, so callers see
            // neither the original type nor its stack trace.
            throw new Exception(e.Message);
          }
        }
      }
    }

    public static EWorkOffsetMode WorkOffsetMode { get; set; } = EWorkOffsetMode.PositioningDiode;
    #endregion Methods

    #region Helper Methods
    /// <summary>
    /// Switches the machine to operation mode 1, optionally reboots the controller, and shuts the
    /// application down. Unless rebootVulcan is false, it then starts a new process with the
    /// "Restart" argument.
    /// </summary>
    public static void Restart(bool rebootController = false, bool rebootVulcan = true)
    {
      Machine.SetOperationMode(1);

      if (rebootController)
        RebootController(false);

      Application.Current.Shutdown();
      if (rebootVulcan)
        Process.Start("Vulcan.exe", "Restart");
    }

    /// <summary>
    /// Shows a toast chosen by the shutdown flag, although both cases make the same reboot call.
    /// Success closes the toast, and any exception is turned into an error toast.
    /// </summary>
    public static void RebootController(bool shutdown)
    {
      Toast.Show(shutdown ? ECmd.ShutdownSmartCore.X() : ECmd.RestartSmartCore.X());
      try
      {
        MLib.EckelmannReboot();
        Toast.Kill();
      }
      catch
      {
        Toast.Error(ECmd.RestartSmartCoreError.X());
      }
    }
    #endregion Helper Methods
  }
}

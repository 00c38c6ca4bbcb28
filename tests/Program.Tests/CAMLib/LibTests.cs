/*
 * Exercises static CAMLib services against the test environment. It covers the day log file and
 * its per-module switches, and the NC error, measurement and marking logs read back from file. It
 * also covers the work offset file, PLC message and key text files with their English fallback,
 * and the name-value lines of MachineInfo.config. The rest checks the colour of a contour without
 * a cut method, production plans round-tripped as Curl text and the splitting of a MsgData byte
 * block. Some tests set the static settings they change back after use.
 */
using System.Text;
using Flux.API;
using global::CAMLib;
using PelbeRex;
using Xunit;

namespace Program.Tests.CAMLib;

[Collection("CAMLib")]
public class LibTests
{
    [Fact]
    public void Log_WritesToTheDayFileUnderTheLogPath()
    {
        Log.Info(Log.EModule.Program, "program loaded");
        // Jog logging is off only around the Error call and is switched back on right after it.
        LogSettings.LogFalconSections[Log.EModule.Jog] = false;
        Log.Error(Log.EModule.Jog, "jog not logged");
        LogSettings.LogFalconSections[Log.EModule.Jog] = true;

        Assert.StartsWith(Lib.ProgramLogPath, LogSettings.LogFilePath);
        var text = File.ReadAllText(LogSettings.LogFilePath);
        Assert.Contains("INFO: program loaded", text);
        // The Jog error is missing because its module was disabled when it was logged.
        Assert.DoesNotContain("jog not logged", text);
    }

    [Fact]
    public void ErrorAndMeasureLogs_ReloadMessagesWithCommas()
    {
        Log.NCError(5, "E12", "door open, axis X");
        Log.LumiMeasureLog("power 1,5 kW");
        Log.MKLog("marked part 3, sheet 1`next part");
        Log.NCErrors = Log.LumiMeasureLogs = Log.MKLogs = null; // read again from today's files
        // The commas inside the messages must not split the stored records when they are read
        // back.
        Assert.Equal((5, "door open, axis X"), (Log.NCErrors.Last().Id, Log.NCErrors.Last().ErrorMsg.Trim()));
        Assert.Equal("power 1,5 kW", Log.LumiMeasureLogs.Last().ErrorMsg.Trim());
        // The backtick is kept as written, and this message is compared without Trim.
        Assert.Equal("marked part 3, sheet 1`next part", Log.MKLogs.Last().ErrorMsg);
    }

    [Fact]
    public void WorkOffset_WrittenThenReadBack_OnLatestFirmware()
    {
        // SOffsetPath is set after Lib is initialised; records start at 384 on the latest firmware
        Lib.SOffsetPath = Path.Combine(CamEnv.Root, "S_OFFSETS.WSK");
        // The file is zero-filled and 128 + 250 * 256 = 64,128 bytes long, and the 384 in the
        // comment is 128 + 256.
        File.WriteAllBytes(Lib.SOffsetPath, new byte[128 + 250 * 256]);
        Lib.AvailableAxes = ["X", "Y", "Z"];
        Lib.IsLatestFirmware = true;

        // The tuple 12.5, -3.0 is written for the axes listed in AvailableAxes.
        Lib.WorkOffset = Tuple.Create(12.5, -3.0);
        Lib.WorkOffset = null; // rebuilds the file and reads it again
        Assert.Equal(Tuple.Create(12.5, -3.0), Lib.WorkOffset);
        // The rebuilt file begins with the axis names, one ASCII byte each.
        Assert.Equal("XYZ", Encoding.ASCII.GetString(File.ReadAllBytes(Lib.SOffsetPath), 0, 3));
    }

    [Fact]
    public void PlcTexts_LanguageFilesFallBackToEnglish()
    {
        // the code joins "<lang>\\file" to PLCTextPath as on Windows
        void Text(string name, params string[] lines) => File.WriteAllLines(Path.Combine(Lib.PLCTextPath, name), lines);
        Directory.CreateDirectory(Lib.PLCTextPath);
        // The DE folder holds only the hints file, so hints come from DE while keys and help texts
        // fall back to EN.
        Text("DE\\Hints_PLC.txt", "000123,\"Tür offen\"");
        Text("EN\\Hints_PLC.txt", "01020017,\"Auto homing, slow\"", "[000123],\"Door open\"");
        Text("EN\\Keys_PLC.txt", "[MachineControl]", "1,\"Start:=Starts the program\"", "[ServiceProgram]", "5,\"Clean:=Cleans the nozzle\"");
        Text("EN\\SP_Help.txt", "5,\"Cleaning • slow\"");

        CAMLibLangUtils.Language = ELangCode.DE;
        try
        {
            Lib.InitPLCMessages();
            Lib.GetPLCKeysInfo();
        }
        finally { CAMLibLangUtils.Language = ELangCode.EN; }

        // The DE text wins over the EN entry for the same number, since 000123 and [000123] both
        // parse to 123.
        Assert.Equal("Tür offen", Lib.PLCMessages[123]);
        // The test expects the eight-digit 01020017 under 17 in the static messages and under
        // 1020017 in the shown messages.
        Assert.Equal("Auto homing, slow", Lib.PLCStaticMessages[17]);
        Assert.Equal("Auto homing, slow", Lib.PLCShowMessages[1020017]);
        // Each key line splits at := into a name and a description, filed under its section.
        Assert.Equal(Tuple.Create(1, "Start", "Starts the program"), Lib.MachineControlInfo.Single());
        Assert.Equal(Tuple.Create(5, "Clean", "Cleans the nozzle"), Lib.ServicePrgInfo.Single());
        // A line break is inserted before the bullet.
        Assert.Equal(Tuple.Create(5, "Cleaning \n• slow"), Lib.SPHelpTexts.Single());
    }

    [Fact]
    public void MachineInfoConfig_ReadAndWrittenByName()
    {
        Lib.MachineConfigPath = CamEnv.Write("MachineInfo.config", "SheetVisibility-True\nmachinevisibility-False\n");
        Assert.True(Lib.SheetVisibility);
        // The lower-case line is replaced in place with the property's own spelling, and the
        // missing TraverseVisibility line is appended at the end.
        Lib.MachineVisibility = true; // replaces the line whatever its case
        Lib.TraverseVisibility = false;
        Assert.Equal(["SheetVisibility-True", "MachineVisibility-True", "TraverseVisibility-False"], File.ReadAllLines(Lib.MachineConfigPath));
        Assert.True(Lib.MachineVisibility);
    }

    [Fact]
    public void GetColor_ContourWithoutCutMethodIsGrey() // a DIN without CM= gives such contours
        => Assert.Equal(new Color32(89, 89, 89), Lib.GetColor(new NCContour(1)));

    [Fact]
    public void ProductionPlans_SavedAndLoadedAsVulcanKeepsThem()
    {
        var plan = new ProductionPlan
        {
            Program = "JOB1", State = ProductionPlan.EState.Active, SheetInfo = "LTT1-3000-1500",
            Info = [new ProductionPlanInfo { Program = "JOB1_1", State = ProductionPlanInfo.EState.Processing, Actual = 2, Target = 5,
                Contents = ["BD", "N10 G1 X5"], SheetLoadInfo = new SheetLoadInfo { SuctioncupGroupNum1 = "A1", PeelingType = 1, SheetThickness = 1.5f } }]
        };
        var path = Path.Combine(CamEnv.Root, "ProductionPlan.curl");
        // SaveCurl writes the list as Curl text, and LoadCurl returns object, hence the cast on
        // reading.
        Sys.SaveCurl(new List<ProductionPlan> { plan }, path);

        var back = Assert.Single((List<ProductionPlan>)Sys.LoadCurl(path));
        Assert.Equal(("JOB1", ProductionPlan.EState.Active, "LTT1-3000-1500"), (back.Program, back.State, back.SheetInfo));
        var info = Assert.Single(back.Info);
        // The casts match the ushort counters of the plan info, and the byte cast below matches
        // PeelingType.
        Assert.Equal(("JOB1_1", ProductionPlanInfo.EState.Processing, (ushort)2, (ushort)5), (info.Program, info.State, info.Actual, info.Target));
        Assert.Equal(plan.Info[0].Contents, info.Contents);
        Assert.Equal(("A1", (byte)1, 1.5f), (info.SheetLoadInfo.SuctioncupGroupNum1, info.SheetLoadInfo.PeelingType, info.SheetLoadInfo.SheetThickness));
    }

    [Fact]
    public void MsgData_FromBytes_SplitsHeaderAndText()
    {
        // Bytes 0 and 1 are task and class, and bytes 2 and 3 are the number, little-endian (0x34,
        // 0x12 gives 0x1234). The text follows, and with a length of 6 the block ends after 'K'.
        var d = QUAROFEN.MsgData.FromBytes([3, 7, 0x34, 0x12, (byte)'O', (byte)'K', 0, 0], 6);
        Assert.Equal((3, 7, 0x1234, "OK"), (d.task_uc, d.klasse_uc, d.nummer_s, d.Format));
    }
}

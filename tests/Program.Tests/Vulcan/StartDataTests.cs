using System.IO.Compression;
using CAMLib;
using Vulcan;
using Xunit;
using static Program.Tests.Vulcan.VulcanTestData;

namespace Program.Tests.Vulcan;

[Collection("CAMLib")]
public class StartDataTests
{
    /// <summary>Extracts a Data file that HomePage.InitWindow copies from Vulcan.wad's Res/comm.</summary>
    static void Ship(string entry, string path)
    {
        using var wad = ZipFile.OpenRead("Vulcan.wad");
        Directory.CreateDirectory(Path.GetDirectoryName(path));
        wad.GetEntry("Res/comm/" + entry).ExtractToFile(path, true);
    }

    [Fact]
    public void ShippedDataFilesLoadAsTheStartReadsThem()
    {
        var textPath = Lib.PLCTextPath;
        Lib.PLCTextPath = TempFile("Text");
        Lib.LTTDefaultsDataPath = TempFile("Defaults.lttBin");
        Lib.LTTTrumpfDefaultsDataPath = TempFile("ValdanoDefaults.lttBin");
        Lib.LTTDataPath = TempFile("LDM-Cloud_TC49.lttBin");
        Lib.MachineConfigPath = TempFile("MachineInfo.config");
        Lib.SOffsetPath = TempFile("S_OFFSETS.WSK");
        // the code joins "<lang>\\file" to PLCTextPath, as on Windows
        Ship("Text/EN/Keys_PLC.txt", Path.Combine(Lib.PLCTextPath, "EN\\Keys_PLC.txt"));
        Ship("Text/EN/SP_Help.txt", Path.Combine(Lib.PLCTextPath, "EN\\SP_Help.txt"));
        Ship("LDM/Defaults.lttBin", Lib.LTTDefaultsDataPath);
        Ship("LDM/ValdanoDefaults.lttBin", Lib.LTTTrumpfDefaultsDataPath);
        Ship("LDM/LDM-Cloud_TC49.lttBin", Lib.LTTDataPath);
        Ship("MachineInfo.config", Lib.MachineConfigPath);
        Ship("S_OFFSETS.WSK", Lib.SOffsetPath);
        Lib.AvailableAxes = ["X", "Y", "Z"];
        Lib.IsLatestFirmware = false; // SimMachine's layout
        try
        {
            Lib.GetPLCKeysInfo(); // Settings.GeneralSettings, before the licence gate
            var defaults = new TrumpfLaserDBData(Lib.LTTDefaultsDataPath); // HomePage's Loaded, after the gate
            var trumpfDefaults = new TrumpfLaserDBData(Lib.LTTTrumpfDefaultsDataPath);
            var main = new TrumpfLaserDBData(Lib.LTTDataPath, true);

            Assert.Empty(Lib.MachineControlInfo);
            Assert.Empty(Lib.SPHelpTexts);
            // ExportTrumpfLTT: one page from an LTT whose rule's approach types index its table; both defaults non-empty
            var ltt = Assert.Single(main.LTTDatum);
            var rule = main.RuleDatum.Single(r => r.Name == ltt.General.RuleName);
            Assert.All(new[] { rule.LargeApproachType, rule.MediumApproachType, rule.SmallApproachType }, t => Assert.InRange(t, 1, 4));
            Assert.NotEmpty(ltt.General.Material.Split('-')[0]);
            Assert.Single(main.RampCycleDatum); // RampCycleCtrl, SetLaserDBContent
            foreach (var table in new[] { defaults, trumpfDefaults }) // the LTT editor's Import saves either one as the main table
            {
                Assert.Equal(ltt.Name, Assert.Single(table.LTTDatum).Name);
                Assert.Single(table.RuleDatum, r => r.Name == ltt.General.RuleName);
                Assert.Single(table.RampCycleDatum);
            }
            Assert.Equal(Lib.LTTBinVersion, TrumpfLaserDBData.Version);
            Assert.True(Lib.SheetVisibility && Lib.MachineVisibility && Lib.TraverseVisibility); // NCDwgEditor
            Lib.WorkOffset = null; // CreateWorkOffset reads all 249 records (Run page Start in demo)
            Assert.Equal(Tuple.Create(0.0, 0.0), Lib.WorkOffset);
        }
        finally { Lib.PLCTextPath = textPath; }
    }

    [Theory]
    [InlineData("CNC1/LaserMaster.config"), InlineData("CNC1/DCAMaster.config"), InlineData("CNC2/LaserMaster.config"), InlineData("CNC2/DCAMaster.config")]
    public void ShippedLaserDBFilesLoadWithOnePage(string entry)
    {
        var path = TempFile(entry.Replace('/', '_'));
        Ship(entry, path);

        var book = new LaserTableConfigurator.LaserDBData(path).LaserDBBook; // 003's MainWindow, HomePage's first tick

        Assert.Single(book.Pages);
        if (entry.EndsWith("LaserMaster.config")) // the page and table settings dialogs' defaults
            Assert.Equal(Enum.GetValues<LaserTableConfigurator.ESettings>().Except([LaserTableConfigurator.ESettings.StitchCut]), book.Settings.Keys);
    }
}

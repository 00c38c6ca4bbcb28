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
        Lib.MachineConfigPath = TempFile("MachineInfo.config");
        Lib.SOffsetPath = TempFile("S_OFFSETS.WSK");
        // the code joins "<lang>\\file" to PLCTextPath, as on Windows
        Ship("Text/EN/Keys_PLC.txt", Path.Combine(Lib.PLCTextPath, "EN\\Keys_PLC.txt"));
        Ship("Text/EN/SP_Help.txt", Path.Combine(Lib.PLCTextPath, "EN\\SP_Help.txt"));
        Ship("LDM/Defaults.lttBin", Lib.LTTDefaultsDataPath);
        Ship("LDM/ValdanoDefaults.lttBin", Lib.LTTTrumpfDefaultsDataPath);
        Ship("MachineInfo.config", Lib.MachineConfigPath);
        Ship("S_OFFSETS.WSK", Lib.SOffsetPath);
        Lib.AvailableAxes = ["X", "Y", "Z"];
        Lib.IsLatestFirmware = false; // SimMachine's layout
        try
        {
            Lib.GetPLCKeysInfo(); // Settings.GeneralSettings, before the licence gate
            var defaults = new TrumpfLaserDBData(Lib.LTTDefaultsDataPath); // HomePage's Loaded, after the gate
            var trumpfDefaults = new TrumpfLaserDBData(Lib.LTTTrumpfDefaultsDataPath);

            Assert.Empty(Lib.MachineControlInfo);
            Assert.Empty(Lib.SPHelpTexts);
            Assert.Empty(defaults.LTTDatum);
            Assert.Empty(trumpfDefaults.RuleDatum);
            Assert.Equal(Lib.LTTBinVersion, TrumpfLaserDBData.Version);
            Assert.True(Lib.SheetVisibility && Lib.MachineVisibility && Lib.TraverseVisibility); // NCDwgEditor
            Lib.WorkOffset = null; // CreateWorkOffset reads all 249 records (Run page Start in demo)
            Assert.Equal(Tuple.Create(0.0, 0.0), Lib.WorkOffset);
        }
        finally { Lib.PLCTextPath = textPath; }
    }
}

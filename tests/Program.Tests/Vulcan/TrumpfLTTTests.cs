/*
 * Checks the TrumpfLaserDBData save-and-load round trip, STAMM text under a comma culture, and
 * page cloning. Saved builds a table from an empty table file and writes it to Lib.LTTDataPath,
 * which the first and last tests then read back. These tests set Lib's static paths, so they run
 * in the CAMLib collection.
 */
using CAMLib;
using Vulcan;
using Xunit;
using static Program.Tests.Vulcan.VulcanTestData;

namespace Program.Tests.Vulcan;

[Collection("CAMLib")]
public class TrumpfLTTTests
{
    /// <summary>
    /// Builds a page on rule R1 with every section object created but only a few values set.
    /// </summary>
    static LTTData Page(string name, string laser, int ldmId) => new()
    {
        HeadType = 24, LaserType = laser, Name = name,
        General = new General { LDMId = ldmId, LaserPower = 3000, Material = "1.0038", Thickness = 2.5, PageName = name, RuleName = "R1" },
        GeneralCut = new GeneralCut { GasType = TrumpfLaserDBData.EGasType.N2, CutAcceleration = 7 },
        CuttingLargeContour = new(), LaserPowerCtrl = new(), CuttingMediumContour = new(), CuttingSmallContour = new(), PierceNormal = new(),
        PierceGentle = new(), PierceGentleLevel2 = new(), PierceGentleLevel3 = new(), PierceWidening = new(), Vaporize = new(), Marking = new(),
        DotMarking = new(), CuttingHeadData = new() { NozzleType = TrumpfLaserDBData.ECuttingHead.D1Point5 },
    };

    /// <summary>Tables saved through TrumpfLaserDBData.Save, starting from an empty table file.</summary>
    static TrumpfLaserDBData Saved()
    {
        var empty = TempFile("empty.lttBin");
        // The empty file holds the current LTTBinVersion followed by three zero Int32 values,
        // which the constructor loads as an empty table.
        using (var w = new BinaryWriter(File.Create(empty)))
        {
            w.Write(Lib.LTTBinVersion);
            w.Write(0); w.Write(0); w.Write(0);
        }
        var data = new TrumpfLaserDBData(empty);
        data.RuleDatum.Add(new RuleData { Name = "R1", LargeGeomSize = 100.5f, LargeDwellAfterApproach = true });
        data.OriginalLTTDatum.AddRange([Page("ST-3", "FR", 7), Page("AL-2", "DK", 8)]);
        data.RampCycleDatum.Add(new RampCycleData { CycleNumber = 181, Power1 = 500, GatingFrequency = 1000, Frequency2 = 900, Frequency3 = 900, Frequency4 = 900, Frequency5 = 900, Frequency6 = 900 });
        // Save with no location writes to Lib.LTTDataPath, so that path is pointed at a temp file
        // first.
        Lib.LTTDataPath = TempFile("main.lttBin");
        data.Save();
        return data;
    }

    [Fact]
    public void SavedTablesLoadBackEqualWithTheirStammValues()
    {
        Saved();
        var loaded = new TrumpfLaserDBData(Lib.LTTDataPath, true);
        Lib.LTTDefaultsDataPath = TempFile("defaults.lttBin");
        // Saving the loaded table to Defaults must produce a byte-identical file, so nothing is
        // lost or changed on the way through.
        loaded.Save(TrumpfLaserDBData.SaveLocation.Defaults);

        Assert.Equal(Lib.LTTBinVersion, TrumpfLaserDBData.Version);
        Assert.Equal(File.ReadAllBytes(Lib.LTTDataPath), File.ReadAllBytes(Lib.LTTDefaultsDataPath));
        Assert.Equal(["ST-3", "AL-2"], loaded.LTTDatum.Select(p => p.Name));
        var page = loaded.LTTDatum[0];
        Assert.Equal("R1", page.General.RuleName);
        Assert.Equal(TrumpfLaserDBData.EGasType.N2, page.GeneralCut.GasType);
        Assert.Equal(TrumpfLaserDBData.ECuttingHead.D1Point5, page.CuttingHeadData.NozzleType);
        Assert.True(loaded.RuleDatum.Single().LargeDwellAfterApproach);
        Assert.True(loaded.RampCycleDatum.Single().IsEditable);
        // STAMM values come from every group, not only from the page's first fields.
        Assert.Contains(new Tuple<short, string>(190, "7"), page.STAMMData);
    }

    [Fact]
    public void StammTextIsInvariantUnderACommaCulture()
    {
        var page = Page("ST-3", "FR", 7);

        // Under de-DE, 2.5 would format as "2,5", but the STAMM text must still use a dot.
        InGerman(() => page.PopulateSTAMM());

        Assert.Contains(new Tuple<short, string>(110, "2.5"), page.STAMMData);
    }

    [Fact]
    public void CloneTakesTheNewMaterialAndKeepsTheReferenceSections()
    {
        var refPage = Saved().OriginalLTTDatum[0];

        // The clone should take name ST-4, LDM id 9, thickness 4 and nozzle D2Point0 from the
        // arguments and the rule name from the reference page, and should share the reference
        // page's GeneralCut instance.
        var clone = new TrumpfLaserDBData(Lib.LTTDataPath).Clone("ST-4", 9, "1.0038", 4, 150, TrumpfLaserDBData.ECuttingHead.D2Point0, refPage);

        Assert.Equal("ST-4", clone.General.PageName);
        Assert.Equal(9, clone.General.LDMId);
        Assert.Equal(4, clone.General.Thickness);
        Assert.Equal("R1", clone.General.RuleName);
        Assert.Same(refPage.GeneralCut, clone.GeneralCut);
        Assert.Equal(TrumpfLaserDBData.ECuttingHead.D2Point0, clone.CuttingHeadData.NozzleType);
    }
}

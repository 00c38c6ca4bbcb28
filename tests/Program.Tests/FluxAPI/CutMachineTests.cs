/*
 * Each test gets its own temporary Flux data directory, set on the static Flux.FX.DataDir in the
 * constructor and deleted in Dispose. Machines are installed into it by writing
 * Machine/<id>/options.ini and calling CutMachine.Get. The tests check that CAM, IO and layout
 * settings survive SaveSettings and Machine.Reload, and that a LaserMaster XML file imports into
 * the laser database with its pages, conditions and settings, also under a comma-decimal culture.
 * Further tests check that a failed import keeps the existing book, that job layouts load back
 * with their name, machine, sheet and laser page, and that a machine's configuration exports to a
 * folder and imports into another machine.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using Flux.API;
using Sheaf;
using Xunit;

namespace Program.Tests.FluxAPI;

// machines are found in the Flux data dir, a static of the engine: these tests share it one at a time
[Collection("Flux data dir")]
public class CutMachineTests : IDisposable
{
    /// <summary>
    /// xUnit creates a new instance for each test, so every test gets a fresh GUID folder.
    /// </summary>
    readonly string mDataDir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());

    public CutMachineTests() => Flux.FX.DataDir = mDataDir;
    /// <summary>
    /// Removes the folder and everything the test wrote there after each test.
    /// </summary>
    public void Dispose() => Directory.Delete(mDataDir, true);

    // an installed machine: its folder with an options.ini
    CutMachine Install(int id)
    {
        // A folder named by the id with an options.ini is enough for CutMachine.Get to find the
        // machine, and the first test checks that Get also writes machine.curl there.
        Directory.CreateDirectory(Path.Combine(mDataDir, "Machine", $"{id}"));
        File.WriteAllLines(Path.Combine(mDataDir, "Machine", $"{id}", "options.ini"), ["[Data]", "Name=Laser", "NCExtension=DIN"]);
        return CutMachine.Get(id);
    }

    [Fact]
    public void CamSettingsComeBackFromMachineCurl()
    {
        var mc = Install(7001);
        Assert.True(File.Exists(Path.Combine(mDataDir, "Machine", "7001", "machine.curl")));

        // as the settings editor sets them: property by property, finishing rules as a new array
        typeof(LaserSeqSettings).GetProperty("RouteAllowance").SetValue(mc.SettingsCAM.Laser.Sequence, 2.5);
        mc.SettingsCAM.FinishRules = [new FinishRule { Size = new Size2(10, 5), Disabled = true }];
        mc.SettingsCAM.Laser.Vaporize = EVaporization.FIRST_PASS;
        mc.SettingsCAM.Layout.Nest.PartGap = 3;
        mc.SettingsIO.MarkLayerNames = ["MARK", "TEXT"];
        mc.SettingsLayout.Skeleton.SliceSheet = true;
        mc.SettingsLayout.Support.SlatDistance = 50;
        // SaveSettings writes machine.curl, and Reload with the id as a string makes the next Get
        // return a new instance, as NotSame confirms.
        mc.SaveSettings();
        Machine.Reload("7001");
        var again = CutMachine.Get(7001);

        Assert.NotSame(mc.SettingsCAM, again.SettingsCAM);
        Assert.Equal(2.5, again.SettingsCAM.Laser.Sequence.RouteAllowance);
        var rule = Assert.Single(again.SettingsCAM.FinishRules);
        Assert.Equal((10f, 5f, true), (rule.Size.X, rule.Size.Y, rule.Disabled));
        Assert.Equal(EVaporization.FIRST_PASS, again.SettingsCAM.Laser.Vaporize);
        Assert.Equal(3f, again.SettingsCAM.Layout.Nest.PartGap);
        Assert.Equal(["MARK", "TEXT"], again.SettingsIO.MarkLayerNames);
        Assert.True(again.SettingsLayout.Skeleton.SliceSheet);
        Assert.Equal(50, again.SettingsLayout.Support.SlatDistance);
    }

    /// <summary>
    /// Both table defs map the two fields, power and speed. Page 1 has a Large and a Small table,
    /// page 2 only a Large one, and Values gives one number per field in the def's order.
    /// </summary>
    const string LaserMaster = """
        <LaserDB>
          <Fields>
            <Field Id="1" DisplayName="Power" Group="" Units="W" Description="" Type="Float" Min="0" Max="6000" Level="Default" />
            <Field Id="2" DisplayName="Speed" Group="" Units="mm/min" Description="" Type="Float" Min="0" Max="60000" Level="Default" />
          </Fields>
          <TableDefs>
            <TableDef Id="1" Name="Large"><Fields><Field FieldId="1" PFieldAddr="100" /><Field FieldId="2" PFieldAddr="101" /></Fields></TableDef>
            <TableDef Id="2" Name="Small"><Fields><Field FieldId="1" PFieldAddr="110" /><Field FieldId="2" PFieldAddr="111" /></Fields></TableDef>
          </TableDefs>
          <LaserDBBook><Settings InnerCCW="1" /></LaserDBBook>
          <Pages>
            <Page Id="1" Material="St37" Thickness="3" NozzleDiameter="1.5" Gas="O2" Surface="None" Film="None" IsStitchCutEnabled="False">
              <Settings CornerDwellTime="0.5" />
              <Tables>
                <Table TableDefId="1" Values="3000 2400" NoCornerProcAngle="20" CornerRoundingRadiusMin="0.5" CornerRoundingRadiusIdeal="1" />
                <Table TableDefId="2" Values="1500 900" />
              </Tables>
            </Page>
            <Page Id="2" Material="1.4301" Thickness="2" NozzleDiameter="2" Gas="N2" Surface="Galv" Film="OneSide" IsStitchCutEnabled="False">
              <Tables><Table TableDefId="1" Values="4000 3000" /></Tables>
            </Page>
          </Pages>
        </LaserDB>
        """;

    [Fact]
    public void ImportedVulcanLaserDBGivesPagesWithTheirConditions()
    {
        var mc = Install(7002);
        var file = Path.Combine(mDataDir, "LaserMaster.config");
        File.WriteAllText(file, LaserMaster);
        // the file is one the program's own laser-table model reads
        Assert.Equal(2, new LaserTableConfigurator.LaserDBData(file).LaserDBBook.Pages.Count);

        mc.ImportVulcanLaserDB(file);
        var pages = CutMachine.Get(7002).LaserDB.Pages.ToList();

        // Nozzle is kept as text and thickness as a float.
        Assert.Equal([(1, "St37", 3f, EGasTypes.O2, "1.5"), (2, "1.4301", 2f, EGasTypes.N2, "2")], pages.Select(p => (p.Id, p.MatrlName, p.Thickness, p.Gas, p.Nozzle)));
        // The page name joins material, thickness with mm, gas, surface, film and nozzle with mm:
        // St37, 3mm, O2, None, None, 1.5mm.
        Assert.Equal("St37_3mm_O2_None_None_1.5mm", pages[0].Name);
        Assert.Equal((ETreatment.Galv, EFilm.OneSide), (pages[1].SurfaceTreatment, pages[1].Film));
        // A CornerDwellTime of 0.5 also switches CornerDwell on.
        Assert.Equal((0.5f, true), (pages[0].Settings.CornerDwellTime, pages[0].Settings.CornerDwell));
        Assert.Equal(["Large", "Small"], pages[0].GetCCs().Select(c => c.Name));
        var large = pages[0].GetCCs().First();
        Assert.Same(pages[0], large.Owner);
        Assert.Equal([3000f, 2400f], large.Val);
        // CornerRoundingRadiusMin 0.5 becomes the range's Min, and CornerRoundingRadiusIdeal 1
        // becomes its Max.
        Assert.Equal((20f, 0.5, 1.0), (large.Settings.NoCornerProcAngle, large.Settings.CornerRoundingRadius.Min, large.Settings.CornerRoundingRadius.Max));
        // GetBestPage returns page 1 for a lower-case material, 2.5 against 3 and a different
        // film. GetDefaultPage finds no page for the same material and thickness.
        Assert.Same(pages[0], mc.LaserDB.GetBestPage("st37", 2.5f, EFilm.Black, ETreatment.None));
        Assert.Null(mc.LaserDB.GetDefaultPage("st37", 2.5f, EFilm.None, ETreatment.None));
    }

    [Fact]
    public void ImportReadsTheFileInvariantUnderACommaCulture()
    {
        var mc = Install(7005);
        var file = Path.Combine(mDataDir, "LaserMaster.config");
        File.WriteAllText(file, LaserMaster);
        var culture = CultureInfo.CurrentCulture;
        // nl-NL writes decimals with a comma, so 0.5 comes back as 0.5 only if the import parses
        // invariantly, and the finally restores the culture.
        CultureInfo.CurrentCulture = new CultureInfo("nl-NL");
        try { mc.ImportVulcanLaserDB(file); }
        finally { CultureInfo.CurrentCulture = culture; }

        var page = mc.LaserDB.Pages.First();
        Assert.Equal((0.5f, 0.5), (page.Settings.CornerDwellTime, page.GetCCs().First().Settings.CornerRoundingRadius.Min));
    }

    [Fact]
    public void ImportOfAMissingFileKeepsTheBook()
    {
        var mc = Install(7003);
        var file = Path.Combine(mDataDir, "LaserMaster.config");
        File.WriteAllText(file, LaserMaster);
        mc.ImportVulcanLaserDB(file);

        // The CNC2 folder is never created, so this path does not exist.
        mc.ImportVulcanLaserDB(Path.Combine(mDataDir, "CNC2", "LaserMaster.config"));

        Assert.Equal(2, mc.LaserDB.Pages.Count());
    }

    [Fact]
    public void JobLayoutKeepsItsNameSheetAndLaserPage()
    {
        var mc = Install(7004);
        var file = Path.Combine(mDataDir, "LaserMaster.config");
        File.WriteAllText(file, LaserMaster);
        mc.ImportVulcanLaserDB(file);
        mc.SettingsCAM.WirejointWidth = 0.3;

        // as JobSettings makes a job: a layout on the machine, named, with a sheet and the second page
        var lyt = new Layout(mc) { Name = "Job1", SheetSize = new Size2(3000, 1500), SheetMargin = new Margin2(10, 10, 10, 10) };
        // Pages.Last() is page 2, hence the expected LaserPage Id of 2.
        lyt.Config.LaserPage = mc.LaserDB.Pages.Last();
        // The layout's own WirejointWidth changes while the machine keeps 0.3, as the last
        // assertion checks.
        lyt.SettingsCAM.WirejointWidth = 0.8;
        lyt.Filename = Path.Combine(mDataDir, "Job1.fxlyt");
        lyt.Save();
        using var stm = File.OpenRead(lyt.Filename);
        var back = Layout.Load(stm);

        // The width of 3000 comes from the sheet size, and the machine is identified by its id as
        // a string.
        Assert.Equal(("Job1", "7004", 2, 3000f), (back.Name, back.Config.Machine.Id, back.Config.LaserPage.Id, back.Bound.Width));
        Assert.Equal((0.8, 0.3), (back.SettingsCAM.WirejointWidth, mc.SettingsCAM.WirejointWidth));
    }

    [Fact]
    public void LayoutPartGapIsOneSetting()
    {
        // Install(7005) also appears in the import test, but each test has its own data folder, so
        // the two never clash.
        var lyt = new Layout(Install(7005)) { Filename = Path.Combine(mDataDir, "L.fxlyt") };
        // PartSettings binds the sheet settings' gap, ConfigureLaserDB edits the CAM settings' one
        lyt.Settings.Nest.PartGap = 4;
        // The gap set through Settings shows up through SettingsCAM, and after loading both paths
        // share one Nest object.
        Assert.Equal(4f, lyt.SettingsCAM.Layout.Nest.PartGap);
        lyt.Save();
        using var stm = File.OpenRead(lyt.Filename);
        var back = Layout.Load(stm);

        Assert.Same(back.Settings.Nest, back.SettingsCAM.Layout.Nest);
    }

    [Fact]
    public void ExportedMachineImportsWithItsLaserDB()
    {
        var mc = Install(7006);
        var file = Path.Combine(mDataDir, "LaserMaster.config");
        File.WriteAllText(file, LaserMaster);
        mc.ImportVulcanLaserDB(file);
        var dir = Path.Combine(mDataDir, "Export");
        // GetConfig exports the machine into dir, and SetConfig below imports it into machine
        // 7007, which starts with no pages.
        mc.GetConfig(dir);
        var other = Install(7007);
        Assert.Empty(other.LaserDB.Pages);

        other.SetConfig(dir);

        // Get is called again to read the state the import left.
        Assert.Equal(2, CutMachine.Get(7007).LaserDB.Pages.Count());
    }
}

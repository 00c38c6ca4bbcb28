/*
 * Feeds one LST text with five BEGIN_/ENDE_ tables to NcConfig.Create, then checks sheet and
 * zero-point values, punch lookups, program listings, subprogram placement through InitOpTree,
 * dumping and malformed input. Each table declares its columns with ZA,MM and MM rows that carry a
 * name and unit, then its data with ZA,DA and DA rows. PROGRAMM rows pair in order with the
 * START_TEXT/STOP_TEXT blocks that follow them.
 */
using System.IO;
using LSTParser;
using Xunit;

namespace Program.Tests.LSTParser;

public class NcConfigTests
{
    const string Lst = """
        BEGIN_SHEET_TECH
        ZA,MM,3
        MM,AT,1,20,1,1,0,0,'Width',in,
        MM,AT,1,30,1,1,0,0,'Height',in,
        MM,AT,1,40,1,1,0,0,'Thick',mm,
        ZA,DA,1
        DA,10,5,1.5
        ENDE_SHEET_TECH
        BEGIN_MACHINE_LOAD_DATA
        ZA,MM,2
        MM,AT,1,220,1,1,0,0,'OffsetX',mm,
        MM,AT,1,230,1,1,0,0,'OffsetY',mm,
        ZA,DA,1
        DA,12.5,7
        ENDE_MACHINE_LOAD_DATA
        BEGIN_PTT
        ZA,MM,2
        MM,AT,1,110,1,1,0,0,'Type',,
        MM,AT,1,210,1,1,0,0,'Id',T,
        ZA,DA,2
        DA,4,'RE10'
        DA,1,'RO5'
        ENDE_PTT
        BEGIN_WZG_STAMM
        ZA,MM,3
        MM,AT,1,20,1,1,0,0,'Id',T,
        MM,AT,1,180,1,1,0,0,'P1',mm,
        MM,AT,1,190,1,1,0,0,'P2',mm,
        ZA,DA,3
        DA,'RE10',10,5
        DA,'RO5',5
        DA,'CU1'
        ENDE_WZG_STAMM
        BEGIN_PROGRAMM
        ZA,MM,2
        MM,AT,1,10,1,1,0,0,'Name',T,
        MM,AT,1,20,1,1,0,0,'Type',T,
        ZA,DA,2
        DA,'MAIN','HP'
        DA,'SUB1','UP'
        START_TEXT
        N10G90
        N20TC_LASER_ON(1)
        STOP_TEXT
        START_TEXT
        N10G91
        STOP_TEXT
        ENDE_PROGRAMM
        """;

    [Fact]
    public void CreateSplitsTablesAndPairsProgramsWithTexts()
    {
        var cfg = NcConfig.Create(Lst);

        Assert.Equal(new[] { "SHEET_TECH", "MACHINE_LOAD_DATA", "PTT", "WZG_STAMM", "PROGRAMM" }, cfg.GetTables().Select(t => t.Name));
        // Width 10 and Height 5 are given in inches, so 10 × 25.4 = 254 and 5 × 25.4 = 127; Thick
        // is already in mm and stays 1.5.
        Assert.Equal(254, cfg.SheetX, 6);   // inch column converted
        Assert.Equal(127, cfg.SheetY, 6);
        Assert.Equal(1.5, cfg.SheetZ, 6);
        Assert.Equal(12.5, cfg.ZeroPointX, 6);
        Assert.Equal(7, cfg.ZeroPointY, 6);
        Assert.Equal(NcConfig.MachineTypes.Punch, cfg.TargettedMachine);

        var listings = cfg.GetNcListings().ToList();
        Assert.Equal("MAIN", cfg.MainProgramName);
        // MAIN is the only listing flagged main and gets the first START_TEXT block; SUB1 gets the
        // second.
        Assert.Equal(new[] { "N10G90", "N20TC_LASER_ON(1)" }, listings.Single(l => l.Item2).Item3);
        Assert.Equal(new[] { "N10G91" }, listings.Single(l => l.Item1 == "SUB1").Item3);
    }

    [Fact]
    public void PunchTypeComesFromTheTypeColumn()
    {
        var cfg = NcConfig.Create(Lst);

        // CU1 is listed even though it has no PTT row and no parameter values.
        Assert.Equal(new[] { "RE10", "RO5", "CU1" }, cfg.GetPunchIds());
        // Parameters come from WZG_STAMM, as many as the row holds: RE10 has two values and RO5
        // has one. The type comes from the PTT Type column.
        Assert.Equal(new float[] { 10, 5 }, cfg.GetPunchParametersF("RE10", out int rectType));
        Assert.Equal(4, rectType);
        Assert.Equal(new float[] { 5 }, cfg.GetPunchParametersF("RO5", out int roundType));
        Assert.Equal(1, roundType);
        Assert.Equal(4, cfg.GetPunchType("RE10", out var parameters));
        Assert.Equal(10, parameters.Count);
        // An unknown id gives null and type -1.
        Assert.Null(cfg.GetPunchParametersF("NONE", out int none));
        Assert.Equal(-1, none);
    }

    // InitOpTree runs without WPF types when given a builder; this one drops the operations but keeps where subprograms are placed
    sealed class Drop : IOpTreeBuilder, IOpBlockBuilder, ILogger
    {
        /// <summary>
        /// Positions of every subprogram placement, in the order InitOpTree reports them.
        /// </summary>
        public readonly List<(double, double)> Refs = [];
        /// <summary>
        /// Every block, main or sub, gets this same builder, so placements from all blocks collect
        /// in one list.
        /// </summary>
        public IOpBlockBuilder CreateOpBlockBuilder(string blockName, bool isMainBlock) => this;
        public void AddLineTo(int l, double x, double y, OpInfoBits b) { }
        public void AddArcTo(int l, double x, double y, double cx, double cy, OpInfoBits b) { }
        public void AddPunchLineTo(int l, double x, double y, string id, double a, int n, OpInfoBits b) { }
        public void AddPunchArcTo(int l, double x, double y, double cx, double cy, string id, double a, int n, OpInfoBits b) { }
        public void AddOpBlockRef(int l, string name, double x, double y, double r, bool part, List<string> lbls) => Refs.Add((x, y));
        public void SetPartEntryLine(int l) { }
        public void SetHeadActiveLine(int l) { }
        public void SetHeadInactiveLine(int l) { }
        public void Completed(int n) { }
        public void Error(string m) { }
        public void Error(string m, params object[] a) { }
        public void Info(string m) { }
        public void Info(string m, params object[] a) { }
        public void Warn(string m) { }
        public void Warn(string m, params object[] a) { }
    }

    [Fact]
    public void SubprogramInG90IsListedAsAbsolute()
    {
        // MAIN's laser cycle line becomes a call of SUB1, and SUB1's text switches from G91 to
        // G90, so the listing's third item must report it as absolute.
        var cfg = NcConfig.Create(Lst.Replace("N20TC_LASER_ON(1)", "SUB1").Replace("N10G91", "N10G90"));
        cfg.InitOpTree(new Drop(), new Drop());

        Assert.True(cfg.GetNcPrgListings().Single(l => l.Item1 == "SUB1").Item3);
    }

    [Fact]
    public void SubprogramEndInG91MainMovesOnWithoutTheZeroPointShift()
    {
        // MAIN becomes G91X10 followed by two SUB1 calls, and SUB1 moves X5. In incremental mode
        // the first call lands at X 10 and, after SUB1's 5, the second at 15; ZeroPointX 12.5 is
        // added to neither.
        var cfg = NcConfig.Create(Lst.Replace("N10G91", "N10X5").Replace("N10G90", "N10G91X10").Replace("N20TC_LASER_ON(1)", "SUB1\nSUB1"));
        var drop = new Drop();
        cfg.InitOpTree(drop, drop);

        Assert.Equal([(10.0, 0.0), (15.0, 0.0)], drop.Refs);
    }

    [Fact]
    public void DumpShowsShortRows()
    {
        // Console output is captured here and restored in finally, so the redirect cannot leak
        // into other tests.
        var console = Console.Out;
        var text = new StringWriter();
        Console.SetOut(text);
        try { NcConfig.Create(Lst).Dump(new CWriter()); }
        finally { Console.SetOut(console); }

        // CU1's row holds a single value, so finding it shows that short rows are printed.
        Assert.Contains("CU1", text.ToString());
    }

    [Fact]
    public void MissingEndOrEmptyInput()
    {
        Assert.Empty(NcConfig.Create("").GetTables());
        Assert.Throws<FileFormatException>(() => NcConfig.Create("BEGIN_A\nZA,MM,0\nENDE_B\n"));
        // A table or a text section that is never closed is reported.
        Assert.Throws<FileFormatException>(() => NcConfig.Create("BEGIN_A\nZA,MM,0\n"));
        Assert.Throws<FileFormatException>(() => NcConfig.Create("BEGIN_PROGRAMM\nSTART_TEXT\nN10G90\n"));
    }
}

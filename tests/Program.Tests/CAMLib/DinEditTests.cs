using global::CAMLib;
using Xunit;

namespace Program.Tests.CAMLib;

[Collection("CAMLib")]
public class DinEditTests
{
    internal const string Square = """
        %1(EDIT.DIN)
        Sheet_Size_X = 100
        Sheet_Size_Y = 50
        N10 G0 X10 Y10
        PM=1.000 CM=100.000 EM=1.000 ZRH=40
        M14
        G1 X20 Y10
        G1 X20 Y20
        G1 X10 Y20
        G1 X10 Y11
        M15
        N20 G0 X40 Y10
        PM=1.000 CM=100.000 EM=1.000 ZRH=40
        M14
        G1 X50 Y10
        G1 X50 Y20
        G1 X40 Y20
        G1 X40 Y11
        M15
        N30 G99
        """;

    static NCCodeFile Load(string name, string text) => NCCodeFile.LoadNCCodeFile(CamEnv.Write(name, text));

    // the lines AddRemnantCut inserted: the start of the program is 3 lines, the rest is inserted before "N30 G99"
    static List<string> Inserted(NCCodeFile f) => f.ModifiedLines.GetRange(f.Lines.Length - 1, f.ModifiedLines.Count - f.Lines.Length);

    // the program with both cuts is loaded again: both are found and deleting them gives the original lines
    static void FoundAndDeleted(NCCodeFile f, IEnumerable<string> lines)
    {
        var g = Load("remnant-cut.din", string.Join("\n", lines));
        Assert.Equal(2, g.RemnantCut.Count);
        g.DeleteRemnantCut();
        Assert.Equal(f.Lines, g.ModifiedLines);
    }

    [Fact]
    public void RemnantCut_AddedThenFoundAndDeleted()
    {
        var f = Load("remnant.din", Square);
        CamEnv.German(() => Assert.Equal(1, f.AddRemnantCut(10, 5.5f, 2, 1)));
        var added = Inserted(f);
        // the larger strip (y > 25.5, the parts end at y 20) is cut first across the sheet, then x > 55.5 up to it
        Assert.Equal(["G20 X31", "N31 (Remnant Cut)", "G90", "G0 X2 Y25.5"], added.Take(4));
        Assert.Contains("G1 X98 Y25.5", added);
        Assert.Contains("G0 X55.5 Y24.5", added);
        Assert.Equal("N30 G99", f.ModifiedLines[^1]);
        FoundAndDeleted(f, f.ModifiedLines);
    }

    [Fact]
    public void RemnantCut_AtFileStart_DeletesBothBlocks()
    {
        var f = Load("remnant3.din", Square);
        f.AddRemnantCut(10, 5, 2, 1);
        FoundAndDeleted(f, f.Lines.Take(3).Concat(Inserted(f)).Concat(f.Lines.Skip(3)));
    }

    [Fact]
    public void RemnantCut_GoesBeforeTheMainProgramsG99()
    {
        var f = Load("remnant-subs.din", DinFileTests.Subs);
        Assert.Equal(1, f.AddRemnantCut(10, 5, 2, 1));
        Assert.Equal(["N20 G22 J200", "G20 X31", "N31 (Remnant Cut)"], f.ModifiedLines.Skip(4).Take(3));
    }

    [Fact]
    public void ModifyWireJoint_RewritesTheClosingMove()
    {
        var f = Load("wire.din", Square);
        var c = f.GetWirejointedContours();
        Assert.Equal(2, c.Count);
        CamEnv.German(() => f.ModifyWireJoint(2.5, [c[0]]));
        Assert.Equal("G01 X10 Y12.5", f.ModifiedLines[9]);
        Assert.Equal(f.Lines[17], f.ModifiedLines[17]);
    }

    [Fact]
    public void UpdateLaserMethod_WritesToEverySimilarContour()
    {
        var f = Load("similar.din", Square);
        var sel = f.Contours[0];
        var similar = f.GetSimilarContours(sel);
        Assert.Equal(2, similar.Count);

        sel.CutMethod.Prehole = true;
        f.UpdateLaserMethod("CutMethod", sel, similar);
        Assert.Equal("PM=1.000 CM=100.200 EM=1.000 ZRH=40", f.ModifiedLines[4]);
        Assert.Equal("PM=1.000 CM=100.200 EM=1.000 ZRH=40", f.ModifiedLines[12]);

        sel.ZRetract.Height = 12.5;
        CamEnv.German(() => f.UpdateLaserMethod("ZRetract", sel, similar));
        Assert.EndsWith("ZRH=12.5", f.ModifiedLines[12]);
    }

    [Fact]
    public void GetSimilarContours_ContoursWithoutSomeMethods() // as LST conversions write them
    {
        var f = Load("similar-bare.din", Square.Replace(" EM=1.000 ZRH=40", ""));
        Assert.Equal(2, f.GetSimilarContours(f.Contours[0]).Count);
    }
}

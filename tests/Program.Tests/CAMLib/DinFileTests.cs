/*
 * Loads DIN programs through NCCodeFile.LoadNCCodeFile after CamEnv.Write puts them in the test
 * folder. It checks the parsed program number, the sheet size, the contours with their pierce, cut
 * and end methods, the segments, the wire joint, the parts, the drawing and the per-line LineInfo
 * table. The two inline programs cover traverses, P-variables, arcs, incremental G91 moves, a G27
 * loop and G22 subprograms, and other tests build their programs inline. Error reporting is
 * checked through the static NCException event, which the test detaches again.
 */
using Flux.API;
using global::CAMLib;
using Xunit;

namespace Program.Tests.CAMLib;

/// <summary>
/// xUnit runs classes of the same named collection one at a time, so these tests never run in
/// parallel with the other CAMLib classes.
/// </summary>
[Collection("CAMLib")]
public class DinFileTests
{
    // traverse, pierce/cut/end methods, P-variable, arc, wire joint gap, G27 loop, G22 subprogram
    internal const string Din = """
        %1(TEST.DIN)
        Sheet_Size_X = 100.5
        Sheet_Size_Y = 50
        P1=20
        N10 G0 X10 Y10
        PM=1.000 CM=100.000 EM=1.000 ZRH=40
        M14
        G1 X=P1 Y10
        G3 X20 Y20 I0 J5
        G1 X10 Y20
        G1 X10 Y11
        M15
        N40 G0 X60 Y40
        PM=1.000 CM=100.000 EM=1.000 ZRH=40
        M14
        G91
        N41 G1 X5
        G27 X41 Z3
        G90
        M15
        N50 G22 J100
        N60 G99
        N100
        G0 X50 Y10
        PM=20.000 CM=110.000 EM=2.000 ZRH=30
        M14
        G2 X50 Y10 I5 J0
        M15
        G99
        """;

    // internal subprograms as the LST conversion writes them: each ends with M17, the file with the N2147483647 block
    internal const string Subs = """
        %1(SUBS.DIN)
        Sheet_Size_X = 100
        Sheet_Size_Y = 50
        N10 G22 J100
        N20 G22 J200
        N30 G99

        N100 (SQUARE)
           G0 X10 Y10
           PM=1.000 CM=100.000 EM=1.000 ZRH=40
           M14
           G1 X20 Y10
           G1 X20 Y20
           G1 X10 Y20
           G1 X10 Y11
           M15
           M17
        N200 (CIRCLE)
           G0 X50 Y10
           PM=1.000 CM=100.000 EM=1.000 ZRH=40
           M14
           G2 X50 Y10 I5 J0
           M15
           M17

        N2147483647
        CallBoundPrg
        G99
        """;

    [Fact]
    public void LoadNCCodeFile_ReadsContoursMethodsPartsAndLines()
    {
        DINFile f = null;
        // The variable is assigned inside the lambda handed to CamEnv.German, and the cast holds
        // because this .din file loads as a DINFile.
        CamEnv.German(() => f = (DINFile)NCCodeFile.LoadNCCodeFile(CamEnv.Write("load.din", Din)));

        Assert.Equal("1", f.ProgramNumber);
        Assert.Equal(100.5f, f.SheetSize.X); // read with the invariant culture
        // The three contours are the square from N10, the G91 line from N40 and the circle of
        // block N100, which is reached through G22 J100.
        Assert.Equal(3, f.Contours.Length);

        var sq = f.Contours[0];
        // PM=1, CM=100, EM=1 and ZRH=40 are expected to give these methods and a retract height of
        // 40.
        Assert.Equal(EPierceType.Normal, sq.PierceMethod.PierceID);
        Assert.Equal((ECutProcess.Cutting, EContourType.Large), (sq.CutMethod.Process, sq.CutMethod.Contour));
        Assert.Equal(EZRetract.DefinedDist, sq.LaserEndMethod.EndID);
        Assert.Equal(40, sq.ZRetract.Height);
        // The four segments are G1 to (20,10), the G3 half circle around (20,15) to (20,20), G1 to
        // (10,20) and G1 to (10,11).
        Assert.Equal(4, sq.Segments.Length);
        Assert.Equal(new Point2(20, 10), sq.Segments[0].Seg.B); // X=P1
        Assert.True(sq.Segments[1].Seg.IsCurved);
        // The contour stops at (10,11), 1 short of its start at (10,10), and that gap is the
        // expected joint width.
        Assert.True(sq.HasWireJoint);
        Assert.Equal(1, sq.WireJointWidth);

        // G27 runs block N41 three times; the loop line maps to the last pass
        var loop = f.Contours[1];
        // With G91 active, each pass moves X by 5 from 60, reaching 65, 70 and 75.
        Assert.Equal(3, loop.Segments.Length);
        Assert.Equal(new Point2(75, 40), loop.Segments[^1].Seg.B);
        // LineInfo is indexed from 0 with the % line first, so index 16 is the N41 line.
        Assert.Same(loop.Segments[^1], f.LineInfo[16].Item3);

        var circle = f.Contours[2];
        Assert.True(circle.Segments.Single().Seg.IsCircle);
        // PM=20, CM=110 and EM=2 in block N100 are expected to give these three values.
        Assert.Equal((EPierceType.MultipleStep, EContourType.Medium, EZRetract.Home), (circle.PierceMethod.PierceID, circle.CutMethod.Contour, circle.LaserEndMethod.EndID));

        // LineInfo: N block, line within the block, segment (BlockSearchDialog reads it so)
        var (blk, inBlk, seg) = f.LineInfo[8];
        // Index 8 is the G3 line, the fifth line of the block when the N10 line counts as the
        // first.
        Assert.Equal((10, 5), (blk, inBlk));
        Assert.Same(sq.Segments[1], seg);
        // Index 26 is the G2 line inside block N100.
        Assert.Equal(100, f.LineInfo[26].Item1);

        Assert.Equal(2, f.Parts.Single().Contours.Length);
        // The three G0 moves, to (10,10), (60,40) and (50,10), are the traverses.
        Assert.Equal(3, f.Drawing.Segs.Count(s => s.SegType == NCDrawing.ESegmentType.Traverse));
    }

    [Fact]
    public void TcWrite_AddsOnlyTheTextSegments_AlsoInAnExternalSubprogram()
    {
        Directory.CreateDirectory(Path.Combine(CamEnv.Root, "zyklen"));
        // External subprogram 5 is written under zyklen, and the main program's G22 L5 runs it.
        CamEnv.Write("zyklen/5.zyk", "%5\nG90\nG90\nG90\nG90\nG0 X30 Y30\nG253 F=\"CD\" E0\nM14\nTC_WRITE R[5;0;0]\nTC_LASER_OFF R[1]\nM17\n");
        var f = NCCodeFile.LoadNCCodeFile(CamEnv.Write("write.din", "%1\nN10 G0 X10 Y10\nG253 F=\"AB\" E0\nM14\nTC_WRITE R[5;0;0]\nTC_LASER_OFF R[1]\nN20 G22 L5\nN30 G99\n"));

        // One contour is the text in the main program and the other is the text of the subprogram.
        Assert.Equal(2, f.Contours.Length);
        var text = f.Contours[0];
        Assert.True(text.IsMarking);
        Assert.Equal(ECutProcess.Marking, text.CutMethod.Process);
        Assert.Single(text.Segments, s => s.SegType == NCDrawing.ESegmentType.Traverse);
        Assert.True(text.Segments.Length > 2);
        // Index 4 is the TC_WRITE line, which maps to a part-contour segment of the text.
        Assert.Equal(NCDrawing.ESegmentType.PartContour, f.LineInfo[4].Item3.SegType);
    }

    [Fact]
    public void G22J_RunsItsSubprogramUpToM17()
    {
        var f = NCCodeFile.LoadNCCodeFile(CamEnv.Write("subs.din", Subs));
        Assert.Equal(2, f.Contours.Length); // the square's call does not run the circle too
        // G2 from (50,10) back to (50,10) with I5 gives a full circle.
        Assert.True(f.Contours[1].Segments.Single(s => s.SegType == NCDrawing.ESegmentType.PartContour).Seg.IsCircle);
    }

    [Fact]
    public void UnknownGCode_RaisesNCException()
    {
        string msg = null;
        Action<string> h = m => msg = m;
        // The handler is attached only around the load, and the finally removes it from the static
        // event so it sees no errors from later tests.
        NCCodeFile.NCException += h;
        try { NCCodeFile.LoadNCCodeFile(CamEnv.Write("bad.din", "%1\nN10 G821\nN20 G99\n")); }
        finally { NCCodeFile.NCException -= h; }
        Assert.Contains("UnknowGCommand", msg);
    }
}

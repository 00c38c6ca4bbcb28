/*
 * Checks BendBoost against parts saved as .fx files in fresh temp folders: the KB40 JSON built
 * from a part's fold stacks, the outputs written for a part, the TSO batch of several parts, a
 * bend machine's tool map and the messages made from stage states. Each test saves its parts with
 * Sys.SaveCurl and passes the path to BendBoost. The bend-machine tests also point the static
 * Flux.FX.DataDir at a new folder, so the class sits in a collection whose tests xUnit does not
 * run in parallel.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using Flux.API;
using Xunit;
using EKind = Flux.ProgOutput.EKind;
using EFlags = Flux.KB40Pallet.Data.EFlags;

namespace Program.Tests.FluxAPI;

[Collection("Flux data dir")]
public class BendBoostTests
{
    /// <summary>
    /// A new GUID-named folder under the temp path on each call, so tests never see each other's
    /// files; nothing here deletes the folders.
    /// </summary>
    static string TempDir()
    {
        var dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
        Directory.CreateDirectory(dir);
        return dir;
    }

    // a part file (.fx) as the engine writes it
    static string SavePart(string dir, string name, Flux.Part part)
    {
        var file = Path.Combine(dir, name);
        Sys.SaveCurl(part, file);
        return file;
    }

    // a bend machine in a fresh Flux data dir; returns its id
    static string InstallBendMachine(string curl = null)
    {
        var id = Guid.NewGuid().ToString("N");
        // Setting the static Flux.FX.DataDir here means each call replaces the data dir of the
        // call before, so only the latest machine can be found.
        var dir = Path.Combine(Flux.FX.DataDir = TempDir(), "Machine", id);
        Directory.CreateDirectory(dir);
        File.WriteAllLines(Path.Combine(dir, "options.ini"), ["[Data]", "Name=Brake", "Kind=Bend"]);
        // Without curl text the machine folder holds only options.ini, which is the bare machine
        // that the messages test installs.
        if (curl != null)
            File.WriteAllText(Path.Combine(dir, "machine.curl"), curl);
        return id;
    }

    static Flux.ProgOutput Output(EKind kind, string file) => new() { Kind = kind, OutputFile = file };

    [Fact]
    public void KB40JsonGivesEachHeadConfigurationOneDeviceIdThatThePickupsUse()
    {
        var dir = TempDir();
        // a line (0,0)-(10,0) and back along the major arc about (5,-3), clockwise
        var head = new Flux.Drawing2 { OuterPlines = { new Pline { IsClosed = true }.Add(new Point2(0, 0)).Add(new Point2(10, 0), new Point2(5, -3), false) } };
        var tech = new Flux.FoldTech();
        // Four stacks: the first and third share one head drawing, the second is central with no
        // drawing, and the fourth repeats the third's 180° with no drawing.
        tech.Centering.KB40Stacks.AddRange([
            new() { Flags = EFlags.SegmentIsHead | EFlags.SegmentIsFoot, BoostTheta = 0, HeadDrawing = head },
            new() { Flags = EFlags.SegmentIsCentral, BoostTheta = 90 },
            new() { Flags = EFlags.SegmentIsFoot | EFlags.SegmentIsHead, BoostTheta = 180, HeadDrawing = head },
            new() { Flags = EFlags.SegmentIsFoot | EFlags.SegmentIsHead, BoostTheta = 180 }]);
        var part = new Flux.Part { FoldTech = tech, Dwg = new() { OuterPlines = { Pline.MakeRectangle(new Bound2(0, 0, 400, 200)) } } };

        var boost = new BendBoost(SavePart(dir, "P.fx", part));
        var json = JsonNode.Parse(BendBoost.KB40Writer.GetJson(boost.Part.FoldTech));

        var devices = json["nextWorkplaceLoadingDeviceComponents"].AsArray();
        // The two stacks with the same drawing share device id 0; the stack without a drawing gets
        // id 1, whose shape stays null.
        Assert.Equal([0, 1], devices.Select(d => (int)d["loadingDeviceComponentId"]));
        Assert.Null(devices[1]["shape"]);
        var contour = devices[0]["shape"]["regions"][0]["outerContour"];
        // The contour has no start entry. The segments begin with the major arc from (10,0), split
        // at its lowest point (5, -3 - √34) ≈ (5, -8.831) into two clockwise arcs, and end with
        // the line back to (10,0).
        Assert.Null(contour["start"]);
        Assert.Equal(["ARC 5,-8.831 true", "ARC 0,0 true", "LINE 10,0 "],
            contour["segments"].AsArray().Select(s => $"{s["type"]} {s["x"]},{s["y"]} {s["cw"]}"));
        // The radius from the centre (5,-3) to (0,0) is √(5² + 3²) = √34 ≈ 5.831, compared to 9
        // decimal places.
        Assert.Equal(Math.Sqrt(34), (double)contour["segments"][0]["r"], 9);

        var pickups = json["nextWorkplacePartPickupInfo"]["partPickupInfoForValidPartRotationIntervals"].AsArray();
        // Each pickup is a zero-width rotation interval at a stack's BoostTheta, and the fourth
        // stack adds no entry of its own. At 90° device 1 is turned by -90° and offset to (0,200);
        // at 180° device 0 sits at (400,200), the far corner of the 400 by 200 part.
        Assert.Equal(["0-0: 0 0 0,0", "90-90: 1 -90 0,200", "180-180: 0 180 400,200"], pickups.Select(p =>
        {
            var d = p["positionedLoadingDeviceComponents"][0];
            return $"{p["partRotationIntervalBegin"]}-{p["partRotationIntervalEnd"]}: {d["loadingDeviceComponentId"]} {d["loadingDeviceRotationAngle"]} " +
                $"{d["xOffsetPartOriginToOriginOfRotatedLoadingDeviceComponent"]},{d["yOffsetPartOriginToOriginOfRotatedLoadingDeviceComponent"]}";
        }));
    }

    [Fact]
    public void GenerateOutputsWritesTheBendOutputsThePartAndItsOutFileIntoTheFolder()
    {
        var dir = TempDir();
        var outDir = Path.Combine(dir, "out");
        Directory.CreateDirectory(outDir);
        var part = new Flux.Part { BendTech = new() { Outputs = { Output(EKind.BendNC, "P1.bnc"), Output(EKind.Report, "P1.pdf") } } };
        // GeometryFile differs from the saved path only in the case of its extension; the expected
        // names still end in -out.fx and -out.out.
        var boost = new BendBoost(SavePart(dir, "P1.fx", part)) { GeometryFile = Path.Combine(dir, "P1.FX") };

        boost.GenerateOutputs(false, false, outDir);

        // The part's own outputs come first, in their order, with BendNC mapped to NC; the part
        // copy and its out file follow, and every file must then exist in outDir.
        Assert.Equal([(BendBoost.EOutputKind.NC, "P1.bnc"), (BendBoost.EOutputKind.Report, "P1.pdf"), (BendBoost.EOutputKind.FX, "P1-out.fx"), (BendBoost.EOutputKind.OUT, "P1-out.out")],
            boost.Outputs.Select(o => (o.FileType, Path.GetFileName(o.FilePath))));
        Assert.All(boost.Outputs, o => Assert.True(File.Exists(Path.Combine(outDir, Path.GetFileName(o.FilePath)))));
    }

    [Fact]
    public void AnUnknownOutputKindGivesANullEntry()
    {
        var dir = TempDir();
        var part = new Flux.Part { FoldTech = new() { Outputs = { Output(EKind.FoldNC, "P2.fnc"), Output((EKind)99, "P2.xyz") } } };
        var boost = new BendBoost(SavePart(dir, "P2.fx", part));

        // Outputs keeps one entry per ProgOutput in its place: FoldNC maps to NC just as BendNC
        // does, kind 99 leaves a null, and the FX and OUT entries still follow.
        boost.GenerateOutputs(false, false, dir);

        Assert.Equal([BendBoost.EOutputKind.NC, null, BendBoost.EOutputKind.FX, BendBoost.EOutputKind.OUT], boost.Outputs.Select(o => o?.FileType));
    }

    [Fact]
    public void BatchTSOWritesTheBatchOfTheReadyPartsIntoTheFolder()
    {
        var dir = TempDir();
        var outDir = Path.Combine(dir, "tso");
        var ready = new Flux.Part { BendTech = new() { MachineId = "7", ReadyForTSO = true } };
        // A and C are ready for TSO, B lacks ReadyForTSO, and D names a file that was never saved.
        var files = new List<string> { SavePart(dir, "A.fx", ready), SavePart(dir, "B.fx", new Flux.Part { BendTech = new() { MachineId = "7" } }), SavePart(dir, "C.fx", ready), Path.Combine(dir, "D.fx") };
        var boost = new BendBoost();

        Assert.True(boost.BatchTSO(false, files, outDir));

        // Only A and C go into boost.tso. B and D each leave a message that carries their path as
        // its first argument, and a batch whose only file can't be loaded returns false.
        Assert.Equal([files[0], files[2]], (List<string>)Sys.LoadCurl(Path.Combine(outDir, "boost.tso")));
        Assert.Equal([(Flux.FBoost.E.NotReadyForTSO, files[1]), (Flux.FBoost.E.CantLoadPart, files[3])], boost.Messages.Select(m => (m.E, (string)m.Args[0])));
        Assert.False(new BendBoost().BatchTSO(false, [files[3]], outDir));

        // a blank folder puts the batch in the working folder
        var cwd = Directory.GetCurrentDirectory();
        Directory.SetCurrentDirectory(outDir);
        try { Assert.True(new BendBoost().BatchTSO(false, [files[0]], "")); }
        finally { Directory.SetCurrentDirectory(cwd); }
        // The blank-folder run has written over outDir's boost.tso, which now lists A alone.
        Assert.Equal([files[0]], (List<string>)Sys.LoadCurl(Path.Combine(outDir, "boost.tso")));
    }

    [Fact]
    public void BendMachineToolMapSortsTheToolsOfACombinedAlias()
    {
        var id = InstallBendMachine("(Flux.BendMachine, FluxAPI) { ToolMap = [ \"P2 + D1\" = \"T1\" \"D2\" = \"T2\" ] }");

        var machine = BendMachine.Get(id);
        // The combined alias comes back as "D1+P2", with its spaces dropped and its parts sorted,
        // while a single tool name stays as it is; an unknown id gives null.
        Assert.Equal(new Dictionary<string, string> { ["D1+P2"] = "T1", ["D2"] = "T2" }, machine.ToolMap);
        Assert.Null(BendMachine.Get(id + "x"));

        // An edit of the machine's map that keeps its size is seen on the next read.
        machine.Q2.ToolMap["D2"] = "T3";
        Assert.Equal("T3", machine.ToolMap["D2"]);
    }

    [Fact]
    public void BoostMessagesSplitStageStatesIntoErrorsAndWarningsAndTranslateThem()
    {
        var id = InstallBendMachine();
        // One stage with two state flags: a LinearForce of 150 on a die with MaxLoad 200, and
        // RefBend 2.
        var stage = new Flux.BendOp { Name = "Bend 2", State = Flux.EBStatus.DieOverload | Flux.EBStatus.ACBNoRef, LinearForce = 150, UsedDie = new() { MaxLoad = 200 }, ACB = { RefBend = 2 } };
        var file = SavePart(TempDir(), "P.fx", new Flux.Part { BendTech = new() { MachineId = id, Stages = { stage } } });

        var msgs = BendBoost.GetMessagesFromFX(file);

        // DieOverload becomes an error whose second argument is 150 / 200 × 100 = "75.0", and
        // ACBNoRef becomes a warning whose argument reads "3" for RefBend 2. A third error with no
        // stage state follows, and its kind is NoMCLicense.
        Assert.Equal([(true, Flux.EBStatus.DieOverload, "75.0"), (false, Flux.EBStatus.ACBNoRef, "3"), (true, 0, null)],
            msgs.Select(m => (m.Error, m.EB, m.Args.Skip(1).FirstOrDefault()?.ToString())));
        Assert.Equal(Flux.FBoost.E.NoMCLicense, msgs[2].E);
        var text = BendBoost.TranslateMessage(msgs[0]);
        // The German text is the stage name, a colon and the state name, and the load percentage
        // is passed on as the only argument.
        Assert.Equal("Bend 2: DieOverload", text.Msg["German"]);
        Assert.Equal(["75.0"], text.Args);
    }
}

/*
 * Checks LytExtensions.MoveSliceLine on a 3000 × 1500 sheet. A move that would take a line beyond
 * its allowed range is refused and leaves the line where it was.
 */
using Flux.API;
using Vulcan;
using Xunit;

namespace Program.Tests.VulcanLayout;

// LytExtensions.MoveSliceLine: the slice-line move of the layout editor's skeleton tab
[Collection("Flux data dir")]
public class LytExtensionsTests : IDisposable
{
    readonly string mDataDir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());

    public void Dispose() => Directory.Delete(mDataDir, true);

    // a 3000 x 1500 sheet on a machine installed in a temp Flux data dir
    Layout NewLayout()
    {
        Flux.FX.DataDir = mDataDir;
        var dir = Directory.CreateDirectory(Path.Combine(mDataDir, "Machine", "7101"));
        File.WriteAllLines(Path.Combine(dir.FullName, "options.ini"), ["[Data]", "Name=Laser", "NCExtension=DIN"]);
        return new Layout(CutMachine.Get(7101)) { SheetSize = new Size2(3000, 1500) };
    }

    [Fact]
    public void HorizontalLineMovesOntoTheTopEdgeButNotPastIt()
    {
        var lyt = NewLayout();
        var line = new SliceLine { Pt = new Point2(0, 1000), Angle = 0 };
        // From Y 1000, a move of +500 lands exactly on the 1500 top edge and is accepted; a
        // further +10 is refused.
        Assert.True(lyt.MoveSliceLine(line, 500));
        Assert.Equal(1500, line.Pt.Y);
        Assert.False(lyt.MoveSliceLine(line, 10));
        Assert.Equal(1500, line.Pt.Y);
    }

    [Fact]
    public void VerticalLineMovesInXAndNeverOntoTheLeftEdge()
    {
        var lyt = NewLayout();
        var line = new SliceLine { Pt = new Point2(100, 200), Angle = 90 };
        // From X 100, a move of -100 would land on the left edge at 0 and is refused. A move of
        // -99 stops at X 1 and is accepted, and Y stays at 200.
        Assert.False(lyt.MoveSliceLine(line, -100));
        Assert.Equal(100, line.Pt.X);
        Assert.True(lyt.MoveSliceLine(line, -99));
        Assert.Equal(new Point2(1, 200), line.Pt);
    }
}

/*
 * Checks how NcItem splits an NC line into words and sub calls, and how NcParser reads block
 * numbers, cycles and G codes.
 */
using LSTParser;
using Xunit;

namespace Program.Tests.LSTParser;

public class NcTokenTests
{
    [Fact]
    public void NumbersEndAtTheNextWordLetter()
    {
        // N120 yields no item here. Each value, sign included, runs until the next address letter.
        var words = NcItem.Parse("N120G01X93.116Y-525.884").Select(i => (i.Type, i.Chr, i.Str)).ToList();

        Assert.Equal(new[]
        {
            (NcItem.Types.NcWord, 'G', "01"),
            (NcItem.Types.NcWord, 'X', "93.116"),
            (NcItem.Types.NcWord, 'Y', "-525.884"),
        }, words);

        // a spline start without BTAN keeps the coordinates that follow it
        Assert.Equal(new[] { ('X', "10"), ('Y', "20") }, NcItem.Parse("ASPLINE X10 Y20").Select(i => (i.Chr, i.Str)));
    }

    [Fact]
    public void CycleAfterBlockNumberIsASubCall()
    {
        var call = Assert.Single(NcItem.Parse("N130TC_LASER_ON(5,\"P1\",2)"));

        Assert.Equal(NcItem.Types.SubCall, call.Type);
        Assert.Equal("TC_LASER_ON", call.Str);

        // The block number 130 and the trailing comment are split off, and the cycle's argument
        // text comes back as "5".
        var block = NcParser.ParseNcBlock("N130TC_LASER_ON(5) ; on");
        Assert.Equal(130, block.Item1);
        Assert.True(NcParser.IsNcCycle(block.Item2, out var name, out var args));
        Assert.Equal(("TC_LASER_ON", "5"), (name, args));
        Assert.True(NcParser.IsGCode("G01X93.116Y-525.884", out var codes));
        Assert.Equal((1, 93.116f, -525.884f), (codes.G, codes.X, codes.Y));
    }
}

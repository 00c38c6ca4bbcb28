using CUILib;
using Xunit;

namespace Program.Tests.CUILib;

public class AltelorOrderTests
{
    [Fact]
    public void DigitRunsSortByValueIgnoringCase()
    {
        string[] names = ["part10", "Part2", "part1b", "PART1a", "bar"];
        Assert.Equal(["bar", "PART1a", "part1b", "Part2", "part10"], names.Order(AltelorOrder.It));
    }

    [Fact]
    public void NonAsciiDigitsCompareAsCharacters()
    {
        // Arabic-Indic and full-width digits: the sort used to loop for ever on them.
        string[] names = ["x\u0663", "x\u0661", "x\uFF12", "x2"];
        Assert.Equal(["x2", "x\u0661", "x\u0663", "x\uFF12"], names.Order(AltelorOrder.It));
    }
}

/*
 * Writes a small zip archive with a .wad extension and opens its entry through ZipResource, using
 * a backslash path in a different case. It also checks that a missing entry gives null.
 */
using System.IO.Compression;
using CUILib;
using Xunit;

namespace Program.Tests.CUILib;

public class ZipResourceTests
{
    [Fact]
    public void OpensEntryByBackslashPathIgnoringCase()
    {
        string wad = Path.Combine(Path.GetTempPath(), $"res-{Guid.NewGuid():N}.wad");
        try
        {
            // The archive is disposed before ZipResource opens it, which writes the zip's central
            // directory.
            using (var zip = ZipFile.Open(wad, ZipArchiveMode.Create))
            using (var w = new StreamWriter(zip.CreateEntry("Res/Lang/Home.txt").Open()))
                w.Write("ECmd.Done,Done");

            using var res = new ZipResource(wad);
            using (var r = new StreamReader(res.Open(@"res\lang\HOME.txt")))
                Assert.Equal("ECmd.Done,Done", r.ReadToEnd());
            Assert.Null(res.Open(@"Res\Lang\Missing.txt"));
        }
        finally
        {
            File.Delete(wad);
        }
    }
}

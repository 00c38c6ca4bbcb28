/*
 * Builds a temporary folder tree and runs FileSearch over it with two extension patterns and a
 * name filter. It waits for SearchCompleted, checks which files were found and deletes the tree
 * afterwards.
 */
using CUILib;
using Xunit;

namespace Program.Tests.CUILib;

public class FileSearchTests
{
    [Fact]
    public void FindsMatchingNamesInSubfolders()
    {
        string dir = Directory.CreateTempSubdirectory("search").FullName;
        try
        {
            Directory.CreateDirectory(Path.Combine(dir, "sub"));
            foreach (var f in new[] { "Bracket7.LST", "sub/bracket8.din", "sub/bracket9.txt", "plate.din" })
                File.WriteAllText(Path.Combine(dir, f), "");
            var search = new FileSearch(["*.lst", "*.din"]);
            using var done = new ManualResetEventSlim();
            search.SearchCompleted += done.Set;

            search.StartSearch(dir, "BRACKET");

            // The wait is bounded at 5 s, so a search that never completes fails the test instead
            // of hanging it.
            Assert.True(done.Wait(5000));
            // Only the two names containing BRACKET in any case and ending in .lst or .din match,
            // one of them in the subfolder. They are sorted before comparing.
            Assert.Equal(["Bracket7.LST", "bracket8.din"], search.Files.Select(Path.GetFileName).Order());
        }
        finally
        {
            Directory.Delete(dir, true);
        }
    }
}

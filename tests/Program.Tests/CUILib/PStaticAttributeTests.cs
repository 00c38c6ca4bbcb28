/*
 * Saves the [PStatic] static fields of this assembly to a Curl file, changes them, and loads the
 * file again. It checks that only the marked field gets its saved value back.
 */
using PelbeRex;
using Xunit;

namespace Program.Tests.CUILib;

[PStatic]
static class PStaticHolder
{
    [PStatic]
    internal static string sFolder = "first";

    internal static string sNotSaved = "first";
}

public class PStaticAttributeTests
{
    [Fact]
    public void SaveThenLoadRestoresMarkedFieldsOnly()
    {
        string file = Path.Combine(Path.GetTempPath(), $"pstatic-{Guid.NewGuid():N}.curl");
        try
        {
            // AddAssembly registers the assembly whose marked fields Save and Load handle.
            PStaticAttribute.AddAssembly(typeof(PStaticHolder).Assembly);
            PStaticHolder.sFolder = PStaticHolder.sNotSaved = @"C:\Programs";
            PStaticAttribute.Save(file);
            PStaticHolder.sFolder = PStaticHolder.sNotSaved = "changed";

            PStaticAttribute.Load(file);

            Assert.Equal(@"C:\Programs", PStaticHolder.sFolder);
            // The unmarked field keeps the value set after saving.
            Assert.Equal("changed", PStaticHolder.sNotSaved);
        }
        finally
        {
            File.Delete(file);
        }
    }
}

using System.Globalization;
using CAMLib;
using Xunit;

namespace Program.Tests.Vulcan;

[CollectionDefinition("Vulcan", DisableParallelization = true)]
public class VulcanCollection { }

/// <summary>Points CAMLib's data paths at one temp folder.</summary>
static class VulcanTestData
{
    public static readonly string Dir = Path.Combine(Path.GetTempPath(), "VulcanTests" + Environment.ProcessId);

    static VulcanTestData()
    {
        Directory.CreateDirectory(Dir);
        Lib.ProgramDataPath = Dir;
        Lib.PLCMiscParamsPath = Path.Combine(Dir, "MiscCtrlParam.bin");
    }

    public static string TempFile(string name) => Path.Combine(Dir, name);

    /// <summary>Runs the action under a comma-decimal culture.</summary>
    public static void InGerman(Action action)
    {
        var culture = CultureInfo.CurrentCulture;
        CultureInfo.CurrentCulture = new CultureInfo("de-DE");
        try { action(); }
        finally { CultureInfo.CurrentCulture = culture; }
    }
}

using System.Globalization;
using CAMLib;

namespace Program.Tests.Vulcan;

/// <summary>
/// A temp folder for the files the tests write. The tests run in CAMLib's collection, whose fixture points
/// Lib.ProgramDataPath at a temp folder and which keeps Lib's statics to one test at a time.
/// </summary>
static class VulcanTestData
{
    public static readonly string Dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "vulcan-" + Guid.NewGuid().ToString("n"))).FullName;

    static VulcanTestData() => Lib.PLCMiscParamsPath = Path.Combine(Dir, "MiscCtrlParam.bin");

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

using global::CAMLib;
using Xunit;

namespace Program.Tests.CAMLib;

/// <summary>
/// Points Lib's fixed C:\ProgramData paths at a temp folder and writes the small programs the tests load.
/// The tests share Lib's statics, so they run in one collection.
/// </summary>
[CollectionDefinition("CAMLib", DisableParallelization = true)]
public class CamCollection : ICollectionFixture<CamCollection.Setup>
{
    public class Setup { public Setup() => _ = CamEnv.Root; }
}

static class CamEnv
{
    // lower case: DINFile looks for zyklen\<n>.zyk under the lower-cased program folder
    public static readonly string Root = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "camlib-" + Guid.NewGuid().ToString("n"))).FullName;

    static CamEnv()
    {
        Lib.ProgramDataPath = Lib.ProgramsPath = Root;
        Lib.ProgramLogPath = Path.Combine(Root, "Log");
        Lib.PLCTextPath = Path.Combine(Root, "Text");
        CAMLibLangUtils.Tables = [];
    }

    public static string Write(string name, string text)
    {
        var path = Path.Combine(Root, name);
        File.WriteAllText(path, text.Replace("\r", ""));
        return path;
    }

    // runs a body under a comma-decimal culture
    public static void German(Action body)
    {
        var old = System.Globalization.CultureInfo.CurrentCulture;
        System.Globalization.CultureInfo.CurrentCulture = new("de-DE");
        try { body(); } finally { System.Globalization.CultureInfo.CurrentCulture = old; }
    }
}

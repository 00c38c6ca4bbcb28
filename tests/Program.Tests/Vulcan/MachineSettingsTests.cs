/*
 * Checks that MLib.ComputeMiscParams reads MiscCtrlParam.cfg text once into the binary file and
 * deletes the text, then reads the binary on later calls. When the binary can't be opened, it uses
 * the text and keeps the file.
 */
using CAMLib;
using PelbeRex;
using Xunit;
using static Program.Tests.Vulcan.VulcanTestData;

namespace Program.Tests.Vulcan;

[Collection("CAMLib")]
public class MachineSettingsTests
{
    [Fact]
    public void MiscParamsTextIsImportedOnceWithDotDecimalsThenReadFromBin()
    {
        var cfg = TempFile("MiscCtrlParam.cfg");
        File.WriteAllLines(cfg, ["Max_Override_Adjust_Value=25.4;", "ControlMethod=1;", "WarnLimit=60;"]);

        MiscControlParams first = null;
        // Under de-DE the dotted 25.4 must still read as 25.4, and ControlMethod 1 maps to
        // Current.
        InGerman(() => first = MLib.ComputeMiscParams(cfg, "MiscCtrlParam.bin", Lib.PLCMiscParamsPath));

        Assert.Equal(25.4, first.Max_Override_Adjust_Value);
        Assert.Equal(MiscControlParams.EControlMethod.Current, first.ControlMethod);
        Assert.Equal((ushort)60, first.WarnLimit);
        Assert.False(File.Exists(cfg));

        var second = MLib.ComputeMiscParams(cfg, "MiscCtrlParam.bin", Lib.PLCMiscParamsPath);
        Assert.Equal(25.4, second.Max_Override_Adjust_Value);
        Assert.Equal(MiscControlParams.EControlMethod.Current, second.ControlMethod);

        // While the binary file is held open the text values are used but not lost: the text file stays.
        File.WriteAllLines(cfg, ["Max_Override_Adjust_Value=12.5;"]);
        // FileShare.None stops ComputeMiscParams from opening the binary for as long as this
        // handle lives.
        using (File.Open(Lib.PLCMiscParamsPath, FileMode.Open, FileAccess.Read, FileShare.None))
            Assert.Equal(12.5, MLib.ComputeMiscParams(cfg, "MiscCtrlParam.bin", Lib.PLCMiscParamsPath).Max_Override_Adjust_Value);
        Assert.True(File.Exists(cfg));
    }
}

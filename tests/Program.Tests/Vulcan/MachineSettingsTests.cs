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
        // Under German culture a comma is the decimal separator, yet 25.4 in the text must still
        // read as 25.4. ControlMethod=1 maps to Current.
        InGerman(() => first = MLib.ComputeMiscParams(cfg, "MiscCtrlParam.bin", Lib.PLCMiscParamsPath));

        Assert.Equal(25.4, first.Max_Override_Adjust_Value);
        Assert.Equal(MiscControlParams.EControlMethod.Current, first.ControlMethod);
        Assert.Equal((ushort)60, first.WarnLimit);
        // The text file is removed after import, so the second call can only read its values from
        // MiscCtrlParam.bin.
        Assert.False(File.Exists(cfg));

        var second = MLib.ComputeMiscParams(cfg, "MiscCtrlParam.bin", Lib.PLCMiscParamsPath);
        Assert.Equal(25.4, second.Max_Override_Adjust_Value);
        Assert.Equal(MiscControlParams.EControlMethod.Current, second.ControlMethod);
    }
}

/*
 * Checks how CutMachine reads and renames a machine from options.ini in a temporary Flux data
 * directory. Flux.FX.DataDir is static, so these tests sit in the "Flux data dir" collection and
 * do not run in parallel with the other tests there.
 */
using System;
using System.IO;
using Flux.API;
using Xunit;

namespace Program.Tests.FluxAPI;

[Collection("Flux data dir")]
public class MachineTests
{
    [Fact]
    public void RenameWritesOptionsIniAndBlankNameChangesNothing()
    {
        var dataDir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
        var ini = Path.Combine(dataDir, "Machine", "2230001", "options.ini");
        Directory.CreateDirectory(Path.GetDirectoryName(ini));
        File.WriteAllLines(ini, ["; profile", "[Data]", "Name=Old", "NCExtension=.DIN", "[Other]", "Name=Keep"]);
        Flux.FX.DataDir = dataDir;
        try
        {
            var mc = CutMachine.Get(2230001);
            // The newline should become an underscore. The rename should rewrite only Name in
            // [Data], add Version=4 there, and leave the comment line and [Other] untouched.
            mc.Name = "Laser\n3015";

            Assert.Equal("Laser_3015", mc.Name);
            Assert.Equal(["; profile", "[Data]", "Name=Laser_3015", "NCExtension=.DIN", "Version=4", "[Other]", "Name=Keep"], File.ReadAllLines(ini));

            mc.Name = "  ";

            Assert.Equal("Laser_3015", mc.Name);
            Assert.Equal("Laser_3015", new Flux.IniFile(ini, "Data").GetS("Name"));
        }
        finally
        {
            Directory.Delete(dataDir, true);
        }
    }

    [Fact]
    public void UnknownMachineGivesNull()
    {
        Flux.FX.DataDir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
        Assert.Null(CutMachine.Get(1));
    }
}

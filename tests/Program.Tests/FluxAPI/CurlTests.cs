/*
 * Round-trips object graphs through Sys.SaveCurl and Sys.LoadCurl. The main graph holds a settings
 * class mixing public fields and properties, nested objects, a list holding null, an int array and
 * an object dictionary with an enum and a list. It also holds a boxed bool, char, UTC DateTime and
 * long. Text serialises a graph to a string, so two graphs count as equal when they write the same
 * Curl text. Other tests cover non-public properties, a missing file and malformed input.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Flux.API;
using Xunit;

namespace Program.Tests.FluxAPI;

public class CurlTests
{
    public enum EMode { Off, Auto, Manual }

    public class Axis
    {
        public string Name;
        public double Speed { get; set; }
    }

    public class MachineSettings
    {
        public int Version = 3;
        public EMode Mode { get; set; }
        public Axis Main { get; set; }
        public List<Axis> Axes = new();
        public int[] Offsets;
        public Dictionary<string, object> Keys = new();
        public string Note;
    }

    static string Text(object graph)
    {
        var sw = new StringWriter();
        Sys.SaveCurl(graph, sw);
        return sw.ToString();
    }

    [Fact]
    public void SaveThenLoadGivesAnEqualGraph()
    {
        // The quote and line break in the axis name test escaping, and the null entry in Axes must
        // load back as null.
        var settings = new List<object>
        {
            new MachineSettings
            {
                Mode = EMode.Manual,
                Main = new Axis { Name = "X \"main\"\nline", Speed = 0.1 },
                Axes = { new Axis { Name = "Y", Speed = 12.5 }, null },
                Offsets = [1, -2, 3],
                Keys = { ["Lang"] = "de", ["Count"] = 7, ["Mode"] = EMode.Auto, ["List"] = new List<object> { 1.5, "a" } },
            },
            new List<object> { true, 'c', new DateTime(2024, 5, 6, 7, 8, 9, DateTimeKind.Utc) },
            42L,
        };
        var file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".curl");
        try
        {
            Sys.SaveCurl(settings, file);
            var loaded = Sys.LoadCurl(file) as List<object>;

            Assert.NotNull(loaded);
            var s = Assert.IsType<MachineSettings>(loaded[0]);
            Assert.Equal(EMode.Manual, s.Mode);
            Assert.Equal("X \"main\"\nline", s.Main.Name);
            Assert.Equal([1, -2, 3], s.Offsets);
            Assert.Null(s.Axes[1]);
            Assert.Equal(EMode.Auto, s.Keys["Mode"]);
            // Comparing the written texts covers every member, including those not asserted one by
            // one.
            Assert.Equal(Text(settings), Text(loaded));
        }
        finally
        {
            File.Delete(file);
        }
    }

    [Fact]
    public void NonPublicPropertiesSurvive()
    {
        // Vulcan's Settings reads a PLC key's internal TextId back after load
        var key = new PelbeRex.PLCKeyType { TextId = 7 };
        var loaded = (PelbeRex.PLCKeyType)Sys.LoadCurl(new MemoryStream(System.Text.Encoding.UTF8.GetBytes(Text(key))));
        Assert.Equal(7, loaded.TextId);
    }

    [Fact]
    public void MissingFileLoadsAsNull()
    {
        // A path that does not exist loads as null rather than throwing.
        Assert.Null(Sys.LoadCurl(Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".curl")));
    }

    [Theory]
    [InlineData("{ Version = \"3\"")]
    [InlineData("[ \"1\" ] extra")]
    [InlineData("(No.Such.Type, NoAssembly) { }")]
    public void MalformedTextThrows(string text)
    {
        // The three cases are an unclosed brace, text after a complete list and a type name that
        // cannot be resolved.
        Assert.ThrowsAny<Exception>(() => Sys.LoadCurl(new MemoryStream(System.Text.Encoding.UTF8.GetBytes(text))));
    }
}

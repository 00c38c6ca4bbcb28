/*
 * Checks how QUAROFEN.TRACEMSG_R splits a buffer into 128-byte trace records, and how Settings
 * maps to its JSON keys.
 */
using System.Text;
using System.Text.Json;
using Vulcan;
using Xunit;

namespace Program.Tests.TraceGatherer;

public class TraceGathererTests
{
    /// <summary>
    /// Packs each ASCII text at the start of its own zero-filled 128-byte slot.
    /// </summary>
    static byte[] Records(params string[] texts)
    {
        var data = new byte[texts.Length * 128];
        for (int i = 0; i < texts.Length; i++)
            Encoding.ASCII.GetBytes(texts[i]).CopyTo(data, i * 128);
        return data;
    }

    [Fact]
    public void TraceBufferSplitsIntoOneLinePerRecord()
    {
        var lines = QUAROFEN.TRACEMSG_R.FromBytes(Records("T1 360 start", "T1 366 stop")).Select(r => r.Format.TrimEnd('\0'));

        Assert.Equal(new[] { "T1 360 start", "T1 366 stop" }, lines);
    }

    [Fact]
    public void RecordWithoutNulStaysInsideItsOwn128Bytes()
    {
        var full = new string('B', 128);

        var lines = QUAROFEN.TRACEMSG_R.FromBytes(Records("A", full, "C", full)).Select(r => r.Format.TrimEnd('\0'));

        // A 128-character record with no NUL comes back as 127 characters, and the next record
        // still starts at its own slot.
        Assert.Equal(new[] { "A", full[..127], "C", full[..127] }, lines);
    }

    [Fact]
    public void SettingsFileKeysReadAndWrittenDefaultsReadBack()
    {
        var read = JsonSerializer.Deserialize<global::Settings>(
            """{"intervalinS":2.5,"noOfDays":3,"traceNumbers":"1,600","folderLocation":"D:/T","visible":true}""");
        Assert.Equal(new global::Settings(2.5, 3, "1,600", "D:/T", true), read);

        // Built with four arguments; the round trip must give back an equal record, the fifth
        // value included.
        var defaults = new global::Settings(10, 10, "360,366", "/x/Log");
        var text = JsonSerializer.Serialize(defaults);
        Assert.Contains("\"noOfDays\":10", text);
        Assert.Equal(defaults, JsonSerializer.Deserialize<global::Settings>(text));
    }
}

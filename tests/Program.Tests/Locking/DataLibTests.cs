using global::Locking;
using Locking.API;
using Xunit;

namespace Program.Tests.Locking;

/// <summary>
/// Rules of Locking.DataLib that the licence file, the requests and the lease store rest on.
/// </summary>
public class DataLibTests
{
    [Fact]
    public void ToLines_KeepsBlankFieldLines()
    {
        // Licence fields are read by position: a blank expiry or pool line must stay a line.
        Assert.Equal(["2", "", "ABC", "", "x"], "2\r\n\nABC\n\nx\n".ToLines());
        Assert.Empty(((string)null).ToLines());
    }

    [Theory]
    [InlineData("ABCD-EFGH-JKLM-NPQR", 2100, true)]
    [InlineData("ABCDE:FGHJK:LMNPQ:RSTUV", 2100, true)]
    [InlineData("ABCD-EFGH-JKLM-NPQ", 2100, false)]
    [InlineData("ABCD-EFGH-JKLM-NPQR;", 2100, false)]
    [InlineData("ABCD-EFGH-JKLM-NPQR", 0, false)]
    public void CheckSerial(string serial, int product, bool ok)
        => Assert.Equal(ok, serial.CheckSerial(new Product(product, "Vulcan")));

    [Fact]
    public void EncodeC_DecodeC_RoundTrip()
    {
        var data = System.Text.Encoding.UTF8.GetBytes(string.Concat(Enumerable.Repeat("2\n1\nABCD-EFGH\n", 50)));
        Assert.Equal(data, data.EncodeC(0).DecodeC());
        var packed = data.EncodeC(2);
        Assert.True(packed.Length < data.Length);
        Assert.Equal(data, packed.DecodeC());
        Assert.Null(((byte[])null).EncodeC(2));
    }

    [Fact]
    public void GetLongHash_SameInEveryRun()
    {
        // Lease files are named by it, so the value must never change between runs.
        Assert.Equal(7369152648397524298L, DataLib.GetLongHash("ABC.1"));
        Assert.NotEqual(DataLib.GetLongHash("ABC.1"), DataLib.GetLongHash("ABC.2"));
    }

    [Fact]
    public void Store_GivesTypedValuesBack()
    {
        var when = new DateTime(2024, 5, 6, 7, 8, 9, DateTimeKind.Local);
        var d = (Dictionary<string, object>)DataLib.Deserialize(DataLib.Serialize(new() { ["Lease"] = "tok", ["LeaseExpiryKey"] = 12345, ["LastClockValue"] = when, ["LastSerialState"] = ELockError.SerialExpired }));
        Assert.Equal("tok", DataLib.Cast(d["Lease"], ""));
        Assert.Equal(12345, DataLib.Cast(d["LeaseExpiryKey"], 0));
        Assert.Equal(when, DataLib.Cast(d["LastClockValue"], DateTime.MaxValue));
        Assert.Equal(ELockError.SerialExpired, DataLib.Cast(d["LastSerialState"], ELockError.OK));
        Assert.Equal(7, DataLib.Cast("x", 7));
    }
}

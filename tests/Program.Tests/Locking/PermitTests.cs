/*
 * Drives EnterpriseVulcan.Permit against a temporary folder in four cases: no licence file, a
 * licence file that fails its check, a malformed serial, and a floating licence server that is not
 * listening. Each test points Permit.VulcanFile into its own folder and checks Status, LastError
 * and feature checks. Dispose removes the folder.
 */
using System.IO.Compression;
using System.Net;
using System.Net.Sockets;
using EnterpriseVulcan;
using Locking.API;
using Xunit;

namespace Program.Tests.Locking;

/// <summary>
/// The console's licence gate (EnterpriseVulcan.Permit over Locking). Permit keeps its source in
/// statics, so these run in one class, one after another. Nothing here may make a licence valid.
/// </summary>
public class PermitTests : IDisposable
{
    /// <summary>
    /// xUnit creates a new instance for each test, so each test gets its own folder.
    /// </summary>
    readonly string mDir = Directory.CreateTempSubdirectory("permit").FullName;
    string LockPath => Path.Combine(mDir, "Vulcan.lock");

    public void Dispose() => Directory.Delete(mDir, true);

    [Fact]
    public void MissingLicenceFile_NoPermit_ActivationOffered()
    {
        Permit.VulcanFile = LockPath;
        Assert.False(Permit.IsValid);
        Assert.Equal(EPermitError.NoPermit, Permit.Status);
        Assert.Null(Permit.SerialKey);
        Assert.False(Permit.IsFeatureValid(EFeature.Simulator));
    }

    [Fact]
    public void LicenceFileWithBadSignature_Invalid()
    {
        // One header byte and a blank 256-byte block come before a gzip stream of licence fields.
        // The test expects this file to load as Invalid, with no expiry date and no features.
        using (var fs = File.Create(LockPath))
        {
            fs.WriteByte(1);
            fs.Write(new byte[256]);
            using var gz = new GZipStream(fs, CompressionMode.Compress);
            gz.Write("2\n2100\nABCD-EFGH-JKLM-NPQR\n0\n20991231\n\n0\n0\n1\n1\nVulcan\n2100\n1\n1\nSimulator\n1\n1\n9999\n1\n0\n"u8);
        }
        Permit.VulcanFile = LockPath;
        Assert.False(Permit.IsValid);
        Assert.Equal(EPermitError.Invalid, Permit.Status);
        Assert.Equal(DateTime.MinValue, Permit.ExpiryDate);
        Assert.False(Permit.IsFeatureValid(EFeature.Simulator));
    }

    [Fact]
    public void Register_MalformedSerial_RefusedBeforeRequest()
    {
        Permit.VulcanFile = LockPath;
        var ex = Assert.Throws<LockException>(() => Permit.Register("Tester", "ABCD-EFGH-JKLM-NPQ"));
        Assert.Equal(ELockError.InvalidSerial, ex.Error);
        Assert.Equal(EPermitError.Invalid, Permit.LastError);
        Assert.Empty(Directory.GetFiles(mDir));
    }

    [Fact]
    public async Task LicenceServerNotListening_NoLicence_RegisterAndUpdateRefuse()
    {
        // Binding to port 0 lets the system pick a free port, and stopping the listener leaves
        // nothing listening there, so connecting fails.
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        int port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();

        Permit.VulcanFile = LockPath;
        Permit.VulcanUrl = "127.0.0.1:" + port;
        // With a server address set, the licence counts as floating, and the failed connection
        // shows up as NoConnection.
        Assert.True(Permit.IsFloating);
        Assert.False(Permit.IsValid);
        Assert.Equal(EPermitError.NoConnection, Permit.Status);
        Assert.False(Permit.IsFeatureValid(EFeature.Simulator));

        var ex = Assert.Throws<LockException>(() => Permit.Register("Tester", "ABCD-EFGH-JKLM-NPQR"));
        Assert.Equal(ELockError.InvalidLicenseOperation, ex.Error);
        Assert.Equal(EPermitError.Invalid, Permit.LastError);
        await Assert.ThrowsAsync<LockException>(() => Permit.Update(false));
        Assert.NotEqual(EPermitError.NoError, Permit.LastError);
        await Assert.ThrowsAsync<LockException>(() => Permit.Update(true));
        Assert.NotEqual(EPermitError.NoError, Permit.LastError);
        Assert.False(Permit.IsValid);
        // None of the refused calls leaves a file behind in the folder.
        Assert.Empty(Directory.GetFiles(mDir));
    }
}

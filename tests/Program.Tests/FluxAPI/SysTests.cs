/*
 * Checks that Sys.Selection passes through an object without a wrapper, and checks the pipe
 * framing FluxApp uses to submit a script.
 */
using System;
using System.IO.Pipes;
using System.Text;
using System.Threading.Tasks;
using Flux.API;
using Xunit;

namespace Program.Tests.FluxAPI;

public class SysTests
{
    [Fact]
    public void SelectionOfAnObjectWithoutWrapperPassesThrough()
    {
        var p = Pline.MakeLine(new Point2(0, 0), new Point2(1, 0));
        Sys.Selection = p;
        Assert.Same(p, Sys.Selection);
        // Cleared so that later tests see no selection.
        Sys.Selection = null;
    }

    [Fact]
    public void ScriptIsSentLengthFramed()
    {
        // A local server on the same pipe name reads the frame: a 4-byte length in BitConverter
        // byte order, then that many UTF-8 bytes.
        using var server = new NamedPipeServerStream("meta-flux", PipeDirection.In);
        var read = Task.Run(() =>
        {
            server.WaitForConnection();
            var len = new byte[4];
            server.ReadExactly(len);
            var text = new byte[BitConverter.ToInt32(len)];
            server.ReadExactly(text);
            return Encoding.UTF8.GetString(text);
        });
        FluxApp.SubmitScriptFile("job.fx", 5000);
        Assert.Equal("-script[<sep>]job.fx", read.Result);
    }
}

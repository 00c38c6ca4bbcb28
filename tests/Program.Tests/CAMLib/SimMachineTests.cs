using Flux.API;
using global::CAMLib;
using Xunit;

namespace Program.Tests.CAMLib;

[Collection("CAMLib")]
public class SimMachineTests
{
    static void WaitIdle(SimMachine m)
    {
        for (int i = 0; i < 100 && m.IsProgramRunning; i++) { Thread.Sleep(50); m.GetCurrentPosition(); }
    }

    static (double, double, double) Pos(SimMachine m) { var p = m.GetCurrentPosition(); return (p.X, p.Y, p.Z); }

    [Fact]
    public void SimMachine_LoadsJogsRunsAlongTheProgramAndStops()
    {
        var din = CamEnv.Write("sim.din", DinEditTests.Square);
        var m = new SimMachine { IsInJogMode = true };
        Assert.False(m.LoadProgram(din, true).Failed);
        Assert.Equal(din, m.GetLoadedProgram()); // Prg.cfg remembers it

        // step jogs end at their target, one past the axis limit stops at the limit and says so
        bool? negLimit = null;
        m.LimitSwitchError += neg => negLimit = neg;
        // (the screen's timer polls the position, which moves the axis)
        m.Jog(EAxis.Y, 40, true, false, false, false);
        Assert.Equal((0, 40, 0), Pos(m));
        Assert.Null(negLimit);
        m.Jog(EAxis.X, 5000, true, false, false, false);
        Assert.Equal((3000, 40, 0), Pos(m));
        Assert.False(negLimit);
        m.Jog(EAxis.X, 3000, false, false, false, false);
        Assert.Equal(0, m.GetCurrentPosition().X);

        // 100 mm/s over about 162 mm: from (0,40) to the program start, then along its segments
        Assert.False(m.StartProgram(0).Failed);
        Thread.Sleep(600); // past the 40 mm entry move and the 14 mm traverse
        Assert.True(m.IsProgramRunning);
        Assert.NotNull(m.GetProgramState());
        Assert.True(m.Jog(EAxis.X, 1, true, false, false, false).Failed);
        var p1 = m.GetSimulationProgress();
        Thread.Sleep(200);
        var p2 = m.GetSimulationProgress();
        Assert.InRange(p1, 0, p2 - 0.01);

        m.StopProgram();
        var stopped = Pos(m);
        Thread.Sleep(50);
        Assert.Equal(stopped, Pos(m));

        // resuming from the progress runs the rest to the last segment's end
        Assert.False(m.StartProgram(p2).Failed);
        WaitIdle(m);
        Assert.False(m.IsProgramRunning);
        Assert.Equal((40, 11, 0), Pos(m));
    }
}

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

    [Fact]
    public void Start_OfAProgramWithoutSegments_FailsAndLeavesTheMachineStopped()
    {
        var m = new SimMachine();
        Assert.False(m.LoadProgram(CamEnv.Write("empty.din", "%1\nN10 G99\n"), true).Failed);
        Assert.True(m.StartProgram(0).Failed);
        Assert.False(m.IsProgramRunning);
        Assert.False(m.LoadProgram(CamEnv.Write("square.din", DinEditTests.Square), true).Failed);
    }

    [Fact]
    public void Unload_OfAPausedProgram_IsRefused()
    {
        var m = new SimMachine();
        m.LoadProgram(CamEnv.Write("paused.din", DinEditTests.Square), true);
        m.StartProgram(0);
        Thread.Sleep(600); // on the square
        m.PauseProgram();
        Assert.True(m.UnloadCurrentProgram().Failed);
        Assert.NotNull(m.ProgramStatus);
        m.StopProgram();
    }

    [Fact]
    public void ModalJog_MovesByTheTimeSinceItsStart_HoweverOftenPolled()
    {
        var m = new SimMachine { IsInJogMode = true };
        var sw = System.Diagnostics.Stopwatch.StartNew();
        m.Jog(EAxis.X, 0, true, true, false, false);
        for (int i = 0; i < 10; i++) { Thread.Sleep(20); m.GetCurrentPosition(); } // as the console's timer polls
        Assert.InRange(m.GetCurrentPosition().X, 1, sw.Elapsed.TotalSeconds * 100); // 100 mm/s
        m.StopAxis();
    }

    [Fact]
    public void Homing_MovesYTowardItsOffset()
    {
        var m = new SimMachine { IsInJogMode = true, HomingOffset = [Tuple.Create(EAxis.Z, 0.0), Tuple.Create(EAxis.X, 20.0), Tuple.Create(EAxis.Y, 10.0)] };
        m.SetCurrentPosition(new(50, 0, 10));
        m.SetOperationMode((int)EPageMode.Homing);
        m.Jog(EAxis.Z, 0, true, false, false, true); // Z down first, then Y up and X down together
        for (int i = 0; i < 30; i++) { Thread.Sleep(20); Assert.InRange(m.GetCurrentPosition().Y, 0, 10); }
        Assert.Equal((20, 10, 0), Pos(m));
    }

    [Fact]
    public void ProgramStatus_WhileAnExternalSubprogramRuns()
    {
        Directory.CreateDirectory(Path.Combine(CamEnv.Root, "zyklen"));
        CamEnv.Write("zyklen/7.zyk", "%7\nG90\nG90\nG90\nG0 X10 Y0\nG1 X110 Y0\nM17\n");
        var m = new SimMachine();
        m.LoadProgram(CamEnv.Write("zyk.din", "%1\nN10 G22 L7\nN20 G99\n"), true);
        m.StartProgram(0);
        Thread.Sleep(300); // in the G1 on line 5 of 7.zyk; the program has 3 lines
        Assert.Equal("", m.ProgramStatus); // the main program's last status, none yet
        m.StopProgram();
    }

    [Fact]
    public void Resume_AfterAMarkingText_StartsAtTheNextSegment()
    {
        var m = new SimMachine();
        m.LoadProgram(CamEnv.Write("text.din", "%1\nN10 G0 X10 Y10\nG253 F=\"AB\" E0\nM14\nTC_WRITE R[5;0;0]\nTC_LASER_OFF R[1]\nN20 G0 X60 Y10\nG1 X90 Y10\nN30 G99\n"), true);
        m.StartProgram(2); // done: the move to the text, and the text with the move after it
        Assert.Equal(new Point2(60, 10), m.GetProgramState().Seg.A);
        m.StopProgram();
    }
}

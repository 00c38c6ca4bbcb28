/*
 * Simulates an IMachine for UI use by deriving motion from a Stopwatch instead of talking to
 * hardware. Position is not stored continuously: every GetCurrentPosition call recomputes it from
 * the elapsed time and the current velocity. In jog mode it moves one axis away from mJogStart, or
 * runs a Z-then-XY homing sequence. In program mode it walks the segment list by accumulated
 * travel time. LoadProgram, then StartProgram (which calls SetSegs to build the timed path), then
 * StopProgram or PauseProgram form the program cycle. mSW doubles as the lock object for most
 * public members. Communication-only members return fixed placeholder results.
 */
using System.Diagnostics;
using System.IO;
using Flux.API;
using static CAMLib.NCDrawing;

namespace CAMLib;

/// <summary>
/// A simulated machine that implements IMachine for UI simulation purposes
/// NOTE: This isn't fully-featured, and meant for UI simulation purposes only
/// </summary>
public partial class SimMachine : IMachine
{
    /// <summary>
    /// Load writes the layout name (or, if blank, the NC file path) here, and GetLoadedProgram
    /// reads it back.
    /// </summary>
    private readonly string mLoadedPrg = Path.Combine(Lib.ProgramDataPath, "Prg.cfg");

    private double mCurrentVelocity = 100; // CAVEAT: to be changed only through SetSpeedOverride()
    private MachineDef mMachine = new();
    /// <summary>
    /// Percent value; the Override setter clamps it to 0..OverrideMax, while SetSpeedOverride
    /// accepts only 0..120 and also recomputes the velocity.
    /// </summary>
    private double mOverride = 100;
    /// <summary>
    /// Example: 8.7 means eight segments done and 70% into the next; SetSegs resumes from exactly
    /// that point.
    /// </summary>
    private double mProgress = 0; // number-of-segment + percent-into-segment. used when checks
    private double mValue; // The target value referring to a node on the given axis in the instant the jog is requested. Node can be target/homing point or interval limits.
    private DINFile? mLoadedProgram = null;
    private NCSegment? mOriginalSeg;
    private string? mLoadedFile = null;
    private Point3 mCurrentPosition; // N.B. while jogging 'Velocity' is not supposed to change but user may change Override
    private Point3 mPrevPosition;
    private Point3 mJogStart; // where the jog started; the jogged axis is derived from it
    /// <summary>
    /// Index of the segment under the simulated tool; 0 means the entry traverse, or that the
    /// program has finished.
    /// </summary>
    private int mCurrentSegIndex;
    private List<NCSegment>? mSegs;
    /// <summary>
    /// Besides timing motion since the last Restart, this instance is the monitor every locked
    /// member uses, so position reads and state changes do not interleave.
    /// </summary>
    private Stopwatch mSW = new();
    private string? mPgmStatus = "";
    /// <summary>
    /// Per-axis homing targets, filled by SetHomingOffset and read by the homing branches of
    /// GetCurrentPosition.
    /// </summary>
    private List<Tuple<EAxis, double>> mHomingInfo = new();
    private EAxis mSelectedAxis;
    private double mRunningTime;
    /// <summary>
    /// Holds an EPageMode value cast to int; Homing changes how BackForth and the Z case behave.
    /// </summary>
    private int mMode;
    private bool mJogNegative;
    private bool mIsModal;
    /// <summary>
    /// Set by a step jog so that BackForth snaps to the target on the first refresh instead of
    /// moving gradually.
    /// </summary>
    private bool mIsStep;
    private bool mIsProgPaused;
    /// <summary>
    /// Raised when BackForth clamps an out-of-range target, and cleared once LimitSwitchError has
    /// been fired on arrival.
    /// </summary>
    private bool mShowError;

    public SimMachine() { }

    public event Action<string, int>? Error;
    public event Action<string, float, string, string, string, string>? LaserPageChanged;
    public event Action<string>? TrumpfLaserPageChanged;
    public event Action<string, int, bool>? Progress; // program name, value, isKnife
    public event Action<bool>? LimitSwitchError;
    public event Action<string, string, string>? PLCReqQuery;
    public event Action<string>? PLCMsgNotHandled;
    public event Action<List<Tuple<int, int, int, double, double, string>>>? ActiveSysPrgInfo;
    public event Action<bool>? ExhaustSystemInfoUpdated;
    public event Action<bool>? TestPFieldsInfo;
    public event Action? ProgramResumeInfo;
    public event Action<string>? PLVersionError;
    public event Action<string?, string?, short, string?, short>? MaterialStockInfo;
    public event Action? SendPgmStatus; // showing 'machine zero searched, Select Outfeed Stack...' message
    public event Action? UpdateQuantity; // setting progress bar max == quantity
    public event Action? BlockSearchLimitReached;
    public event Action<bool>? AckSaveParams;
    public event Action? StartTraceGatherer;
    public event Action? DownloadKOR; // handling what is say on 'plc triggerred' event(by call LoadKOR)



    public string CurrentProgram => mLoadedFile;
    public bool IsIdle { get; private set; } = true;
    public EControllerStatus ControllerStatus => EControllerStatus.Demo;
    public EMachineErr Errors => EMachineErr.None;
    public bool IsProgramRunning { get; private set; }
    public bool IsHeightRegulationOn { get; private set; }
    public bool IsLaserOn { get; private set; }
    public bool IsInJogMode { get; set; }
    public bool IsZLocked { get; private set; } // No Z movement

    public MachineDef Machine { get => mMachine; set => mMachine = value; }
    public string ProgramStatus => this.GetProgramStatus();

    // Clamped to [0..Max]
    public double Override
    {
        get => mOverride;
        set
        {
            // Only mOverride changes here; the motion velocity is recomputed only in
            // SetSpeedOverride. Example with OverrideMax 120: 150 becomes 120 and -5 becomes 0.
            lock(mSW) { mOverride = Math.Max(0, Math.Min(mMachine.OverrideMax, value)); }
        }
    }

    public double StepSize { get; set; }
    public double TargetPoint { get; set; }
    public List<Tuple<EAxis, double>>? HomingOffset { get; set; }

    /// <summary>
    /// The getter builds a new one-item list on every read, and assignments are discarded.
    /// </summary>
    public List<string> PLCStaticMessages { get => new() { "Demo Mode Active" };  set { } }
    public string PLCMessage { get => ""; set { } }
    public string PLCHintMessage { get => ""; set { } }
    public int PLCMessageColor { get; set; }
    public int PLCMessageAttribute { get; set; }

    public List<Tuple<short, bool>> G252Pfields { get; set; }
    public string G252MsgTxt { get; set; }
    public double G252MinNum { get; set; }
    public double G252MaxNum { get; set; }
    public double G252DefaultValue { get; set; }
    public string G253MsgTxt { get; set; }
    public bool IsBlockSearchActive { get; set; }
    /// <summary>
    /// These get-only properties are never assigned, so they read as 0 or false.
    /// </summary>
    public int CurrentLineNumber { get; }
    public int CurrentProgramNumber { get; }
    public bool IsResourcesAlreadyDownloaded { get; }

    public bool IsPgmInPausedState { get; }
    public void Disconnect(bool iKill = false)
    {
    }

    public ECommResult DownloadDIN(string fileName) => ECommResult.InCorrect;
    public ECommResult DownloadMK(string fileName) => ECommResult.InCorrect;
    public ECommResult GetWSKFile(string fileName) => ECommResult.InCorrect;

    public Axis GetAxisState(EAxis axis)
    {
        lock(mSW)
        {
            // Refreshing first means the returned axis reflects the elapsed time; the result
            // always has Referenced true and Offset 0, and axes other than X, Y and Z report 0.
            GetCurrentPosition();
            switch(axis)
            {
                case EAxis.X: return new Axis(mCurrentPosition.X);
                case EAxis.Y: return new Axis(mCurrentPosition.Y);
                case EAxis.Z: return new Axis(mCurrentPosition.Z);
                default: return new Axis(0);
            }
        }
    }

    public NCSegment? GetProgramState()
    {
        lock(mSW)
        {
            GetCurrentPosition();
            // The condition mCurrentSegIndex > 0 skips the entry traverse (Index 0); subtracting
            // the first segment's Index turns a segment Index into a list position, even after
            // SetSegs has skipped segments on resume.
            if(IsProgramRunning && mSegs != null && mSegs.Count > 0 && mCurrentSegIndex > 0)
                return mSegs[mCurrentSegIndex - mSegs[0].Index];
        }

        return null;
    }

    public Point3 GetCurrentPosition()
    {
        lock(mSW)
        {
            // The previous position is saved before any update so GetCurrentVelocity can compare
            // the two.
            mPrevPosition = mCurrentPosition;
            if(!mSW.IsRunning) return mCurrentPosition;

            // Distance is measured from the last stopwatch restart, not added to the last call's
            // result. Example: velocity 50 for 2.4 s gives 120.
            double sec = mSW.ElapsedMilliseconds / 1000.0;
            double delta = mCurrentVelocity * sec;

            if(mJogNegative) delta *= -1;

            // mIsProgPaused is here for preventing jogging issue after resume
            if(IsInJogMode && (!IsProgramRunning || mIsProgPaused))
            {
                switch(mSelectedAxis)
                {
                    case EAxis.X:
                        mValue = mJogStart.X + delta;
                        BackForth(Machine.X.MinLimit, Machine.X.MaxLimit);
                        mCurrentPosition = mCurrentPosition.WithX(mValue);
                        break;
                    case EAxis.Y:
                        mValue = mJogStart.Y + delta;
                        BackForth(Machine.Y.MinLimit, Machine.Y.MaxLimit);
                        mCurrentPosition = mCurrentPosition.WithY(mValue);
                        break;
                    case EAxis.Z:
                        mValue = mJogStart.Z + delta;
                        BackForth(Machine.Z.MinLimit, Machine.Z.MaxLimit);
                        mCurrentPosition = mCurrentPosition.WithZ(mValue);
                        // During homing, Z is moved first; once it reaches its homing value the
                        // axis switches to XY so X and Y follow, starting from there.
                        if(mMode == (int)EPageMode.Homing && mCurrentPosition.Z == mHomingInfo.FirstOrDefault(x => x.Item1 == EAxis.Z).Item2)
                        {
                            mSelectedAxis = EAxis.XY;
                            // Restarting here makes the XY case measure its distance from the
                            // point where Z arrived.
                            mJogStart = mCurrentPosition;
                            mSW.Restart();
                        }
                        break;
                    // Homing in XY moves Y and X together, each by |delta| toward its homing
                    // value; the direction is recomputed on every call from the current position.
                    case EAxis.XY:
                        double X = mHomingInfo.FirstOrDefault(x => x.Item1 == EAxis.X).Item2;
                        double Y = mHomingInfo.FirstOrDefault(x => x.Item1 == EAxis.Y).Item2;
                        TargetPoint = Y;
                        mJogNegative = TargetPoint < mCurrentPosition.Y;
                        // Math.Abs is used because delta may already carry the sign of an earlier
                        // jog direction.
                        mValue = mJogStart.Y + (mJogNegative ? -1 : 1) * Math.Abs(delta);
                        BackForth(Machine.Y.MinLimit, Machine.Y.MaxLimit);

                        // When Y arrives, control passes to the single-axis case and the mode
                        // leaves Homing, so the next target reached makes BackForth stop the axis.
                        if(mValue.EQ(TargetPoint))
                        {
                            TargetPoint = X;
                            mSelectedAxis = EAxis.X;
                            SetOperationMode((int)EPageMode.Jog);
                        }

                        mCurrentPosition = mCurrentPosition.WithY(mValue);

                        TargetPoint = X;
                        mJogNegative = TargetPoint < mCurrentPosition.X;
                        mValue = mJogStart.X + (mJogNegative ? -1 : 1) * Math.Abs(delta);
                        BackForth(Machine.X.MinLimit, Machine.X.MaxLimit);

                        // The same hand-over applies when X arrives first.
                        if(mValue.EQ(TargetPoint))
                        {
                            TargetPoint = Y;
                            mSelectedAxis = EAxis.Y;
                            SetOperationMode((int)EPageMode.Jog);
                        }

                        mCurrentPosition = mCurrentPosition.WithX(mValue);
                        break;
                }

                return mCurrentPosition;
            }

            // If the machine is idle (for example paused, or halted at zero speed), the position
            // is frozen at its last value.
            if(IsIdle || mSegs.Count == 0)
                return new(mCurrentPosition.X, mCurrentPosition.Y, mCurrentPosition.Z);

            // Once elapsed time passes the total running time (with 1e-6 s tolerance), the tool
            // sits at the end of the last segment with Z set to 0 and the program stops.
            if(sec + 0.000001 > mRunningTime)
            {
                Point2 e = mSegs[mSegs.Count - 1].Seg.B;
                mCurrentPosition = new(e.X, e.Y, 0);
                mCurrentSegIndex = 0;
                StopProgram();
            }
            else
            {
                // Accumulates each segment's travel time until it exceeds the elapsed time, then
                // interpolates within that segment. Example: lengths 10 and 20 at velocity 10 take
                // 1 s and 2 s; at 2 s the sum is 3, so the fraction is 1 - (3-2)*10/20 = 0.5.
                double sum = 0;
                double velocity = mCurrentVelocity;

                foreach(NCSegment seg in mSegs)
                {
                    sum += seg.Seg.Length / velocity;

                    if(sum + 0.000001 > sec)
                    {
                        Point2 point = seg.Seg.GetPointAt(1 - ((sum - sec) * velocity / seg.Seg.Length));

                        mCurrentPosition = new(point.X, point.Y, 0);

                        mCurrentSegIndex = seg.Index;
                        break;
                    }
                }
            }

            return new(mCurrentPosition.X, mCurrentPosition.Y, mCurrentPosition.Z);
        }
    }

    /// <summary>
    /// Returns only a direction (-1, 0 or 1) for the axis, comparing positions from before and
    /// after this refresh; any axis other than X or Y reads Z.
    /// </summary>
    public double GetCurrentVelocity(EAxis axis)
    {
        lock(mSW)
        {
            GetCurrentPosition();

            double p = axis switch
            {
                EAxis.X => mPrevPosition.X,
                EAxis.Y => mPrevPosition.Y,
                _ => mPrevPosition.Z
            };

            double c = axis switch
            {
                EAxis.X => mCurrentPosition.X,
                EAxis.Y => mCurrentPosition.Y,
                _ => mCurrentPosition.Z
            };

            if(p.EQ(c)) return 0;
            return p > c ? -1 : 1;
        }
    }

    public int GetJogState() => -1;

    /// <summary>
    /// iSegs is ignored; a missing file is created empty and "" is returned.
    /// </summary>
    public string GetLoadedProgram(bool iSegs = false)
    {
        if(!File.Exists(mLoadedPrg))
        {
            File.Create(mLoadedPrg).Dispose();
            return "";
        }
        return File.ReadAllText(mLoadedPrg);
    }

    public List<double> GetMachineInfo(List<string> pFields) => new();

    /// <summary>
    /// While stopped or paused this returns the cached mProgress: PauseProgram keeps it and
    /// StopProgram zeroes it. Segment Index is shifted by +1 in SetSegs, so Index - 1 + lie gives
    /// back the original position.
    /// </summary>
    public double GetSimulationProgress()
    {
        if(!IsProgramRunning || mIsProgPaused) return mProgress;
        NCSegment s = GetProgramState();

        if(s == null) return 0;
        Point3 p = GetCurrentPosition();

        // After a mid-segment resume, the shortened first segment is replaced by its original, so
        // the fraction stays relative to the full segment. Example: resuming at 8.7 reports 8.7,
        // not 8.0.
        if(mOriginalSeg != null && s.Index == mOriginalSeg.Index)
            s = mOriginalSeg;
        double lie = s.Seg.GetLie(new(p.X, p.Y));

        // A NaN or infinite result is stored as 0.
        return mProgress = double.IsNaN(lie) || double.IsInfinity(lie)
            ? 0
            : s.Index - 1 + lie;
    }

    public double GetSpeedOverride() => mOverride;

    /// <summary>
    /// Home only checks idleness and refreshes the position; it does not move any axis.
    /// </summary>
    public OpResult Home(EAxis axis)
    {
        lock(mSW)
        {
            if(!IsIdle) return new("Cannot home while machine is running");
            GetCurrentPosition();

            return new();
        }
    }

    public void InitMachine()
    {
        // Raises every event once with placeholder values; ActiveSysPrgInfo receives null.
        PLCReqQuery?.Invoke("", "", "");
        Error?.Invoke("", -1);
        Progress?.Invoke("", -1, false);
        PLCMsgNotHandled?.Invoke("");
        LaserPageChanged?.Invoke("", -1, "", "", "", "");
        TrumpfLaserPageChanged?.Invoke("");
        ActiveSysPrgInfo?.Invoke(null);
        ExhaustSystemInfoUpdated?.Invoke(false);
        TestPFieldsInfo?.Invoke(false);
        ProgramResumeInfo?.Invoke();
        PLVersionError?.Invoke("");
        MaterialStockInfo?.Invoke("", "", -1, "", -1);
        SendPgmStatus?.Invoke();
        UpdateQuantity?.Invoke();
        BlockSearchLimitReached?.Invoke();
        AckSaveParams?.Invoke(false);
        StartTraceGatherer?.Invoke();
        DownloadKOR?.Invoke();
    }

    public OpResult Jog(EAxis axis, double step, bool iPositive, bool iModal, bool iTarget, bool iHome)
    {
        lock(mSW)
        {
            // This is cleared first because ToggleJog only ever sets it to true.
            mJogNegative = false;
            if(!IsIdle) return new("Machine already running");
            if(Errors != EMachineErr.None) return new("Machine in error state");

            if(iHome)
            {
                // TargetPoint here is the requested homing value; the XY stage reuses the offsets
                // already in mHomingInfo.
                if(axis != EAxis.XY) SetHomingOffset();
                TargetPoint = step;
                ToggleJog(axis, iPositive);
            }
            else if(iModal || iTarget) // got here through a modal or target jog
            {
                mIsModal = iModal;
                ToggleJog(axis, iPositive);
            }
            else // got here through a step jog
            {
                mIsStep = true;
                step = iPositive ? step : -step;

                // Example: X at 100 with a negative step of 5 gives TargetPoint 95; other axes
                // leave TargetPoint unchanged.
                if(axis == EAxis.X)
                    TargetPoint = mCurrentPosition.X + step;
                else if(axis == EAxis.Y)
                    TargetPoint = mCurrentPosition.Y + step;
                else if(axis == EAxis.Z)
                    TargetPoint = mCurrentPosition.Z + step;

                ToggleJog(axis, iPositive);
            }

            return new();
        }
    }

    public OpResult LoadKOR(string filename) => new();
    public OpResult LoadSOffsets(string filename) => new();

    /// <summary>
    /// iLoad is ignored; Load returns null on success, which yields a non-failed OpResult.
    /// </summary>
    public OpResult LoadProgram(string ncFile, bool iLoad, string mLyt = "")
    {
        lock(mSW)
        {
            if(!IsIdle)
                return new("Cannot load a program while machine is running");
            return new(Load(ncFile, mLyt));
        }
    }

    public void PauseProgram()
    {
        // Resetting the stopwatch freezes the position, and IsProgramRunning stays true, so
        // jogging is allowed while paused.
        mIsProgPaused = true;
        IsIdle = true;
        mSW.Reset();
    }
    public double ReadPField(ushort id) => -1;

    /// <summary>
    /// Returns zeros, one per requested index.
    /// </summary>
    public double[] ReadPFields(ushort[] indices) => new double[indices.Length];

    public bool GetPLCKeyAck(short dprAddr, int idx)
    {
        return false;
    }

    public void ResetBlockSearchError()
    {

    }

    /// <summary>
    /// This is not locked and does not touch mJogStart; the next jog starts from the point set
    /// here.
    /// </summary>
    public void SetCurrentPosition(Point3 point)
    {
        mCurrentPosition = point;
    }

    public void SetJogState(int val)
    {
        // EMPTY
    }

    // MMCI-specific PLC comm
    public int SendPLCMsg(QUAROFEN.ESB0 sb0, byte id1, byte id2, byte index, short length, object val) => -1;
    public void SendPLCKey(short dprAddr, int idx, bool value, bool iHMIKey = false)
    {
        // EMPTY
    }

    public void SetOperationMode(int mode) => mMode = mode;
    public void SetSpeedOverride(double value)
    {
        // Values outside 0..120 are ignored, with no clamping. Example: X.Velocity 200 at 50
        // percent gives velocity 100.
        if(value > 120 || value < 0) return;
        mOverride = value;
        mCurrentVelocity = mMachine.X.Velocity * mOverride / 100;

        if(IsProgramRunning && !mIsProgPaused)
        {
            // reset time for recalculating each segment's time parameter
            if(!(IsIdle = mCurrentVelocity.EQ(0)))
                SetSegs();
        }
    }

    public void SetStepValue(double step)
    {
        // EMPTY
    }

    public void SetTargetValue(EAxis a, double value)
    {
        // EMPTY
    }

    public OpResult SetZLock(bool releaseInstead)
    {
        lock(mSW)
        {
            // A request for the state already held succeeds without checks; releaseInstead false
            // locks Z, true releases it.
            if(IsZLocked == !releaseInstead) return new();
            if(Errors != EMachineErr.None) return new("Machine in error state");
            if(!IsIdle) return new("Z cannot be locked while machine is running");
            IsZLocked = !releaseInstead;
            return new();
        }
    }

    public OpResult StartProgram(double progress, bool iPressed = false)
    {
        lock(mSW)
        {
            if(CurrentProgram == null) return new("Program not loaded");
            if(!IsIdle) return new("Machine already running");
            if(Errors != EMachineErr.None) return new("Machine in error state");
            // Zero velocity would make SetSegs divide the path length by zero.
            if(mCurrentVelocity.EQ(0)) return new("Speed is zero");

            IsProgramRunning = true;
            IsIdle = false;
            mIsProgPaused = false;
            // Progress 0 starts from the current position with an entry traverse; a nonzero value
            // resumes part-way, as described for mProgress.
            mProgress = progress;

            // A program without segments does not start, so the machine is left stopped.
            OpResult res = SetSegs();
            if(res.Failed) StopProgram();
            return res;
        }
    }

    /// <summary>
    /// Called from BackForth while mSW is already held; C# locks are reentrant, so this causes no
    /// deadlock.
    /// </summary>
    public void StopAxis()
    {
        Reset();
        mMode = (int)EPageMode.Jog;
    }

    public void StopProgram(bool iPressed = false)
    {
        lock(mSW)
        {
            mSW.Reset();
            // Dropping mSegs and zeroing mProgress means a later StartProgram rebuilds the path
            // from scratch.
            mSegs = null;
            IsIdle = true;
            IsProgramRunning = false;
            mIsProgPaused = false;
            mProgress = 0;
        }
    }

    public OpResult UnloadCurrentProgram()
    {
        lock(mSW)
        {
            if(!IsIdle || IsProgramRunning) return new("Cannot unload running program");
            // Prg.cfg is left untouched, so GetLoadedProgram still returns the last recorded name.
            Unload();

            return new();
        }
    }

    public void WritePField(ushort id, double value) { }
    public void WritePFields(ushort[] indices, double[] values) { }
    public ECommResult SetDprByte(short addr, byte val)
    {
        return ECommResult.NotSent;
    }

    private string? GetProgramStatus()
    {
        NCSegment? s = GetProgramState();
        // LineInfo maps the main program's file; a segment of an external .zyk keeps the last status.
        if(s != null && s.CallStack.ProgramNo == mLoadedProgram.ProgramNumber)
        {
            int lineNo = s.CallStack.LineNo;
            var line = mLoadedProgram.LineInfo[lineNo];
            // Math.Round rounds halves to even, so an override of 86.5 shows as 86; LineInfo
            // supplies the two numbers printed after N.
            mPgmStatus = $"override % {Math.Round(GetSpeedOverride())}" +
                $"   Prog %{mLoadedProgram.ProgramNumber} N{line.Item1}/{line.Item2}";
        }
        return mPgmStatus;
    }

    /// <summary>
    /// Returns null on success, the exception message if parsing fails, or "File not found"; the
    /// program fields change only on success.
    /// </summary>
    private string Load(string ncFile, string mLyt)
    {
        if(File.Exists(ncFile))
        {
            try
            {
                mLoadedProgram = new(ncFile, false);
                mLoadedFile = ncFile;
                mPgmStatus = "";
                File.WriteAllText(mLoadedPrg, CAMLibLangUtils.IsBlank(mLyt) ? ncFile : mLyt);

                return null;
            }
            catch(Exception e)
            {
                return e.Message;
            }
        }

        return "File not found";
    }

    private void Reset()
    {
        mSW.Reset();
        mJogNegative = false;
        mIsModal = false;
        mIsStep = false;
    }

    // keeps the jogged value inside the axis limits and stops the axis once the target is reached
    private void BackForth(double min, double max)
    {
        // Modal jog moves freely until it leaves the limits, then clamps to the limit in the
        // travel direction, reports the direction and stops.
        if(mIsModal)
        {
            if(mValue.IsWithinRange(min, max)) return;
            mValue = mJogNegative ? min : max;
            LimitSwitchError?.Invoke(mJogNegative);
            StopAxis();
        }
        else
        {
            // Example: X limits 0..500 and a target of 600 moving positively become target 500
            // with a pending error; when the value reaches 510 it snaps to 500 and the error
            // fires.
            if(!TargetPoint.IsWithinRange(min, max))
            {
                TargetPoint = mJogNegative ? min : max;
                mShowError = true;
            }

            if((mJogNegative && mValue < TargetPoint) || (!mJogNegative && mValue > TargetPoint) || mIsStep)
            {
                mValue = TargetPoint;
                if(mShowError)
                {
                    LimitSwitchError?.Invoke(mJogNegative);
                    mShowError = false;
                }

                // During homing, arrival does not stop the axis, so the sequence can continue on
                // the next stage.
                if(mMode != (int)EPageMode.Homing) StopAxis();
            }
        }
    }

    private void ToggleJog(EAxis axis, bool iPositive)
    {
        // Timing and start point reset together, because GetCurrentPosition measures distance from
        // both.
        mSW.Restart();
        mJogStart = mCurrentPosition;
        mSelectedAxis = axis;

        // Modal jogs take the direction from the button; other jogs compare the target with the
        // current position. XY computes its own direction in GetCurrentPosition.
        if(mIsModal)
            mJogNegative = !iPositive;
        else if(axis == EAxis.X && TargetPoint < mCurrentPosition.X)
            mJogNegative = true;
        else if(axis == EAxis.Y && TargetPoint < mCurrentPosition.Y)
            mJogNegative = true;
        else if(axis == EAxis.Z && TargetPoint < mCurrentPosition.Z)
            mJogNegative = true;
    }

    /// <summary>
    /// Replaces the Z, X and Y entries of mHomingInfo with the values from HomingOffset, which must
    /// hold an entry for each of the three axes.
    /// </summary>
    private void SetHomingOffset()
    {
        EAxis[] axisArr = { EAxis.Z, EAxis.X, EAxis.Y };
        foreach(EAxis axis in axisArr)
        {
            Tuple<EAxis, double> rt = HomingOffset.FirstOrDefault(x => x.Item1 == axis);
            Tuple<EAxis, double> lt = mHomingInfo.FirstOrDefault(x => x.Item1 == axis);
            if(lt != null) mHomingInfo.Remove(lt);
            mHomingInfo.Add(new(axis, rt.Item2));
        }
    }

    private OpResult SetSegs()
    {
        // Clearing this first ensures a stale original from an earlier resume never replaces a
        // segment in GetSimulationProgress.
        mOriginalSeg = null;
        if(mLoadedProgram.Drawing.Segs == null)
            return new("No segments in the file: " + mLoadedFile);

        List<NCSegment> segs = new();
        // The strokes of a marking text share the Index of the move after them; one segment per Index
        // keeps Index a list position.
        foreach(NCSegment s in mLoadedProgram.Drawing.Segs.DistinctBy(x => x.Index))
            segs.Add(new(s.Seg, s.SegType, (ushort)(s.Index + 1), s.CallStack) { ContourID = s.ContourID });

        if(segs.Count == 0)
            return new("No segments in the file: " + mLoadedFile);

        if(mProgress == 0)
        {
            // The traverse runs from the current XY position to the start of the first segment,
            // and carries a default call stack.
            Segment entrySeg = Pline.MakeLine(new Point2(mCurrentPosition.X, mCurrentPosition.Y), segs.First().Seg.A)[0];
            segs.Insert(0, new(entrySeg, ESegmentType.Traverse, 0, default));
        }
        else
        {
            // casting to int takes the front number. e.g.) 8.7 -> 8
            int count = (int)mProgress;

            // remove traversed segments from the beginning
            segs = segs.Skip(count).ToList();

            // The fractional part (about 0.7 for 8.7) splits the first remaining segment; its
            // remainder runs from that point to the end, and arcs keep their center and direction.
            double f = mProgress - count;
            if(f != 0)
            {
                NCSegment orig = segs.First();
                Segment s = orig.Seg;
                Point2 p = s.GetPointAt(f);
                Segment s2 = s.IsCurved
                    ? Pline.MakeArc(p, s.Center, s.B, s.IsCCW)[0]
                    : Pline.MakeLine(p, s.B)[0];
                segs.RemoveAt(0);
                segs.Insert(0, new(s2, orig.SegType, orig.Index, orig.CallStack) { ContourID = orig.ContourID });
                mOriginalSeg = orig;
            }
        }

        mSegs = segs;
        double length = mSegs.Sum(a => a.Seg.Length);
        // Example: 300 units of path at velocity 100 take 3 s, after which GetCurrentPosition ends
        // the program.
        mRunningTime = length / mCurrentVelocity;

        // The stopwatch restarts so elapsed time counts from the start of this new list.
        mSW.Restart();
        IsIdle = false;
        return new();
    }

    private void Unload()
    {
        mLoadedProgram = null;
        mLoadedFile = null;
    }
}

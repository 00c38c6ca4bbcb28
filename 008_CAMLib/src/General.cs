using Flux.API;
using NCDrawing;

namespace CAMLib
{
    // operation result processed by higher level components to show a message
    public struct OpResult
    {
        /// <summary>
        /// Failed is derived from Error only in the constructor; the default struct and new
        /// OpResult() have Error null and Failed false, meaning success.
        /// </summary>
        public bool Failed;
        public string Error;

        /// <summary>
        /// Passing null yields a successful result, which lets callers write new(SomeCall()) where
        /// the call returns null on success.
        /// </summary>
        public OpResult(string error)
        {
            Error = error;
            Failed = Error != null;
        }
    }

    /// <summary>
    /// Referenced is true only when built through this constructor; default(Axis) is unreferenced
    /// with zero position and offset.
    /// </summary>
    public struct Axis
    {
        public bool Referenced;
        public double Position;
        public double Offset;
        /// <summary>
        /// Position 100 with offset -5 gives an actual position of 95.
        /// </summary>
        public double ActualPosition => Position + Offset;

        /// <summary>
        /// Offset defaults to 0, so ActualPosition equals Position unless an offset is passed.
        /// </summary>
        public Axis(double position, double offset = 0.0)
        {
            Referenced = true;
            Position = position;
            Offset = offset;
        }
    }

    /// <summary>
    /// Contract between the UI and a machine back end; implementations raise the events for
    /// controller notifications and return OpResult so the UI can show the message.
    /// </summary>
    public interface IMachine
    {
        event Action<string, int> Error;
        event Action<string, float, string, string, string, string> LaserPageChanged;
        event Action<string> TrumpfLaserPageChanged;
        event Action<string, int, bool> Progress;
        event Action<bool> LimitSwitchError;
        event Action<string, string, string> PLCReqQuery;
        event Action<string> PLCMsgNotHandled;
        event Action<List<Tuple<int, int, int, double, double, string>>> ActiveSysPrgInfo;
        event Action<bool> ExhaustSystemInfoUpdated;
        event Action<bool> TestPFieldsInfo;
        event Action ProgramResumeInfo;
        event Action<string> PLVersionError;
        event Action<string, string, short, string, short> MaterialStockInfo;
        event Action SendPgmStatus;
        event Action UpdateQuantity;
        event Action BlockSearchLimitReached;
        event Action<bool> AckSaveParams;
        event Action StartTraceGatherer;
        event Action DownloadKOR;

        // Properties
        public string CurrentProgram { get; } // Full path or empty
        public EControllerStatus ControllerStatus { get; } // EControllerStatus (enum)
        public EMachineErr Errors { get; } // Flagged error enum
        public bool IsProgramRunning { get; } // True if a program is running (or paused)
        public bool IsHeightRegulationOn { get; } // True if VS is on
        public bool IsLaserOn { get; } // True if laser beam is on
        public bool IsInJogMode { get; set; } // Set true to go into jog mode
        public bool IsZLocked { get; } // No Z movement
        public MachineDef Machine { get; set; }
        public string ProgramStatus { get; } // Status string of current program
        /// <summary>
        /// Implementations clamp assigned values to [0..Max] rather than rejecting them.
        /// </summary>
        public double Override { get; set; } // Clamped to [0..Max]
        public double StepSize { get; set; } // Step jog size in millimeters
        public double TargetPoint { get; set; } // Point to go to when Jog'ed
        public List<Tuple<EAxis, double>> HomingOffset { get; set; }
        public List<string> PLCStaticMessages { get; set; }
        public string PLCMessage { get; set; }
        public string PLCHintMessage { get; set; }
        public int PLCMessageColor { get; set; }
        public int PLCMessageAttribute { get; set; }
        public List<Tuple<short, bool>> G252Pfields { get; set; }
        public string G252MsgTxt { get; set; }
        public double G252MinNum { get; set; }
        public double G252MaxNum { get; set; }
        public double G252DefaultValue { get; set; }
        public string G253MsgTxt { get; set; }
        public bool IsBlockSearchActive { get; set; }
        public int CurrentLineNumber { get; }
        public int CurrentProgramNumber { get; }
        public bool IsResourcesAlreadyDownloaded { get; }
        public bool IsPgmInPausedState { get; }

        // Methods
        public void Disconnect(bool iKill = false);

        // File transfers
        public ECommResult DownloadDIN(string fileName);
        public ECommResult DownloadMK(string fileName);
        public ECommResult GetWSKFile(string fileName);

        // Get status to update view; separate calls for program and machine
        public Axis GetAxisState(EAxis axis);
        public NCSegment GetProgramState();
        public Point3 GetCurrentPosition();
        public double GetCurrentVelocity(EAxis axis);
        public int GetJogState();

        // To be called after the page is in view if the mode is running, or have Init() call it
        public string GetLoadedProgram(bool iSegs = false);
        public List<double> GetMachineInfo(List<string> pFields);
        public double GetSimulationProgress();
        public double GetSpeedOverride();
        public OpResult Home(EAxis axis);
        public void InitMachine();
        /// <summary>
        /// step is a distance for step jogs, and for homing jogs it is taken as the target
        /// coordinate; iModal, iTarget and iHome select the jog kind.
        /// </summary>
        public OpResult Jog(EAxis axis, double step, bool iPositive, bool iModal, bool iTarget, bool iHome);
        public OpResult LoadProgram(string ncFile, bool iLoad, string mLyt = "");
        public OpResult LoadKOR(string filename);
        public OpResult LoadSOffsets(string filename);
        public void PauseProgram();
        public double ReadPField(ushort id);
        public double[] ReadPFields(ushort[] indices);
        public bool GetPLCKeyAck(short dprAddr, int idx);
        public void ResetBlockSearchError();
        public void SetCurrentPosition(Point3 point);
        public void SetJogState(int val);
        // Returns the socket result as positive; <0 if sockets are unavailable
        public int SendPLCMsg(QUAROFEN.ESB0 sb0, byte id1, byte id2, byte index, short length, object val);
        public void SendPLCKey(short dprAddr, int idx, bool value, bool iHMIKey = false);
        public void SetOperationMode(int mode);
        public void SetSpeedOverride(double value);
        public void SetStepValue(double step);
        public void SetTargetValue(EAxis a, double value);
        public OpResult SetZLock(bool releaseInstead);
        /// <summary>
        /// progress is segment count plus fraction into the next segment, so 3.25 resumes a quarter
        /// of the way into the fourth remaining segment.
        /// </summary>
        public OpResult StartProgram(double progress, bool iPressed = false);

        public void StopAxis();
        public void StopProgram(bool iPressed = false);
        public OpResult UnloadCurrentProgram();
        public void WritePField(ushort id, double value);
        public void WritePFields(ushort[] indices, double[] values);
        public ECommResult SetDprByte(short addr, byte val);
    }
}

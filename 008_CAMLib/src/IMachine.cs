using System;
using System.Collections.Generic;
using Flux.API;

namespace CAMLib
{
    /// <summary>
    /// Contract between the operator screens and a machine controller. Implementations raise the
    /// events below on controller activity, so handlers should expect to be called off the UI
    /// thread unless the implementation marshals them.
    /// </summary>
    public interface  IMachine
    {
        // call back event when error found
        // int is for future that we can pass the retire reason in this callback, etc.
        event Action<string, int> Error;
        // Callback when entering/leaving Setup mode (expert page of the machine)
        //      string conatins the name of the page. The pages are determainte in QUAROFEN
        //      Should the expert page, be remain one page of the machine or page 
        //      per machine need entering,(additional page for the laser)
        event Action<string, float, string, string, string, string> LaserPageChanged;
        event Action<string> TrumpfLaserPageChanged;        
        // when jog or auto mode, may press manual operation
        //      int:-1 sw and sp limit reached when jog the axis
        //          0 no limit swithc reache
        //         >0 it is the axis value
        event Action<string, int, bool> Progress;
        // if reach the sw limits.
        event Action<bool> LimitSwitchError;
        event Action<string,string,string> PLCReqQuery;
        event Action<string> PLCMsgNotHandled;
        /// <summary>
        /// Each tuple describes one active system program entry. The element meaning is set by the
        /// implementation, so read it there before relying on positions.
        /// </summary>
        event Action<List<Tuple<int, int, int, double, double, string>>> ActiveSysPrgInfo;
        /// <summary>
        /// The argument indicates the panel state of the exhaust system.
        /// </summary>        
        event Action<bool> ExhaustSystemInfoUpdated;
        event Action<bool> TestPFieldsInfo;        
        
        event Action ProgramResumeInfo;
        event Action<string> PLVersionError;        
        /// <summary>
        /// Carries material stock details reported by the controller. The two short values are
        /// numeric fields alongside the text fields.
        /// </summary>
        event Action<string, string, short, string, short> MaterialStockInfo;
        event Action SendPgmStatus;
        event Action UpdateQuantity;
        /// <summary>
        /// Raised when a block search stops because its limit is reached. The matching EMachineErr
        /// value is BlockSearchTargetPtReached.
        /// </summary>
        event Action BlockSearchLimitReached;
        /// <summary>
        /// This is used for the setup screen flag reset i.e IsModifiedSettingsScreen to false
        /// This way when we navigate from the setup screen to laser processing menue, the 
        /// edited to the setup screen fields will be discarded.
        /// </summary>
        event Action<bool> AckSaveParams;
        event Action StartTraceGatherer;
        /// <summary>
        /// This is called to check if DIN is already loaded
        /// This callcack is this class. Defined here to make deal with interface wuth respect minimal refactoring
        /// </summary>
        event Action DownloadKOR;

        //read-only props
        string CurrentProgram { get; }
        EControllerStatus ControllerStatus { get; }
        /// <summary>
        /// Holds a single EMachineErr code rather than combined bits, since the error values are
        /// consecutive integers.
        /// </summary>
        EMachineErr Errors { get; }
        List<string> PLCStaticMessages { get; }
        //plc message is the current active message
        string PLCMessage { get; }
        //plc hint message to be displayed, according to their importance which can be decited by the message number
        string PLCHintMessage { get; }
        //plc message color  bit ^4 bit 3 bit 2 bit 1 = texr color
        //plc message color  bit ^8 bit 7 bit 6 bit 5 = background color
        int PLCMessageColor { get; }        
        //plc message attribute  bit ^4 = blik  bit 2 = invert (togglestate u.s.w)
        int PLCMessageAttribute { get; }
        //remark:
        //Errors: 
        //          for auto plc check spot
        bool IsHeightRegulationOn { get; }
        bool IsIdle { get; }
        /// <summary>
        /// Settable so the screen can record entering or leaving jog mode. Jog, StepSize and
        /// TargetPoint are used together with it.
        /// </summary>
        bool IsInJogMode { get; set; }
        bool IsLaserOn { get; }
        bool IsProgramRunning { get; }
        bool IsZLocked { get; }
        MachineDef Machine { get; }
        //load program status 
        //          for auto plc check spot
        string ProgramStatus
        {
            get;
        }        
        /// <summary>
        /// Percentage feed override. SetSpeedOverride documents the range 0 to 100.
        /// </summary>
        double Override { get; set; }
        double StepSize { get; set; }
        double TargetPoint { get; set; }

        /// <summary>
        /// Offsets applied per axis when homing. Each axis is expected to appear at most once.
        /// </summary>
        List<Tuple<EAxis,double>> HomingOffset { get; set; }
        /// <summary>
        /// P field numbers paired with a flag, used together with the G252 prompt text, limits and
        /// default below.
        /// </summary>
        List<Tuple<short, bool>> G252Pfields { get; set; }
        string G252MsgTxt { get; set; }
        /// <summary>
        /// Together with G252MaxNum, bounds the value accepted for a G252 prompt. A value outside
        /// the bounds corresponds to G252LimitError.
        /// </summary>
        double G252MinNum { get; set; }
        double G252MaxNum { get; set; }
        double G252DefaultValue { get; set; }

        string G253MsgTxt { get; set; }
        bool IsBlockSearchActive { get; set; }

        int CurrentLineNumber { get; }
        int CurrentProgramNumber { get; }
        bool IsResourcesAlreadyDownloaded { get; }
        bool IsPgmInPausedState { get; }
        
        //methods
        //   

        void Disconnect(bool iKill = false);
        /// <summary>
        /// Returns AlreadyDownloaded when the resource is on the controller already, so callers can
        /// skip a second transfer.
        /// </summary>
        ECommResult DownloadDIN(string fileName);
        ECommResult DownloadMK(string fileName);
        Axis GetAxisState(EAxis axis);
        Point3 GetCurrentPosition();                
        double GetCurrentVelocity(EAxis axis);        
        int GetJogState();
        string GetLoadedProgram(bool iSegs = false);
        //first value = MK number (* 100)
        //          second value = Laser power level
        //          third value = Length of lead in (mm)
        //          fourth value = radius of lead in (not yet used)
        //          fith = length free space between first work process and lead in (mm)
        //          sixth = length free space behind first work process and lead out (mm)
        //          seveh = free space between near automatic edge finding contour and first work process (mm)	
        //          eighth = speed override lead in (percent)
        //          ninth  = work negative limit ( -1 = off)
        //          10th = work positive limit (-1 = off)
        //
        List<double> GetMachineInfo(List<string> pFields);
        NCDrawing.NCSegment GetProgramState();        
        double GetSimulationProgress();        
        double GetSpeedOverride();                
        ECommResult GetWSKFile(string fileName);
        OpResult Home(EAxis axis);
        void InitMachine();        
        /// <summary>
        /// Send axis jog command
        /// </summary>
        /// <param name="axis">Axis to jog</param>
        /// <param name="step">
        /// Leakage for homing axis
        /// non leakage for non-homing axis
        /// </param>        
        /// <param name="positive"></param>
        /// <param name="modal"></param>
        /// <returns></returns>
        OpResult Jog(EAxis axis, double step, bool iPositive, 
                        bool iModal = false, bool iTarget = false, bool iHome = false);
        /// <summary>
        /// iLoad chooses whether the file is actually loaded. mLyt is optional and empty by
        /// default.
        /// </summary>
        OpResult LoadProgram(string ncFile, bool iLoad, string mLyt = "");
        bool GetPLCKeyAck(short dprAddr, int idx);
        void ResetBlockSearchError();
        void SetCurrentPosition(Point3 point);                
        void SetJogState(int val);
        // a bad thing object must be used because sb0[] = object
        // can not be bytes!!
        int SendPLCMsg(QUAROFEN.ESB0 sb0, byte id1, byte id2, byte index, short length, object val);        
        /// <summary>
        /// Sets or clears the key at index idx of the given DPR address. iHMIKey marks keys coming
        /// from the screen.
        /// </summary>
        void SendPLCKey(short dprAddr, int idx, bool value, bool iHMIKey = false);
        void SetOperationMode(int mode);        
        /// <summary>
        /// Sets the speed of feed axis value during program progress
        /// </summary>
        /// <param name="value">value in percentage i.e 0 - 100</param>
        void SetSpeedOverride(double value);
        /// <summary>
        /// To set the leakage value for axis
        /// </summary>
        /// <param name="step"> leakage value</param>
        void SetStepValue(double step);
        void SetTargetValue(EAxis a, double value);
        OpResult SetZLock(bool releaseInstead);
        /// <summary>
        /// progress gives the point to start from, which lets a run resume part way through.
        /// </summary>
        OpResult StartProgram(double progress, bool iPressed = false);        
        void StopAxis();
        void PauseProgram();
        void StopProgram(bool iPressed = false);
        OpResult UnloadCurrentProgram();
        double ReadPField(ushort id);
        /// <summary>
        /// Returns one value per entry in indices, in the same order.
        /// </summary>
        double[] ReadPFields(ushort[] indices);
        void WritePField(ushort id, double value);
        /// <summary>
        /// indices and values must have the same length and line up pair by pair.
        /// </summary>
        void WritePFields(ushort[] indices, double[] values);
        OpResult LoadSOffsets(string filename);
        OpResult LoadKOR(string filename);
        ECommResult SetDprByte(short addr, byte val);
    }
}

/*
 * Drives a CNC controller and its PLC through a single NCRXComm connection, which the constructor
 * also publishes as DataComm.It. Most public members forward to that connection or read DPR bytes
 * and P fields; position, velocity and override reads keep the last valid value, so a failed read
 * (NaN or -1) returns the previous one. InitMachine must run first: it initialises the connection,
 * and Init then sets the operation mode, downloads sub-programs when needed and attaches the PLC
 * message and controller error handlers. Those handlers decode binary PLC payloads into properties
 * and events. Load downloads programs and records the last one in Prg.cfg, so that the PLC version
 * message can reload it later.
 */
using Flux.API;
using LSTParser;
using static CAMLib.NCDrawing;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;

namespace CAMLib
{
    /// <summary>
    /// Eckelmann common properties and methods
    /// </summary>
    public class Eckelmann : IMachine, INotifyPropertyChanged
    {
        /// <summary>
        /// The lock object is static, so the position, velocity, homing, jog, start and stop calls
        /// are serialised across every instance of this class, not just within one instance.
        /// </summary>
        private static readonly object sObject = new object();
        private bool miBlockSearchActive;
        /// <summary>
        /// This is the only controller connection. The constructor also stores it in DataComm.It,
        /// and Disconnect(true) sets both to null; after that, any member that forwards to it would
        /// throw.
        /// </summary>
        private NCRXComm mNCRXComm;
        private EMachineErr mErrors;
        /// <summary>
        /// Holds the program last parsed by Load or by GetLoadedProgram(true). Its drawing supplies
        /// mSegs, and CurrentProgram reads its path.
        /// </summary>
        private DINFile mLoadedProgram;
        /// <summary>
        /// These are the segments that the progress and state lookups match against the
        /// controller's geometry counter. The field is null until a program with segments is
        /// parsed, and again after UnloadCurrentProgram.
        /// </summary>
        private List<NCSegment> mSegs;
        /// <summary>
        /// The controller error handler in Init builds this text, and the Errors setter passes it
        /// to Error when the error becomes ControllerError.
        /// </summary>
        private string mCNCError;
        private double mOverride;
        /// <summary>
        /// Holds the last override read that was not -1, which GetSpeedOverride returns in place of
        /// a failed read.
        /// </summary>
        private double mCachedOverride;
        /// <summary>
        /// These are per-axis velocity caches; GetCurrentVelocity overwrites one only when its read
        /// is not NaN.
        /// </summary>
        private double mCachedCurrentVelocityX;
        private double mCachedCurrentVelocityY;
        private double mCachedCurrentVelocityZ;
        private Point2 mCurrentPosition;
        /// <summary>
        /// Holds the last full position with a valid X/Y read. It keeps its default value until the
        /// first such read.
        /// </summary>
        private Point3 mCurrentCachedPosition;
        /// <summary>
        /// Holds the hint display time in seconds, as received in the PLC hint message; 0 means the
        /// hint has no timeout.
        /// </summary>
        private int mPLCHintMsgTimer = 0;
        /// <summary>
        /// This stopwatch is started when a nonzero hint timeout is set, and PLCHintMessage
        /// compares its elapsed time with that timeout.
        /// </summary>
        private Stopwatch mTimer;
        #region Properties
        /// <summary>
        /// These are the limits of the value that a G252 PLC message asks for. They stay NaN until
        /// the first message of id 0x05 fills them.
        /// </summary>
        public double G252MinNum { get; set; } = double.NaN;
        public double G252MaxNum { get; set; } = double.NaN;
        /// <summary>
        /// Prg.cfg holds the path of the last downloaded DIN or layout file. Load writes it, and
        /// both GetLoadedProgram and the PLC version message handler read it back.
        /// </summary>
        private string mLoadedPrg = Path.Combine(Lib.ProgramDataPath, "Prg.cfg");
        /// <summary>
        /// The status is read anew on each access; StopProgram compares it with Idle to decide
        /// whether to clear the G253 text.
        /// </summary>
        public EControllerStatus ControllerStatus => mNCRXComm.GetControllerStatus(556);
        /// <summary>
        /// Creating the connection here lets every later member assume mNCRXComm is set until
        /// Disconnect(true). Transfer-state messages are passed on to Progress with the current PLC
        /// connection flag appended.
        /// </summary>
        public Eckelmann()
        {
            G252Pfields = new List<Tuple<short, bool>>();
            DataComm.It = mNCRXComm = new NCRXComm();
            mNCRXComm.OnTransferStateMsg += (s, t, u) => Progress?.Invoke(t, u, mNCRXComm.IsPLCConnected);
        }

        /// <summary>
        /// Setting any value other than None raises Error at once. ControllerError sends the
        /// controller text mCNCError with 5, and any other error sends its X() text with 2. Setting
        /// None raises nothing, so clearing an error is silent.
        /// </summary>
        public EMachineErr Errors
        {
            get => mErrors;
            set
            {
                mErrors = value;
                if (mErrors != EMachineErr.None)
                {
                    if (mErrors == EMachineErr.ControllerError)
                        Error?.Invoke(mCNCError, 5);
                    else
                        Error?.Invoke(mErrors.X(), 2);
                }
            }
        }

        public bool IsIdle { get; set; }
        public bool IsInJogMode { get; set; }
        public string CurrentProgram => mLoadedProgram?.FilePath;
        public bool IsHeightRegulationOn { get; private set; }
        public bool IsLaserOn { get; private set; }
        public bool IsZLocked { get; private set; }

        /// <summary>
        /// True when DPR byte 2669 reads 1. The byte is read live from the controller on each
        /// access, and the setter does nothing.
        /// </summary>
        public bool IsProgramRunning
        {
            get => mNCRXComm.GetDprByte(2669) == 1;
            private set { }
        }        

        /// <summary>
        /// Decodes a bit field of 31 DPR bytes, 3472 to 3502, into message texts. Each byte is
        /// written as 8 binary digits, so message numbers run 1 to 8 for byte 3472, 9 to 16 for
        /// byte 3473, and so on up to 248. Each set bit that has an entry in Lib.PLCStaticMessages
        /// adds that text.
        /// </summary>
        public List<string> PLCStaticMessages
        {
            get
            {
                short iNum = 1;
                List<string> strs = new();
                bool lIsAutoHoming = false;
                for (short i = 3472; i < 3503; i += 1)
                {
                    var val = Convert.ToString(mNCRXComm.GetDprByte(i), 2).PadLeft(8, '0');
                    // Scanning from the end of the string reads bit 0 first. For example, byte
                    // 3472 = 5 ("00000101") sets messages 1 and 3.
                    for (int j = val.Length - 1; j >= 0; j--, iNum += 1)
                    {
                        if (val[j] == '1' && Lib.PLCStaticMessages.TryGetValue(iNum, out string str))
                        {
                            strs.Add(str);

                            // Number 17 is bit 0 of byte 3474, and it counts only when its text
                            // exists in the table. It decides Lib.IsAutoHomingNeeded, which every
                            // read writes, and which is false when the bit is clear.
                            if (iNum == 17)
                                lIsAutoHoming = true;
                        }
                    }
                }

                Lib.IsAutoHomingNeeded = lIsAutoHoming;
                // Reversing the list puts the highest-numbered message first.
                strs.Reverse();
                return strs;
            }
            private set
            {
            }
        }

        /// <summary>
        /// Returns the text for the error number last received in a PLC 0xFF/0x05/0x24 message,
        /// looked up through GetPLCText on each read.
        /// </summary>
        public string PLCMessage
        {
            get
            {
                return GetPLCText(PLCErrorMsgNum);
            }
            private set { }
        }

        /// <summary>
        /// The hint text can have a timeout. Once the stopwatch has run for PLCHintMsgTimer
        /// seconds, a read clears both the hint number and the timeout and returns the text for 0.
        /// For example, a timeout of 5 read after 5.2 s gives the text for 0, which is empty unless
        /// a table holds an entry for 0.
        /// </summary>
        public string PLCHintMessage
        {
            get
            {
                if (mTimer != null && PLCHintMsgTimer != 0 && mTimer.ElapsedMilliseconds >= TimeSpan.FromSeconds(PLCHintMsgTimer).TotalMilliseconds)
                {
                    mTimer.Stop();
                    PLCHintMsgNum = 0;
                    PLCHintMsgTimer = 0;
                }
                return GetPLCText(PLCHintMsgNum);
            }
            private set { }
        }

        public MachineDef Machine { get; set; }

        public string ProgramStatus => mNCRXComm.GetProgramStatus();

        /// <summary>
        /// Setting this raises PropertyChanged for "Override" even when the value is unchanged.
        /// GetSpeedOverride sets it on every read, including a -1 failure value.
        /// </summary>
        public double Override
        {
            get => mOverride;
            set
            {
                mOverride = value;
                Changed("Override");
            }
        }

        public double StepSize
        {
            get;
            set;
        }

        public double TargetPoint
        {
            get;
            set;
        }

        public List<Tuple<EAxis, double>> HomingOffset
        {
            get;
            set;
        }

        public int PLCErrorMsgNum { get; set; }
        public int PLCMessageColor { get; set; }
        public int PLCMessageAttribute { get; set; }
        public int PLCHintMsgNum { get; set; }
        /// <summary>
        /// A nonzero value replaces the stopwatch with a fresh one, so each new hint message
        /// restarts its countdown. Setting 0 leaves the old stopwatch in place but turns off the
        /// timeout check.
        /// </summary>
        public int PLCHintMsgTimer { get => mPLCHintMsgTimer;
            set
            {
                mPLCHintMsgTimer = value;
                if (value != 0) 
                {
                    mTimer = new Stopwatch();
                    mTimer.Start();
                }
            } }
        /// <summary>
        /// Holds the P field numbers seen in G252 messages; each is added once with false, and
        /// nothing in this class changes the flag.
        /// </summary>
        public List<Tuple<short, bool>> G252Pfields { get; set; }
        public string G252MsgTxt { get; set; }
        public double G252DefaultValue { get; set; }
        public string G253MsgTxt { get; set; }

        /// <summary>
        /// The getter reads the jog-state byte 3712 and reports true when it holds 8.
        /// </summary>
        public bool IsBlockSearchActive
        {
            get
            {
                return mNCRXComm.GetDprByte(3712) == 8;
            }
            set
            {
                miBlockSearchActive = value;
            }
        }

        public int CurrentLineNumber => mNCRXComm.GetCurrentLineNumber();
        public int CurrentProgramNumber => mNCRXComm.GetProgramNumber();
        public bool IsResourcesAlreadyDownloaded => mNCRXComm.IsResAlreadyDownloaded;
        public bool IsPgmInPausedState { get; private set; }

        
        #endregion
        #region Event Handlers

        public event Action<string, int> Error;
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        public event Action<string, float, string, string, string, string> LaserPageChanged;
        public event Action<string> TrumpfLaserPageChanged;
        public event Action<string, int, bool> Progress;
        public event Action<bool> LimitSwitchError;
        public event Action<string, string, string> PLCReqQuery;
        public event Action<string> PLCMsgNotHandled;
        public event Action<List<Tuple<int, int, int, double, double, string>>> ActiveSysPrgInfo;
        public event Action<bool> ExhaustSystemInfoUpdated;
        public event Action<bool> TestPFieldsInfo;
        public event Action ProgramResumeInfo;
        public event Action<string> PLVersionError;
        public event Action<string, string, short, string, short> MaterialStockInfo;
        public event Action SendPgmStatus;
        public event Action UpdateQuantity;
        public event Action BlockSearchLimitReached;
        public event Action<bool> AckSaveParams;
        public event Action StartTraceGatherer;
        public event Action DownloadKOR;

        #endregion        

        #region Functions        

        /// <summary>
        /// With iKill false, the same connection object stays in place. With iKill true, it is
        /// dropped from both this class and DataComm.It.
        /// </summary>
        public void Disconnect(bool iKill = false)
        {
            mNCRXComm.Disconnect();
            if (iKill) DataComm.It = mNCRXComm = null;
        }

        public ECommResult DownloadDIN(string fileName) => mNCRXComm.DownloadDIN(fileName);
        public ECommResult DownloadMK(string fileName) => mNCRXComm.DownloadMachineConstant(fileName);

        public ECommResult GetWSKFile(string fileName) => mNCRXComm.ReceiveWSKFile(fileName);

        /// <summary>
        /// X and Y are the values read at systemIds 912 and 913 minus those read at 96 and 97. If
        /// any of the four reads is NaN, the whole update is skipped and the last cached point
        /// comes back, Z included. Z is read directly, with no subtraction.
        /// </summary>
        public Point3 GetCurrentPosition()
        {
            lock (sObject)
            {
                ushort systemId1 = 912, systemId0 = 96;
                var vals = new double[3];
                bool isInvalid = false;
                for (int i = 0; i < 2; i++)
                {
                    var ii = (ushort)i;
                    var it1 = mNCRXComm.GetAxisPos((ushort)(ii + systemId1));
                    var it0 = mNCRXComm.GetAxisPos((ushort)(ii + systemId0));
                    if (double.IsNaN(it1) || double.IsNaN(it0)) isInvalid = true;
                    else vals[i] = it1 - it0;
                }
                if (!isInvalid)
                {
                    mCurrentPosition = new Point2(vals[0], vals[1]);
                    // For example, with "Z" at index 2 in Lib.AvailableAxes, Z is read from 322.
                    vals[2] = mNCRXComm.GetAxisPos((ushort)(320 + Lib.AvailableAxes.IndexOf("Z")));
                    mCurrentCachedPosition = new Point3(mCurrentPosition.X, mCurrentPosition.Y, vals[2]);
                }
                return mCurrentCachedPosition;
            }            
        }

        /// <summary>
        /// Reads P field 864 plus the axis value; a NaN read keeps the axis's previously cached
        /// value. Any axis other than X or Y returns the Z cache, which only a Z read updates.
        /// </summary>
        public double GetCurrentVelocity(EAxis axis)
        {
            lock (sObject)
            {
                var systemId = (ushort)(864 + (ushort)axis);
                var val = ReadPField(systemId);
                var isX = axis == EAxis.X;
                var isY = axis == EAxis.Y;
                var isZ = axis == EAxis.Z;

                if (!double.IsNaN(val))
                {
                    if (isX)
                        mCachedCurrentVelocityX = val;
                    else if (isY)
                        mCachedCurrentVelocityY = val;
                    else if (isZ)
                        mCachedCurrentVelocityZ = val;
                }
                return isX ? mCachedCurrentVelocityX : isY ? mCachedCurrentVelocityY : mCachedCurrentVelocityZ;
            }
        }

        /// <summary>
        /// Performs a full position read for a single axis; an axis other than X, Y or Z gives 0.
        /// </summary>
        public Axis GetAxisState(EAxis axis)
        {
            var p = GetCurrentPosition();
            return new Axis(axis == EAxis.X ? p.X : axis == EAxis.Y ? p.Y : axis == EAxis.Z ? p.Z : 0);
        }

        /// <summary>
        /// This is the same byte that Jog writes 1, 2 or 3 into and that Init sets to 2.
        /// </summary>
        public int GetJogState() => mNCRXComm.GetDprByte(3712);

        /// <summary>
        /// Returns the path stored in Prg.cfg, or creates an empty Prg.cfg and returns "" when the
        /// file is missing. With iSegs true and the stored program existing, the program is also
        /// parsed so the progress lookups work; if the stored program file is missing, "" is
        /// returned instead of the path.
        /// </summary>
        public string GetLoadedProgram(bool iSegs = false)
        {
            if (!File.Exists(mLoadedPrg))
            {
                File.Create(mLoadedPrg).Dispose();
                return "";
            }
            var ncFile = File.ReadAllText(mLoadedPrg);
            if (iSegs)
            {
                if (!File.Exists(ncFile)) return "";
                mLoadedProgram = new DINFile(ncFile, false);
                SetSegs();
            }
            return ncFile;
        }

        public List<double> GetMachineInfo(List<string> pFields)
        {
            return mNCRXComm.GetMachineInfo(pFields);
        }

        /// <summary>
        /// Progress is the index of the segment the controller is in, plus the value from
        /// GetCurrentBlockLie. The geometry counter is 1-based, so counter 4 picks the segment with
        /// Index 3, and a block value of 2 then gives 5. No segments, a -1 from either read, or no
        /// matching segment all give 0.
        /// </summary>
        public double GetSimulationProgress()
        {
            if (mSegs == null) return 0;

            double val = 0;

            //Get current geometry number
            var gCnt = mNCRXComm.GetGeometryCounter(565);

            if (gCnt == -1) return val;

            var seg = mSegs.FirstOrDefault(s => s.Index + 1 == gCnt);
            if (seg == null) return val;

            //Get current lie
            var lie = mNCRXComm.GetCurrentBlockLie(566);
            if (lie == -1) return val;

            return val = seg.Index + lie;
        }

        /// <summary>
        /// The segment the controller's 1-based geometry counter points at, as in GetSimulationProgress.
        /// </summary>
        public NCSegment GetProgramState()
        {
            // Returns null when no program segments are set or none matches the counter.
            var gCnt = mNCRXComm.GetGeometryCounter(565);
            return mSegs?.FirstOrDefault(s => s.Index + 1 == gCnt);
        }

        public double GetSpeedOverride()
        {
            Override = mNCRXComm.GetSpeedOverride();

            // A value of -1 marks a failed read. It still goes through Override, but the method
            // returns the last valid value.
            if (Override != -1)
                mCachedOverride = Override;

            return mCachedOverride;
        }

        /// <summary>
        /// Writes 103 into DPR byte 3640 plus the axis value, and returns the default OpResult
        /// whatever the controller does.
        /// </summary>
        public OpResult Home(EAxis axis)
        {
            lock (sObject)
            {
                short pfield = (short)(3640 + axis);
                mNCRXComm.SetDprByte(pfield, 103);
                return default;
            }            
        }

        /// <summary>
        /// The steps run in order: the limit-switch state is cleared, then the connection is
        /// initialised. Any of the five errors listed stops here with Errors set, before Init
        /// attaches any handler; all other results carry on.
        /// </summary>
        public void InitMachine()
        {
            LimitSwitchError?.Invoke(false);
            var result = mNCRXComm.Init();

            if (result == EMachineErr.ControllerConfigFormatError || result == EMachineErr.ControllerResourcesError || 
                result == EMachineErr.ControllerIPNotConfigured || result == EMachineErr.DownloadFirmareError ||
                result == EMachineErr.ControllerInitError)
            {
                Errors = result;
                return;
            }

            // A nonzero P field 612 makes this send a PLC exception message with id 3 before Init
            // runs.
            if (mNCRXComm.ReadPField(612) != 0)
                mNCRXComm.SendPLCMsg(QUAROFEN.ESB0.Exception, 3, 0, 0, 0, null);

            Init();
        }

        /// <summary>
        /// The flags are checked in the order target, modal, home, step, and modal jogging always
        /// uses a step of 15, whatever is passed in. The step goes to TargetPoint for target moves,
        /// to HomingOffset for home moves, and to SetStep otherwise. The axis is addressed as
        /// systemId 912 plus the axis value.
        /// </summary>
        public OpResult Jog(EAxis axis, double step, bool iPositive, bool iModal, bool iTarget, bool iHome)
        {
            lock (sObject)
            {
                if (iModal) step = 15;
                if (iTarget) 
                    mNCRXComm.TargetPoint = step; 
                else if (iHome)
                    mNCRXComm.HomingOffset = step;
                else mNCRXComm.SetStep(step);
                var systemId = 912 + (int)axis;

                // Target, modal and step moves first write 3, 2 or 1 to the jog-state byte 3712;
                // the home move leaves that byte unchanged.
                if (iTarget)
                {
                    mNCRXComm.SetDprByte(3712, 3);
                    mNCRXComm.JogToTargetPt((ushort)systemId, false);
                }
                else if (iModal)
                {
                    mNCRXComm.SetDprByte(3712, 2);
                    
                    if (iPositive) 
                        mNCRXComm.StartJogAxisPositive((ushort)systemId);
                    else mNCRXComm.StartJogAxisNegative((ushort)systemId);
                }
                else if (iHome)
                    mNCRXComm.JogToTargetPt((ushort)systemId, true);
                else
                {
                    mNCRXComm.SetDprByte(3712, 1);
                    if (iPositive) 
                        mNCRXComm.StepAxisPositive((ushort)systemId);
                    else mNCRXComm.StepAxisNegative((ushort)systemId);
                }
                
                return default;
            }            
        }

        public OpResult LoadProgram(string ncFile, bool iLoad, string mLyt = "")
        {            
            // Passes Load's result to OpResult: null on success, an error text otherwise.
            return new OpResult(Load(ncFile, iLoad, false, mLyt));
        }

        public OpResult LoadKOR(string filename)
        {
            var result = new OpResult(mNCRXComm.LoadKOR(filename));
            // Going through the Errors setter raises Error with LoadKORError.
            if (result.Error != null)
                Errors = EMachineErr.LoadKORError;
            return result;
        }

        public OpResult LoadSOffsets(string filename)
        {
            var result = new OpResult(mNCRXComm.LoadSOffsets(filename));
            if (result.Error != null)
                Errors = EMachineErr.LoadSOffsetError;
            return result;
        }

        /// <summary>
        /// Reads bit idx of the DPR byte, counted from the lowest bit. For example, byte 5 is
        /// "00000101", so idx 2 reads character 5 and returns true. An idx outside 0 to 7 throws.
        /// </summary>
        public bool GetPLCKeyAck(short dprAddr, int idx)
        {            
            int len = 8;
            var binStr = Convert.ToString(mNCRXComm.GetDprByte(dprAddr), 2).PadLeft(len, '0');
            return binStr[len - 1 - idx] == '1';
        }

        /// <summary>
        /// Pauses as the stop key does: pressed, then released.
        /// </summary>
        public void PauseProgram()
        {
            // The release follows the press after a 500 ms sleep on the calling thread.
            StopProgram(true);
            System.Threading.Thread.Sleep(500);
            StopProgram(false);
        }

        public void ResetBlockSearchError()
        {
            // Only the block-search error is cleared; any other error stays set.
            if (Errors == EMachineErr.BlockSearchTargetPtReached)
                Errors = EMachineErr.None;
        }

        // the controller measures the position itself
        public void SetCurrentPosition(Point3 point) { }

        public void SetJogState(int val) => mNCRXComm.SetDprByte(3712, (byte)val);

        public int SendPLCMsg(QUAROFEN.ESB0 sb0, byte id1, byte id2, byte index, short length, object val) => mNCRXComm.SendPLCMsg(sb0, id1, id2, index, length, val);

        /// <summary>
        /// Rebuilds a whole key byte from the key table. The entries for dprAddr are taken in table
        /// order as bits 0, 1, 2 and so on; the entry whose Item3 equals idx gets value, and the
        /// others get their Item4 state. For example, three entries with states false and true,
        /// plus the third set to true, give "011", which is reversed to "110", byte 6. More than
        /// eight entries make Convert.ToByte overflow.
        /// </summary>
        public void SendPLCKey(short dprAddr, int idx, bool value, bool iHMIKey = false)
        {
            string strKey = "";
            var keys = (iHMIKey ? Lib.HMIKeys : Lib.PLCKeys).Where(x => x.Item1 == dprAddr);            
            var plcKeyStr = "";
            foreach (var key in keys)
            {
                if (key.Item3 == idx)
                {
                    plcKeyStr += value ? "1" : "0";
                    continue;
                }

                plcKeyStr += key.Item4 ? "1" : "0";
            }

            var plcKeysArr = plcKeyStr.ToCharArray();
            Array.Reverse(plcKeysArr);
            strKey = new string(plcKeysArr);

            mNCRXComm.SetDprByte(dprAddr, Convert.ToByte(strKey, 2));           
        }

        public void SetOperationMode(int mode) => mNCRXComm.SetOperationMode(mode);

        public void SetSpeedOverride(double value) => mNCRXComm.SetSpeedOverride(value);

        public void SetStepValue(double step) => mNCRXComm.SetStep(step);

        public void SetTargetValue(EAxis a, double value) => mNCRXComm.SetTarget(a, value);

        public OpResult StartProgram(double progress, bool iPressed = false)
        {
            lock (sObject)
            {
                // IsIdle follows the pressed flag here, the reverse of what StopProgram does.
                IsIdle = iPressed;
                mNCRXComm.Run(iPressed);
                return default;
            }            
        }
        public void StopAxis() => mNCRXComm.StopAxis();

        public OpResult SetZLock(bool releaseInstead)
        {
            // Only the local IsZLocked flag changes; nothing is sent to the controller.
            IsZLocked = !releaseInstead;
            return default;
        }

        /// <summary>
        /// With both fields cleared, GetSimulationProgress returns 0 and GetProgramState returns
        /// null until a program is loaded again.
        /// </summary>
        public OpResult UnloadCurrentProgram()
        {
            mLoadedProgram = null;
            mSegs = null;
            return default;
        }

        /// <summary>
        /// IsIdle becomes true on release and false while the key is pressed. The G253 text is
        /// cleared only when the controller reports Idle right after the stop call.
        /// </summary>
        public void StopProgram(bool iPressed = false)
        {
            lock (sObject)
            {
                IsIdle = !iPressed;
                mNCRXComm.StopProgram(iPressed);

                if (ControllerStatus == EControllerStatus.Idle)
                    G253MsgTxt = "";
            }
        }

        /// <summary>
        /// Wraps the single value in one-element arrays for the batch write.
        /// </summary>
        public void WritePField(ushort id, double value) => mNCRXComm.WritePFields(new ushort[] { id }, new double[] { value });

        public void WritePFields(ushort[] indices, double[] values) => mNCRXComm.WritePFields(indices, values);

        public double ReadPField(ushort id) => mNCRXComm.ReadPField(id);

        public double[] ReadPFields(ushort[] indices) => mNCRXComm.ReadPFields(indices);

        public ECommResult SetDprByte(short addr, byte val) => mNCRXComm.SetDprByte(addr, val);
        #endregion

        #region Porivate Functions
        void Changed(string name)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        /// <summary>
        /// The lookup order is Lib.PLCShowMessages, then Lib.PLCMessages. When both fail, a nonzero
        /// number is returned as its digits, so 4711 gives "4711". TryGetValue leaves msg null on a
        /// miss, and the final null check turns that into "", which is what 0 gives.
        /// </summary>
        string GetPLCText(int num)
        {
            var msg = "";
            Lib.PLCShowMessages.TryGetValue(num, out msg);

            if (msg.IsBlank())
                Lib.PLCMessages.TryGetValue(num, out msg);

            if (msg.IsBlank() && num != 0) msg = num.ToString();
            return msg ?? string.Empty;
        }

        /// <summary>
        /// Called only from InitMachine after a successful connection. Mode 1 is set, the
        /// sub-programs are downloaded when the controller has no resources yet, and the jog-state
        /// byte is set to 2 before the handlers are attached.
        /// </summary>
        void Init()
        {
            SetOperationMode(1);

            if (!mNCRXComm.IsResAlreadyDownloaded) LoadSubPrograms();
            mNCRXComm.SetDprByte(3712, 2);                        

            // Handles each PLC message by its id bytes a and b, and also c for some messages; arr
            // is the payload. An exception in any case is written to the console and swallowed.
            // Messages that no branch claims are reported through PLCMsgNotHandled after the
            // switch.
            void OnPLCMsg(byte a, byte b, byte c, byte[] arr)
            {
                Console.WriteLine($"{a}, {b}, {c}");
                var lUnhandled = false;

                try
                {
                    switch (a)
                    {
                        // For 0xFA, b 0 is camera/G253 text, b 9 signals the exhaust system, and b
                        // 0x10 reports the test P fields flag from arr[0]. Other b values are
                        // dropped without being reported as unhandled.
                        case 0xFA: //Active system programm info
                            if (b == 0x00)
                                ProcessCamera();
                            else if (b == 0x09)
                                ExhaustSystemInfoUpdated?.Invoke(true);
                            else if (b == 0x10)
                                TestPFieldsInfo?.Invoke(arr[0] == 1);
                            break;
                        // 0x0C only signals the block-search limit. 0x0D marks the block-search
                        // target as reached and sets IsIdle; ResetBlockSearchError clears that
                        // error later.
                        case 0x0C:
                            BlockSearchLimitReached?.Invoke();
                            break;
                        case 0x0D:
                            Errors = EMachineErr.BlockSearchTargetPtReached;
                            IsIdle = true;
                            break;
                        // G252 request: the P field number comes from payload bytes 6-7 and the
                        // text from ProcessMessage. The minimum, maximum and default follow as
                        // 8-byte doubles at bytes 12, 20 and 28. A payload shorter than 36 bytes
                        // throws, and the case is only logged to the console, after some fields
                        // may already have been updated.
                        case 0x05:
                            short pField = BitConverter.ToInt16(new byte[] { arr[6], arr[7] }, 0);
                            if (G252Pfields.FirstOrDefault(x => x.Item1 == pField) == null)
                                G252Pfields.Add(new Tuple<short, bool>(pField, false));
                            G252MsgTxt = ProcessMessage();                            
                            G252MinNum = BitConverter.ToDouble(new byte[] { arr[12], arr[13], arr[14], arr[15], arr[16], arr[17], arr[18], arr[19] }, 0);
                            G252MaxNum = BitConverter.ToDouble(new byte[] { arr[20], arr[21], arr[22], arr[23], arr[24], arr[25], arr[26], arr[27] }, 0);
                            G252DefaultValue = BitConverter.ToDouble(new byte[] { arr[28], arr[29], arr[30], arr[31], arr[32], arr[33], arr[34], arr[35] }, 0);
                            break;
                        case 0x03:                            
                            ProcessCamera();
                            break;
                        case 0x04:
                            G253MsgTxt = ProcessMessage(true);
                            break;
                        // For 0xFF/0x09, the reply is 32 bytes: the ASCII text "settings
                        // version;PLC version" from byte 0, then the Lib.IsTrumpfLTTDB flag at
                        // byte 30 and Lib.LoadingType at byte 31. Text longer than 30 bytes is
                        // overwritten at those two bytes, and text beyond 32 bytes makes the write
                        // throw. Trace gathering starts only after the reply is sent.
                        case 0xFF:
                            if (b == 0x09)
                            {
                                var val = new byte[32];
                                var i = 0;
                                var assemblyVersion = Lib.SettingsVersion + ";" + Lib.DefinedPLCVersion;
                                foreach (var by in Encoding.ASCII.GetBytes(assemblyVersion))
                                {
                                    val[i] = by;
                                    i++;
                                }
                                val[30] = Lib.IsTrumpfLTTDB ? (byte)1 : (byte)0;
                                val[31] = Lib.LoadingType;

                                mNCRXComm.SendPLCMsg(QUAROFEN.ESB0.RawDataTransfer, 0xFF, 0x80, 0, 32, val);
                                StartTraceGatherer?.Invoke();
                            }
                            else if (b == 0x05 && c == 0x24)
                            {
                                // Error message: the number comes from bytes 0-3, the colour from
                                // 28-31 and the attribute from 32-35. Only number 1020003 marks
                                // the program as paused, and the flag is also copied to the
                                // connection.
                                var errNum = new byte[] { arr[0], arr[1], arr[2], arr[3] };
                                PLCErrorMsgNum = BitConverter.ToInt32(errNum, 0);
                                IsPgmInPausedState = PLCErrorMsgNum == 1020003;
                                mNCRXComm.IsPgmInPausedState = IsPgmInPausedState;

                                var color = new byte[] { arr[28], arr[29], arr[30], arr[31] };
                                PLCMessageColor = BitConverter.ToInt32(color, 0);

                                var attr = new byte[] { arr[32], arr[33], arr[34], arr[35] };
                                PLCMessageAttribute = BitConverter.ToInt32(attr, 0);
                            }
                            else if (b == 0x02 && c == 0x24)
                            {
                                // Hint message: the number comes from bytes 0-3 and the timeout in
                                // seconds from 32-35. A nonzero timeout restarts the hint
                                // stopwatch through the property setter.
                                var errNum = new byte[] { arr[0], arr[1], arr[2], arr[3] };
                                PLCHintMsgNum = BitConverter.ToInt32(errNum, 0);

                                var timer = new byte[] { arr[32], arr[33], arr[34], arr[35] };
                                PLCHintMsgTimer = BitConverter.ToInt32(timer, 0);
                            }
                            else if (b == 0x00)
                            {
                                // Lib.DefinedPLCVersion must have the form "major.minor" or
                                // "major.minor.rev", and a missing revision counts as 0. A lower
                                // PLC version raises PLVersionError. For example, defined 2.11
                                // with a PLC at "V2.10.3" fails on the minor number, defined
                                // 2.10.4 with V2.10.3 fails on the revision, and a higher PLC
                                // version passes.
                                var defVer = Lib.DefinedPLCVersion;
                                var defVerSplit = defVer.Split('.');
                                var defMajVer = Convert.ToInt32(defVerSplit[0]);
                                var defMinVer = Convert.ToInt32(defVerSplit[1]);
                                var defRevVer = defVerSplit.Length == 3 ? Convert.ToInt32(defVerSplit[2]) : 0;
                                var currPLCVer = "";
                                // A 512-byte payload carries the PLC version as zero-terminated
                                // ASCII from byte 100, with the terminator searched for within 100
                                // bytes. If no terminator is found, Lib.PLCVersion keeps its
                                // earlier value. Only the text after the first 'V' is compared. A
                                // payload of any other length is read whole and always raises the
                                // version error.
                                if (arr.Length == 512)
                                {
                                    var byt = arr.ToList();
                                    var Position = byt.IndexOf(0, 100, 100);
                                    if (Position != -1) 
                                        Lib.PLCVersion = Encoding.ASCII.GetString(arr, 100, Position - 100);

                                    currPLCVer = Lib.PLCVersion.Split('V')[1];
                                    var verSplit = currPLCVer.Split('.');
                                    var majVer = Convert.ToInt32(verSplit[0]);
                                    var minVer = Convert.ToInt32(verSplit[1]);
                                    var revVer = verSplit.Length == 3 ? Convert.ToInt32(verSplit[2]) : 0;

                                    if (defMajVer == majVer)
                                    {
                                        if (defMinVer > minVer)
                                            PLVersionError?.Invoke(EMsg.ErrorPLCVersion.X(currPLCVer, defVer));
                                        else if (defMinVer == minVer && defRevVer > revVer)
                                            PLVersionError?.Invoke(EMsg.ErrorPLCVersion.X(currPLCVer, defVer));
                                    }
                                    else if (defMajVer > majVer)
                                        PLVersionError?.Invoke(EMsg.ErrorPLCVersion.X(currPLCVer, defVer));

                                    // The OEM version is read the same way, starting at byte 300
                                    // and searching the remaining 212 bytes.
                                    Position = byt.IndexOf(0, 300, 212);
                                    if (Position != -1) Lib.OEMPLCVersion = Encoding.ASCII.GetString(arr, 300, Position - 300);

                                    Console.WriteLine($"Firmware Version: {Lib.FirmwareVersion}, PLC Version: {Lib.PLCVersion}, OEM PLC Version: {Lib.OEMPLCVersion}");
                                }
                                else
                                {
                                    currPLCVer = Encoding.ASCII.GetString(arr).Split('V')[1];
                                    PLVersionError?.Invoke(EMsg.ErrorPLCVersion.X(currPLCVer, defVer));
                                }

                                // After the version message, the program recorded in Prg.cfg is
                                // downloaded again when the controller reports no resources. A
                                // layout is turned into NC code in the temp folder, using the
                                // machine's NC extension. A .lst entry loads the DIN of the same
                                // name from Lib.DINsPath when that file exists, and any other
                                // entry loads directly. Errors here are logged, not raised.
                                try
                                {
                                    if (!mNCRXComm.IsResAlreadyDownloaded && File.Exists(mLoadedPrg))
                                    {
                                        var file = File.ReadAllText(mLoadedPrg);
                                        if (!file.IsBlank())
                                        {
                                            var isLyt = Path.GetExtension(file.ToLower()) == ".fxlyt";
                                            var isLst = Path.GetExtension(file.ToLower()) == ".lst";
                                            if (isLyt)
                                            {
                                                var lyt = LoadLayout(file);
                                                // A null layout returns from the whole message
                                                // handler, which skips the unhandled check as well.
                                                if (lyt == null) return;
                                                var ncExt = lyt.Config.Machine.NCExtension;

                                                var ncFile = Path.Combine(Path.GetTempPath(), Path.GetFileNameWithoutExtension(file) + "." + ncExt);
                                                File.WriteAllText(ncFile, lyt.GenerateCode(ncFile));
                                                // When the layout's NC extension is lst, NCCodeFile
                                                // parses the generated file and the path it reports
                                                // is downloaded; otherwise the generated file itself
                                                // is downloaded. The layout path is passed as mLyt,
                                                // so Prg.cfg keeps pointing at the layout.
                                                if (ncExt.ToLower() == "lst")
                                                    Load(NCCodeFile.LoadNCCodeFile(ncFile).FilePath, true, false, file);
                                                else
                                                    Load(!isLyt ? file : ncFile, true, false, file);
                                            }
                                            else if (isLst)
                                            {
                                                var dindasfile = Path.Combine(Lib.DINsPath, Path.GetFileNameWithoutExtension(file) + ".din");
                                                if (File.Exists(dindasfile))
                                                    Load(dindasfile, true, false, file);
                                            }
                                            else
                                                Load(file, true, false, "");
                                        }
                                    }
                                }
                                catch (Exception ex)
                                {
                                    Log.Error(Log.EModule.MachineComm, "Error while downloading DIN/Lyt program " +
                                        mLoadedPrg + ". Exception: " + ex.Message);
                                }
                            }
                            else if (b == 0x0A)
                            {
                                // The PLC sends b 0x0A once its init is ready, and the KOR
                                // download is requested from here.
                                DownloadKOR?.Invoke();
                                Console.WriteLine("PLC Init Ready message");
                            }
                            else lUnhandled = true;
                            break;
                        case 0xFB:
                            // For 0xFB/0x01, arr[0] picks the sub-message: 4 asks for a program
                            // resume, 0x0B carries material stock data, and anything else is a
                            // query whose error number is in bytes 4-7.
                            if (b == 0x01)
                            {
                                switch (arr[0])
                                {
                                    case 0x04: 
                                        ProgramResumeInfo?.Invoke();
                                        break;
                                    case 0x0B:
                                        // The error number is in bytes 4-7. The first roll record
                                        // is read from bytes 52-69: length, number, thickness,
                                        // length in metres and two ASCII letters. The second
                                        // record is read from bytes 154-171, with the width in
                                        // place of the length.
                                        byte[] val = new byte[] { arr[4], arr[5], arr[6], arr[7] };
                                        int iErr = BitConverter.ToInt32(val, 0);
                                        short sRollNo = BitConverter.ToInt16(new byte[] { arr[54], arr[55] });
                                        double lThicknessInMt = BitConverter.ToInt32(new byte[] { arr[60], arr[61], arr[62], arr[63] });
                                        double lLengthInMt =  BitConverter.ToInt32(new byte[] { arr[64], arr[65], arr[66], arr[67] });
                                        // A roll id is built from the two letters, a "0" when the
                                        // roll number has two characters, then the number,
                                        // thickness and length. For example, letters "AB", roll
                                        // 42, thickness 3 and length 150 give "AB042-3-150".
                                        string lPM = Encoding.ASCII.GetString(new byte[] { arr[68], arr[69] }) + (sRollNo.ToString().Length == 2 ? "0" : "");
                                        string lRollNo = $"{lPM}{sRollNo}-{lThicknessInMt}-{lLengthInMt}";

                                        short llength = BitConverter.ToInt16(new byte[] { arr[52], arr[53] });
                                        sRollNo = BitConverter.ToInt16(new byte[] { arr[156], arr[157] });
                                        lThicknessInMt = BitConverter.ToInt32(new byte[] { arr[162], arr[163], arr[164], arr[165] });
                                        lLengthInMt = BitConverter.ToInt32(new byte[] { arr[166], arr[167], arr[168], arr[169] });
                                        lPM = Encoding.ASCII.GetString(new byte[] { arr[170], arr[171] }) + (sRollNo.ToString().Length == 2 ? "0" : "");
                                        string lInRollNo = $"{lPM}{sRollNo}-{lThicknessInMt}-{lLengthInMt}";

                                        short iInWidth = BitConverter.ToInt16(new byte[] { arr[154], arr[155] });

                                        Console.ForegroundColor = ConsoleColor.Yellow;
                                        Console.WriteLine($"Message from PLC: 251, 1, 11: {iErr}, {lRollNo}, {llength}, {lInRollNo}, {iInWidth}");
                                        Console.ResetColor();

                                        MaterialStockInfo?.Invoke(GetPLCText(iErr), lRollNo, llength, lInRollNo, iInWidth);
                                        break;
                                    default:
                                        val = new byte[] { arr[4], arr[5], arr[6], arr[7] };
                                        var err = BitConverter.ToInt32(val, 0);
                                        var param = "";
                                        var cutLine = "";
                                        // For error 43003 with a 40-byte payload, the ranges 8..23
                                        // and 24..39 exclude their ends. So bytes 8-22 give the
                                        // parameter and bytes 24-38 give the cut line.
                                        if (err == 43003 && arr.Length == 40)
                                        {
                                            param = Encoding.ASCII.GetString(arr[8..23]);
                                            cutLine = Encoding.ASCII.GetString(arr[24..39]);
                                        }

                                        PLCReqQuery?.Invoke(GetPLCText(err), param, cutLine);
                                        break;
                                }

                                
                            }
                            else lUnhandled = true;
                            break;
                        case 0xF4:
                            // For 0xF4/0x00, the active system program list arrives as ASCII
                            // records split by ';', with fields split by ','. An empty payload or
                            // a single record sends nothing.
                            if (b == 0x00)
                            {
                                if (arr.Length == 0)
                                    break;

                                var strs = Encoding.ASCII.GetString(arr).Split(';');

                                if (strs.Length <= 1)
                                    break;

                                var lTuple = new List<Tuple<int, int, int, double, double, string>>();
                              
                                // Lib.PLCVersion must already hold a version containing 'V' from
                                // the version message, or this line throws.
                                var currPLCVer = Lib.PLCVersion.Split('V')[1];
                                var verSplit = currPLCVer.Split('.');
                                var majVer = Convert.ToInt32(verSplit[0]);
                                var minVer = Convert.ToInt32(verSplit[1]);

                                var isLower = false;
                                // The old format applies only when the major number is at most 2
                                // and the minor number is at most 10, both together. So 2.10 and
                                // 1.5 are old, while 2.11 and 1.20 are new.
                                if (majVer <= 2 && minVer <= 10)
                                    isLower = true;

                                int prev = 0;
                                int start = 0;
                                int counterLen;
                                int offset;
                                // In the old format, an optional one-character first record gives
                                // the number used for every row, and rows have 5 fields starting
                                // at index 0. In the new format, rows have 6 fields with their own
                                // number in field 0, so the data starts at index 1.
                                if (isLower)
                                {
                                    var temp = strs[0];
                                    if (temp.Length == 1)
                                    {
                                        prev = int.Parse(temp);
                                        start = 1;
                                    }
                                    counterLen = 5;
                                    offset = 0;
                                }
                                else
                                {
                                    counterLen = 6;
                                    offset = 1;
                                }
                                
                                for (int i = start; i < strs.Length; i++)
                                {
                                    var str = strs[i];
                                    var arr2 = str.Split(',');
                                    // A row with the wrong field count is skipped in the old
                                    // format. In the new format it adds a placeholder with -1
                                    // fields, and -1 as the number when field 0 is blank, which
                                    // keeps one entry per record.
                                    if (arr2.Length != counterLen)
                                    {
                                        if (!isLower)
                                            lTuple.Add(new Tuple<int, int, int, double, double, string>(
                                                        arr2[0].IsBlank() ? -1 : int.Parse(arr2[0]), -1, -1, -1, -1, ""));
                                        continue;
                                    }


                                    // For example, the new-format record "3,1,2,0.5,1.5,cut" gives
                                    // (3, 1, 2, 0.5, 1.5, "cut").
                                    if (!isLower)
                                        prev = int.Parse(arr2[0]);
                                    lTuple.Add(new Tuple<int, int, int, double, double, string>(
                                                    prev, int.Parse(arr2[offset]), int.Parse(arr2[offset+1]),
                                                    arr2[offset+2].ToDouble(), arr2[offset+3].ToDouble(), arr2[offset+4]));

                                    Console.ForegroundColor = ConsoleColor.Red;
                                    Console.WriteLine($"{prev}, {int.Parse(arr2[offset])}, {int.Parse(arr2[offset + 1])}, {double.Parse(arr2[offset + 2])}, {double.Parse(arr2[offset + 3])}, {arr2[offset + 4]}");
                                    Console.ResetColor();
                                }

                                ActiveSysPrgInfo?.Invoke(lTuple);
                            }
                            else if (b == 0x03)
                            {
                                short sCommand = BitConverter.ToInt16(new byte[] { arr[0], arr[1] });
                                if (sCommand == 0)
                                {
                                    var condition = (EProtectiveGlassCond)BitConverter.ToInt16(new byte[] { arr[2], arr[3] });
                                    var digPower = BitConverter.ToDouble(arr.AsSpan(4, 8));
                                    var rawDigPower = BitConverter.ToDouble(arr.AsSpan(12, 8));
                                    var linearity = BitConverter.ToDouble(arr.AsSpan(20, 8));
                                    Log.LumiMeasureLog($"Offline/Protective glass condition: {condition.X()}/" +
                                        $"Measured: {Math.Round(digPower, 5)}µA/Quality: {Math.Round(rawDigPower, 5)}%/" +
                                        $"Linearity: {Math.Round(linearity, 5)}%");
                                }
                                else if (sCommand == 1)
                                {
                                    var refPower = BitConverter.ToDouble(arr.AsSpan(2, 8));
                                    var refPowerLinearity = BitConverter.ToDouble(arr.AsSpan(10, 8));
                                    Log.LumiMeasureLog($"Reference/Reference: {Math.Round(refPower, 5)}µA/" +
                                        $"Refence linearity: {Math.Round(refPowerLinearity, 5)}%");
                                }
                                else if (sCommand == 2)
                                {
                                    var condition = (EProtectiveGlassCond)BitConverter.ToInt16(new byte[] { arr[2], arr[3] });
                                    var digPower = BitConverter.ToDouble(arr.AsSpan(4, 8));
                                    var rawDigPower = BitConverter.ToDouble(arr.AsSpan(12, 8));
                                    Log.LumiMeasureLog($"Online/Protective glass condition: {condition.X()}/" +
                                        $"Measured: {Math.Round(digPower, 5)}µA/Quality: {Math.Round(rawDigPower, 5)}%");
                                }
                            }
                            else if (b == 0x04)
                                AckSaveParams?.Invoke(arr[0] == 1);
                            break;                            
                        // For 0xED, b 1 asks for the program status and b 2 for a quantity update;
                        // other b values are dropped without being reported.
                        case 0xED:
                            if (b == 0x01) 
                            {
                                Console.ForegroundColor = ConsoleColor.Yellow;
                                Console.WriteLine("Message from PLC: 237, 1");
                                Console.ResetColor();
                                SendPgmStatus?.Invoke();
                            }
                            else if (b == 0x02)
                            {
                                Console.ForegroundColor = ConsoleColor.Yellow;
                                Console.WriteLine("Message from PLC: 237, 2");
                                Console.ResetColor();
                                UpdateQuantity?.Invoke();
                            }
                            break;
                        default:
                            lUnhandled = true;
                            break;
                    }
                }
                catch (Exception ex)
                {
                    // An exception ends its case with only this console line.
                    Console.ForegroundColor = ConsoleColor.Red;
                    Console.WriteLine("Exception occurs in OnPLCMsg: " + ex.Message);
                    Console.ResetColor();
                }
                if (lUnhandled) PLCMsgNotHandled?.Invoke($"{a}, {b}, {c}");

                // The camera/G253 text is the payload read as ASCII, with '\0' and '@' trimmed
                // from both ends. "TT:" texts are split into a page name, a page number, three
                // fields and an X position. "TT2" texts pass on whatever follows the first ':'.
                // Any other text is stored unchanged as the G253 message.
                void ProcessCamera()
                {
                    string str = Encoding.ASCII.GetString(arr).Trim(new char[] { '\0', '@' });

                    if (str.StartsWith("TT:"))
                    {
                        try
                        {
                            var strArr1 = str.Split(':');
                            if (strArr1 != null && strArr1.Length > 1)
                            {
                                var strArr2 = strArr1[1].Split('_');
                                if (strArr2 != null && strArr2.Length > 1)
                                {
                                    var lPageName = strArr2[0];
                                    // Only the digits and dots of the second part are kept, parsed
                                    // with the invariant culture, so "p1.5" gives 1.5. A part with
                                    // no digits throws, and ProcessError handles it.
                                    var lPageNumVal = (float)decimal.Parse(new string(strArr2[1].Where(x => x == '.' || char.IsDigit(x)).ToArray()), System.Globalization.CultureInfo.InvariantCulture);
                                    // Six '_' parts are needed; fewer make strArr2[5] throw. For
                                    // example, "TT:Main_p2_a_b_c_12.500mm" gives page "Main", 2,
                                    // "a", "b", "c" and "12.5".
                                    var posX = strArr2[5].Replace("mm", "");
                                    // Trailing zeros after the decimal point are removed, e.g.
                                    // "12.500mm" gives "12.5" and "12.000mm" gives "12". A whole
                                    // number with no decimal point is kept as it is, e.g.
                                    // "120" stays "120".
                                    posX = posX.Contains(".") ? posX.TrimEnd('0').TrimEnd('.') : posX;
                                    G253MsgTxt = str;
                                    LaserPageChanged?.Invoke(lPageName, lPageNumVal, strArr2[2], strArr2[3],
                                        strArr2[4], posX);
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            ProcessError(ex.Message);
                        }
                    }
                    else if (str.StartsWith("TT2"))
                    {
                        try
                        {
                            var strArr1 = str.Split(':');
                            if (strArr1 != null && strArr1.Length > 1)
                            {
                                G253MsgTxt = str;
                                TrumpfLaserPageChanged?.Invoke(strArr1[1]);
                            }
                        }
                        catch (Exception ex)
                        {
                            ProcessError(ex.Message);
                        }
                    }                    
                    else G253MsgTxt = str;
                }

                // A G253 parse failure sets G253Error, which raises Error. The PLC is then
                // answered with raw data 250/128 holding the int -1 as 4 bytes.
                void ProcessError(string msg)
                {
                    Errors = EMachineErr.G253Error;
                    Console.WriteLine("Exception when processing G253: " + msg);
                    byte[] val = BitConverter.GetBytes(-1);
                    SendPLCMsg(QUAROFEN.ESB0.RawDataTransfer, 250, 128, 0, (byte)val.Length, val);
                }

                // The message number comes from payload bytes 8-11. A known number gives its table
                // text up to the first '='; text with no '=' is used whole and also stored in
                // G252MsgTxt. An unknown number gives its digits for G253 and "" for G252. Number
                // 0 takes the text from byte 28 onward, removes every character outside printable
                // ASCII, and then trims '@'.
                string ProcessMessage(bool iG253 = false)
                {
                    string msg = "";
                    var errNum = BitConverter.ToInt32(new byte[] { arr[8], arr[9], arr[10], arr[11] }, 0);
                    if (errNum != 0)
                    {
                        if (Lib.PLCMessages.ContainsKey(errNum))
                        {
                            string str = Lib.PLCMessages[errNum];
                            var iIx = str.IndexOf('=');
                            if (iIx == -1) msg = G252MsgTxt = str;
                            else msg = new string(str.Take(iIx).ToArray());
                        }                        
                        else msg = iG253 ? errNum.ToString() : "";
                    }
                    else msg = Regex.Replace(Encoding.ASCII.GetString(arr, 28, arr.Length - 28),
                             "[^\\u0020-\\u007E]", string.Empty).Trim(new char[] { '\0', '@' });
                    return msg;
                }
            }

            // The connection's own error handler is detached first, so controller errors reach
            // only the handler below.
            mNCRXComm.OnErrorMsg -= mNCRXComm.OnNCRXErrorMsg;
            mNCRXComm.OnPLCMsg += OnPLCMsg;
            // Controller error handler: i is the error number, and 0 is only logged. b is a dotted
            // "x.task.number" code that needs at least three parts. c is extra text, used only
            // when Lib.ShowPLCServiceMsgs is set.
            mNCRXComm.OnErrorMsg += (i, a, b, c) =>
            {
                var log = $"{i}, {a}, {b}, {c}";
                Console.WriteLine(log);
                Log.Error(Log.EModule.MachineComm, log);
                if (i == 0) return;
                var strs = new List<string>();
                var arr = new byte[3];
                var arr2 = b.Split('.');
                var task = arr2[1];
                var errNum = arr2[2];
                // The acknowledgement payload holds the first ASCII byte of the task part and the
                // low byte of i; its third byte stays 0.
                arr[0] = Encoding.ASCII.GetBytes(task)[0];
                arr[1] = BitConverter.GetBytes(i)[0];
                c = Lib.ShowPLCServiceMsgs ? c : "";
                // A match in Lib.CNCDefinedErrMsgs on all three parts gives its fourth field as
                // the text and its fifth as an appended description. Without a match, the text is
                // the code itself, with c added when present. For example, code "1.2.30" with no
                // match and no c gives "1.2.30". If c is not already in the text, it is appended
                // afterwards.
                var hd = Lib.CNCDefinedErrMsgs.FirstOrDefault(x => x.Item1 == arr2[0] && x.Item2 == task && x.Item3 == errNum);
                if (hd != null) 
                    mCNCError = $"{hd.Item1}.{hd.Item2}.{hd.Item3}.{hd.Item4}";
                else mCNCError = c == "" || c == null ? $"{arr2[0]}.{task}.{errNum}" : $"{arr2[0]}.{task}.{errNum}.{c}";               
                if (!c.IsBlank() && !mCNCError.Contains(c)) mCNCError += " " + c + ". ";

                if (hd != null) 
                {
                    mCNCError += hd.Item5;
                    Log.NCError(i, hd.Item3, hd.Item4 + " " + c.Trim(new char[] { '\n', '\0' }) + ". " + hd.Item5);
                }

                var t = new Tuple<int, string>(i, mCNCError);
                // List.Contains compares tuples by value, so the same number with the same text is
                // stored only once.
                if (!Lib.CNCErrMsgs.Contains(t)) Lib.CNCErrMsgs.Add(t);

                // A positive number raises Error with the text built above. A PLC acknowledgement
                // result of 1 then sets Errors back to None, which raises nothing.
                if (i > 0) Errors = EMachineErr.ControllerError;
                var res = mNCRXComm.SendPLCMsg(QUAROFEN.ESB0.Exception, 0x02, 0x00, 0x00, 0x02, arr);
                if (res == 1) Errors = EMachineErr.None;
            };

            Lib.InitPLCMessages();
        }

        /// <summary>
        /// Reads the number after the leading '%' of the program's first '%' line, so "%123 ABC"
        /// matches "%123" and gives 123. A null line gives 0. A '%' not followed by a digit also
        /// gives 0, because Convert.ToInt16 turns null into 0. Numbers above 32767 throw.
        /// </summary>
        short GetProgNumber(string pgmNumLine)
        {
            if (pgmNumLine == null) return 0;
            string pgmNum = null;
            var match = Regex.Match(pgmNumLine, @"^%[0-9]\d*");
            if (match.Success)
            {
                var grpVal = match.Groups[0].Value;
                pgmNum = grpVal.Split('%')[1].Trim();
            }

            return Convert.ToInt16(pgmNum);
        }

        Layout LoadLayout(string path) => Layout.Load(File.OpenRead(path));

        /// <summary>
        /// Returns null on success and an error text otherwise. The file is downloaded only when
        /// iLoad is set and either no program is running or P field 545 differs from the last
        /// recorded program number. In every case the file is then parsed for segments and its
        /// number stored.
        /// </summary>
        string Load(string ncFile, bool iLoad, bool ignoreErrors = false, string mLyt = "")
        {
            // If a download fails while ignoreErrors is set, this current error text is what comes
            // back.
            var msg = Errors.X();
            if (File.Exists(ncFile))
            {
                try
                {
                    bool lNeedsDownload = false;
                    lNeedsDownload = IsProgramRunning ? !(ReadPField(545) == Lib.NCPgmNumber) : IsProgramRunning == false;

                    if (lNeedsDownload && iLoad)
                    {
                        Console.WriteLine($"{IsProgramRunning} {ReadPField(545)} {Lib.NCPgmNumber}");
                        var result = mNCRXComm.DownloadDIN(ncFile);
                        if (result != ECommResult.Success)
                        {
                            if (!ignoreErrors) msg = EMachineErr.LoadDINError.X();
                            return msg;
                        }

                        // Prg.cfg records the layout path when one is given, and otherwise the
                        // path of a .din/.DIN file. Other files, such as .zyk sub-programs, leave
                        // it unchanged.
                        if (!mLyt.IsBlank())
                            File.WriteAllText(mLoadedPrg, mLyt);
                        else if (ncFile.EndsWith(".din") || ncFile.EndsWith(".DIN"))
                            File.WriteAllText(mLoadedPrg, ncFile);
                    }

                    mLoadedProgram = new DINFile(ncFile, false);
                    SetSegs();

                    var isZyk = Path.GetExtension(ncFile).ToLower() == ".zyk";
                    var ifile = Path.GetFullPath(ncFile);
                    var strs = File.ReadAllLines(ifile);

                    // The number is updated only after the download check, so that check compares
                    // P field 545 with the previously loaded program's number.
                    Lib.NCPgmNumber = GetProgNumber(strs.FirstOrDefault(s => s.StartsWith("%")));

                    //Checksum is sent only for DIN files, not sub-programs (ZYK)
                    if (!iLoad || isZyk) return null;
                    // The load-status packet is 512 bytes long. It holds the program number's
                    // bytes, the 16-byte MD5 of the full path text rather than the file's
                    // contents, and then the ASCII file name, zero-padded or cut to 512. The
                    // acknowledgement result only affects console output.
                    List<byte> lByteList = new List<byte>();
                    var progNumInBytes = BitConverter.GetBytes(Lib.NCPgmNumber);
                    lByteList.AddRange(progNumInBytes);
                    MD5 md5 = MD5.Create();
                    var checkSumBytes = md5.ComputeHash(Encoding.ASCII.GetBytes(ifile));
                    lByteList.AddRange(checkSumBytes);

                    var fileInfo = new FileInfo(ncFile);
                    var lfileName = Encoding.ASCII.GetBytes(fileInfo.Name);
                    Console.WriteLine("Loaded file name: " + Encoding.ASCII.GetString(lfileName));
                    lByteList.AddRange(lfileName);
                    var arr = lByteList.ToArray();
                    if (arr.Length != 512) Array.Resize(ref arr, 512);
                    var ack = SendPLCMsg(QUAROFEN.ESB0.RawDataTransfer, 0xFF, 0x87, 0x0, 512, arr);
                    if (ack == 1)
                    {
                        Console.WriteLine("Checksum: " + BitConverter.ToString(checkSumBytes));
                        Console.WriteLine("Load status sent successfully!");
                    }
                }
                catch (Exception ex)
                {
                    Log.Error(Log.EModule.MachineComm, "Error while downloading " + ncFile + ". Exception: " + ex.Message);
                    return ex.Message;
                }

                return null;
            }

            Log.Error(Log.EModule.MachineComm, "Error while downloading " + ncFile + ". Exception: " + EMachineErr.PgmNotFound.X());

            // Going through the setter raises Error. The returned text is the enum name, not its
            // X() text.
            Errors = EMachineErr.PgmNotFound;
            return Errors.ToString();
        }

        /// <summary>
        /// Downloads each .zyk file under Lib.ZyklenPath and its subfolders through Load. Load
        /// skips the checksum for these files and does not record them in Prg.cfg. A failure while
        /// listing the folder is logged.
        /// </summary>
        void LoadSubPrograms()
        {
            try
            {
                string path = Lib.ZyklenPath;
                if (Directory.Exists(path))
                {
                    foreach (var file in Directory.GetFiles(path, "*.zyk", SearchOption.AllDirectories))
                        Load(file, true);
                }
            }
            catch (Exception ex)
            {
                Log.Error(Log.EModule.MachineComm, "Error while downloading sub-programs. Exception: " + ex.Message);
            }
        }

        /// <summary>
        /// Segments change only when the drawing has at least one; otherwise mSegs keeps the
        /// previous program's segments. mLoadedProgram must already be set.
        /// </summary>
        void SetSegs() { if (mLoadedProgram.Drawing != null && mLoadedProgram.Drawing.SegCount > 0) mSegs = mLoadedProgram.Drawing.Segs.ToList(); }

        #endregion
    }
}

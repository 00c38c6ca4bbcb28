
/*
 * Drives a CNC controller through the QUAROFEN native interface. Init reads a six-entry
 * key-dash-value config, opens the controller and loads firmware inside a timed task, then waits
 * for the controller to answer. When the firmware load was fresh it also loads the
 * machine-constant file, and it finally starts a thread-pool loop that keeps a cyclic index
 * handshake going in dual-ported RAM. Most other calls either read or write numbered parameters
 * through ReadParamArray and WriteParamArray, or read and write bytes and words at fixed offsets
 * in that RAM. Native callbacks arrive in CallbackEx, which turns transfer, error and NC messages
 * into events; error events reach OnNCRXErrorMsg, which files them in the shared Lib lists. The
 * controller and RAM handles are set only in DownLoadFirmware, so every handle-using member
 * depends on Init having reached it, and Disconnect cancels the cyclic loop and closes the handle.
 */
using Flux;

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;

namespace CAMLib
{
    /// <summary>
    /// DataComm implementation for this controller. mCtrlHnd and mDPrHnd stay zero until
    /// DownLoadFirmware runs inside Init.
    /// </summary>
    public class NCRXComm : DataComm
    {
        #region Constants

        // Program number and block number can be undefined in the beginning,
        // and even when DIN file is downloaded to Ncrx programs 
        // "512" and "513" indicates undefined value, which are not tested.

        const ushort PgmNum = 512;
        const ushort BlockNum = 513;
        /// <summary>
        /// Parameter read by GetSpeedOverride, which multiplies the raw value by 100, so a raw 0.8
        /// reads as 80.
        /// </summary>
        const ushort SpeedOverride = 574;

        /// <summary>
        /// Parameter that SetStep writes the jog step size to.
        /// </summary>
        const ushort Step = 673;
        /// <summary>
        /// Base parameter index for per-axis target points. SetTarget adds the EAxis value and
        /// StepAxisPosOrNeg adds its mapped axis offset, so offset 2 writes index 178.
        /// </summary>
        const ushort Target = 176;

        #endregion

        #region Private Members       

        /// <summary>
        /// Held in a field so the delegate passed to OpenControl stays reachable for as long as
        /// this object lives, while the native side may still call it.
        /// </summary>
        private QUAROFEN.CallBack mCallBack;

        /// <summary>
        /// Controller handle.
        /// </summary>
        private nint mCtrlHnd;

        /// <summary>
        /// Dual-Ported RAM handle.
        /// </summary>
        private nint mDPrHnd;

        /// <summary>
        /// Communication with controller.
        /// </summary>
        private CancellationTokenSource mCancellationTokenSource;

        /// <summary>
        /// To reset to 1 if P code JOG OFF.
        /// </summary>
        private short mDprAddr;

        /// <summary>
        /// To be incremeted per 50 ms to inform controller.
        /// </summary>
        private short mCyclicIdx = 0;

        #endregion

        #region Public Properties

        /// <summary>
        /// Incremental step value for jog axis.
        /// </summary>
        public double StepSize { get; set; }

        /// <summary>
        /// Target point. Currently only one value for all axis.
        /// </summary>
        public double TargetPoint { get; set; }

        /// <summary>
        /// Offset between pure y value and the Y for homing. Unit mm.
        /// It is used to translate between the TargetPoint and Y axis specific target point in NH.
        /// </summary>
        public double HomingOffset { get; set; }

        /// <summary>
        /// True if controller connected.
        /// </summary>
        public bool IsPLCConnected { get; private set; }

        /// <summary>
        /// True if QUAROFEN download is invovled. Can be used for progress.
        /// </summary>
        public bool IsResAlreadyDownloaded { get; private set; }

        /// <summary>
        /// In NX! So that G checks Timer and can forward stop it.
        /// </summary>
        public bool IsPgmInPausedState { get; set; }

        #endregion

        #region Public Event

        /// <summary>
        /// Raised from CallbackEx with the message class, an empty string, a dotted
        /// module.task.number id and the message text. Init subscribes OnNCRXErrorMsg to it.
        /// </summary>
        public event Action<int, string, string, string> OnErrorMsg;
        /// <summary>
        /// Carries state text, file name and percent done for file transfers. Init adds a handler
        /// that prints them to the console.
        /// </summary>
        public event Action<string, string, int> OnTransferStateMsg;
        /// <summary>
        /// Carries sb1, sb2, payload length and the trimmed payload of each NC message received by
        /// CallbackEx.
        /// </summary>
        public event Action<byte, byte, byte, byte[]> OnPLCMsg;
        /// <summary>
        /// Init raises this once with empty text and -1 before it adds its own console printer, so
        /// only handlers attached earlier see that call.
        /// </summary>
        public event Action<string, int> OnStateMsg;

        #endregion


        #region Public Functions        

        /// <summary>
        /// Stop communiction with controller.
        /// </summary>
        public override void Disconnect()
        {
            // Without a token source, Init never started the cyclic loop, and the method returns
            // without closing the controller handle.
            if (mCancellationTokenSource == null)
                return;
            // Cancelling ends CheckCyclicData at its next token check, whether it is in the outer
            // loop or waiting for the echo.
            mCancellationTokenSource.Cancel();
            mCancellationTokenSource.Dispose();
            QUAROFEN.CloseControl(mCtrlHnd);
        }

        /// <summary>
        /// Download DIN file.
        /// </summary>
        public override ECommResult DownloadDIN(string fileName)
        {
            int iRetVal;
            var fileTitle = Path.GetFileNameWithoutExtension(fileName);

            // To fix QUAROFEN.SendFileBlocked when file title contains chinese
            if (!fileTitle.All(c => c >= 32 && c <= 126))
            {
                // Only the file title is replaced, by a timestamp of month, day, year, hours,
                // minutes, seconds and milliseconds; folder and extension stay. The copy is sent
                // and then deleted.
                var newName = fileName.Replace(fileTitle, DateTime.Now.ToString("MMddyyyy HHmmssfff"));
                File.Copy(fileName, newName);
                iRetVal = QUAROFEN.SendFileBlocked(mCtrlHnd, newName, "", 1);
                File.Delete(newName);
            }
            else
                iRetVal = QUAROFEN.SendFileBlocked(mCtrlHnd, fileName, "", 1);

            // A fresh download (0) and an already-present one (-1) both get the program number
            // written.
            if (iRetVal == 0 || iRetVal == -1)
            {
                // The program number is read from the original file, since any renamed copy is
                // already deleted.
                var lines = File.ReadAllLines(fileName);
                var pgLine = lines.FirstOrDefault(s => s.StartsWith("%"));
                var pgNo = GetProgNumber(pgLine);
                // Writes the number from the first line that starts with '%' into PgmNum and 0
                // into BlockNum. With no such line, GetProgNumber yields 0.
                var bRet = QUAROFEN.WriteParamArray(mCtrlHnd, new ushort[] { PgmNum, BlockNum }, [pgNo, 0]);
                #region ICC URP
                Log.Info(Log.EModule.MachineComm, "DIN file: " + fileName + " successfully downloaded");
                #endregion
                // A failed parameter write turns the result into InCorrect even though the file
                // transfer itself returned 0 or -1.
                if (!bRet)
                {
                    #region ICC URP
                    Log.Error(Log.EModule.MachineComm, "Incorrect DIN file: " + fileName);
                    #endregion
                    return ECommResult.InCorrect;

                }
            }

            // Maps return codes: -1 gives AlreadyDownloaded, 0 gives Success, and any other value
            // gives InCorrect.
            switch (iRetVal)
            {
                case -1: return ECommResult.AlreadyDownloaded;
                case 0: return ECommResult.Success;
                default: return ECommResult.InCorrect;
            }
        }

        /// <summary>
        /// Load machine constant file onto controller.
        /// </summary>
        /// <param name="filename">Fully qualified path of the file to download.</param>
        /// <returns>Comm result status</returns>
        public override ECommResult DownloadMachineConstant(string filename)
        {
            // Uses the same return-code mapping as DownloadDIN. Init calls it only right after a
            // fresh firmware load.
            int iRetVal = QUAROFEN.SendFileBlocked(mCtrlHnd, filename, "", 7);

            switch (iRetVal)
            {
                case -1: return ECommResult.AlreadyDownloaded;
                case 0: return ECommResult.Success;
                default: return ECommResult.InCorrect;
            }
        }

        /// <summary>
        /// Get SOffsets from machine. SD Card.
        /// </summary>
        /// <param name="filename">Output file name.</param>
        public override ECommResult ReceiveWSKFile(string filename)
        {
            // Uses the same mode number 4 that LoadSOffsets sends with. GetFirmareInfo calls this
            // with Lib.SOffsetPath.
            int iRetVal = QUAROFEN.ReceiveFileBlocked(mCtrlHnd, filename, 4);

            switch (iRetVal)
            {
                case -1: return ECommResult.AlreadyDownloaded;
                case 0: return ECommResult.Success;
                default: return ECommResult.InCorrect;
            }
        }

        /// <summary>
        /// Get axis position. Position choose from MCS PV, MCS target,
        /// WCS PV, WCS target, value defined by user on controller..
        /// </summary>
        public override double GetAxisPos(ushort id)
        {
            // A failed read gives NaN instead of an exception. The ! only silences the nullable
            // warning, so the null check still runs.
            var val = QUAROFEN.ReadParamArray(mCtrlHnd, new[] { id })!;
            return val == null ? double.NaN : val[0];
        }

        /// <summary>
        /// Get current line number of controller.
        /// </summary>
        public override int GetCurrentLineNumber()
        {
            // Returns -1 when the parameter cannot be read.
            var val = QUAROFEN.ReadParamArray(mCtrlHnd, [534])!; //ControllerLineNumber = 534
            return val == null ? -1 : (int)val[0];
        }

        public override EControllerStatus GetControllerStatus(ushort id = 556)
        {
            var val = QUAROFEN.ReadParamArray(mCtrlHnd, new[] { id })!;
            // An unreadable status reports Demo. Any other raw value is cast to the enum through
            // Enum.ToObject, even when it names no defined member.
            return val == null ? EControllerStatus.Demo : (EControllerStatus)Enum.ToObject(typeof(EControllerStatus), (int)val[0]);
        }

        public override double GetCurrentBlockLie(ushort id = 566)
        {
            var val = QUAROFEN.ReadParamArray(mCtrlHnd, new[] { id })!;
            // Returns -1 when the parameter cannot be read, otherwise the raw double.
            return val == null ? -1 : val[0];
        }

        public override byte GetDprByte(short addr)
        {
            // Reads at a byte offset from the mapped RAM base, with no range check, so addr must
            // lie inside the block.
            return Marshal.ReadByte(mDPrHnd, addr);
        }

        public override double GetDprDouble(short addr)
        {
            // The eight bytes are reinterpreted bit for bit as an IEEE double, not converted
            // numerically.
            return BitConverter.Int64BitsToDouble(Marshal.ReadInt64(mDPrHnd, addr));
        }

        public override short GetDprWord(short addr)
        {
            // Reads a 16-bit value at the offset, the same width SetDprWord writes.
            return Marshal.ReadInt16(mDPrHnd, addr);
        }

        public override int GetGeometryCounter(ushort id = 565)
        {
            var val = QUAROFEN.ReadParamArray(mCtrlHnd, new[] { id })!;
            // Returns -1 when unreadable, otherwise the raw value truncated to int.
            return val == null ? -1 : (int)val[0];
        }

        public override int GetProgramNumber()
        {
            var val = QUAROFEN.ReadParamArray(mCtrlHnd, new[] { (ushort)528 })!;
            // Returns -1 when unreadable, otherwise the raw value truncated to int.
            return val == null ? -1 : (int)val[0];
        }

        public override string GetProgramStatus()
        {
            // The three line counters are read separately, and any unreadable one is shown as 0.
            var bufLineVal = QUAROFEN.ReadParamArray(mCtrlHnd, new ushort[] { 545 })!;
            double lBufferingLineVal = bufLineVal == null ? 0 : bufLineVal[0];

            // The DPR byte at 0xE80 picks the parameter for the N value: 8 selects 521, and
            // anything else selects 546.
            var cLineVal = QUAROFEN.ReadParamArray(mCtrlHnd,
                GetDprByte(0xE80) == 8 ? new ushort[] { 521 } : new ushort[] { 546 }
            )!;
            double cLine = cLineVal == null ? 0 : cLineVal[0];

            var exLineVal = QUAROFEN.ReadParamArray(mCtrlHnd, new ushort[] { 547 })!;
            double exLine = exLineVal == null ? 0 : exLineVal[0];

            return $"{Extension.X(EMsg.Override)} % {Math.Round(GetSpeedOverride())} " +
                                $"  {Extension.X(EMsg.Prog)} %{lBufferingLineVal} N{cLine}/{exLine}";
        }

        public override double GetSpeedOverride()
        {
            var val = QUAROFEN.ReadParamArray(mCtrlHnd, new[] { SpeedOverride })!;
            // Returns -1 when unreadable, otherwise raw times 100. SetSpeedOverride uses a
            // different scale: 80 is written there as 800.
            return val == null ? -1 : val[0] * 100;
        }

        public override EMachineErr Init()
        {
            // Each Init call adds these three handlers again.
            OnStateMsg?.Invoke("", -1);
            OnTransferStateMsg += (a, b, i) => Console.WriteLine($"{a}, {b}, {i}"); //Do not delete the lines
            OnStateMsg += (a, i) => Console.WriteLine($"{a}, {i}");
            OnErrorMsg += OnNCRXErrorMsg;

            try
            {
                var assembly = System.Reflection.Assembly.GetEntryAssembly();
                // Six slots in file order: CNC name, controller IP, resource file, program file,
                // machine-constant file and timeout seconds. Values are taken by position, so the
                // key text before the dash is ignored.
                var cfgLines = new string[6];
                var fileName = Path.GetFullPath(Path.Combine(Lib.ProgramDataPath, @"" + "Controller.config"));
                if (File.Exists(fileName))
                {
                    var lines = File.ReadAllLines(fileName);
                    int i = 0;
                    foreach (var line in lines)
                    {
                        // Each line is taken as key-dash-value, and only the text after the first
                        // dash is kept. A file with more than six lines overflows cfgLines, and a
                        // non-blank line without a dash throws. Both fall to the generic catch and
                        // give ControllerInitError.
                        if (CAMLibLangUtils.IsBlank(line)) continue;
                        var array = line.Split('-', 2);
                        cfgLines[i] = array[1];
                        i++;
                    }
                }
                else
                {
                    // A missing config gets a template with empty values. cfgLines stays all null
                    // on this path, so Path.Combine below throws and Init ends as
                    // ControllerInitError until the file is filled in.
                    var config = new StringBuilder();
                    config.AppendLine("CNCName-");
                    config.AppendLine("ControllerIP-");
                    config.AppendLine("ResName-");
                    config.AppendLine("PrgName-");
                    config.AppendLine("MachineConstant-");
                    config.AppendLine("TimeOutInSeconds-");
                    File.AppendAllText(fileName, config.ToString());
                }

                string cncName = cfgLines[0], controllerIP = cfgLines[1], resName = cfgLines[2],
                    prgName = cfgLines[3], mkName = cfgLines[4], time = cfgLines[5];
                // Lib.CNCName is set before PreCheck because PreCheck reads the name from there.
                cncName = Lib.CNCName = cfgLines[0];
                PreCheck();
                controllerIP = Lib.ControllerIP = cfgLines[1];
                // Resource, program and MK names are taken relative to Lib.ProgramDataPath. A
                // rooted name stays as it is, because Path.Combine keeps a rooted second part.
                resName = cfgLines[2] = Path.Combine(Lib.ProgramDataPath, cfgLines[2]);
                prgName = cfgLines[3] = Path.Combine(Lib.ProgramDataPath, cfgLines[3]);
                mkName = Lib.MKFileName = cfgLines[4] = Path.Combine(Lib.ProgramDataPath, cfgLines[4]);                

                var lTime = time;
                // A blank timeout means 30000 ms, and "10" gives 10000 ms. Non-numeric text throws
                // FormatException, which ends as ControllerConfigFormatError. The same limit
                // serves each download wait and the readiness wait.
                int lMilliseconds = CAMLibLangUtils.IsBlank(lTime) ? 30000 : Convert.ToInt32(lTime) * 1000;
                IsPLCConnected = false;                

                // The IP is checked only for being blank here; it is stored in Lib but not passed
                // to the controller in this method.
                if (CAMLibLangUtils.IsBlank(controllerIP))
                {
                    Log.Error(Log.EModule.MachineComm, Extension.X(EMachineErr.ControllerIPNotConfigured));
                    return EMachineErr.ControllerIPNotConfigured;
                }

                // All three resource files must exist before anything is sent to the controller.
                if (!File.Exists(resName) || !File.Exists(prgName) || !File.Exists(mkName))
                {
                    Log.Error(Log.EModule.MachineComm, Extension.X(EMachineErr.ControllerResourcesError));
                    return EMachineErr.ControllerResourcesError;
                }

                // Both variables are written by the download task itself. The result checked after
                // the wait is res.
                var res = ECommResult.InCorrect;
                var res2 = ECommResult.InCorrect;
                // The task is created unstarted so its timeout source is made right after Start.
                // Its 0, -1 or -2 return value is not read; only the captured res is.
                Task<int> lTask = new Task<int>(() =>
                {
                    #region ICC URP
                    Log.Info(Log.EModule.MachineComm, "Entering firmware download");
                    #endregion
                    Console.WriteLine("Entering download");
                    res = res2 = DownLoadFirmware(cncName, resName, prgName);
                    // The flag records that the firmware was already present, so callers can tell
                    // no full download took place.
                    IsResAlreadyDownloaded = res == ECommResult.AlreadyDownloaded;
                    #region ICC URP
                    Log.Info(Log.EModule.MachineComm, "Exiting firmware download");
                    #endregion
                    Console.WriteLine("Exiting download");
                    if (res == ECommResult.Success)
                    {
                        #region ICC URP
                        Log.Info(Log.EModule.MachineComm, "Firmware successfully downloaded");
                        #endregion
                        return 0;
                    }
                    else if (res == ECommResult.AlreadyDownloaded)
                    {
                        #region ICC URP
                        Log.Info(Log.EModule.MachineComm, "Firmware already downloaded");
                        #endregion
                        return -1;
                    }
                    else return -2;
                });

                try
                {
                    lTask.Start();
                    CancellationTokenSource lTimeOutSrc = new CancellationTokenSource(lMilliseconds);
                    // If the timeout fires first, Wait throws OperationCanceledException, which
                    // becomes DownloadFirmareError. A failure inside the task surfaces as
                    // AggregateException and reaches the general catch.
                    lTask.Wait(lTimeOutSrc.Token);
                    if (!lTimeOutSrc.IsCancellationRequested)
                        res = res2;
                }
                catch (OperationCanceledException)
                {
                    #region ICC URP
                    Log.Error(Log.EModule.MachineComm, "Timed out while downloading firmware");
                    #endregion
                    Console.WriteLine("Timed out while downloading firmware");
                    return EMachineErr.DownloadFirmareError;
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex.StackTrace);
                    if (ex.InnerException != null)
                        Console.WriteLine(ex.InnerException.StackTrace);
                    Console.WriteLine("Error while downloading firmware");
                    #region ICC URP
                    Log.Error(Log.EModule.MachineComm, Extension.X(EMachineErr.DownloadFirmareError));
                    #endregion
                    return EMachineErr.DownloadFirmareError;
                }
                
                // A second window of the same length starts here for the readiness wait.
                var stopWatch = new Stopwatch();
                stopWatch.Start();

                Console.WriteLine("Waiting for controller to be ready");
                #region ICC URP
                Log.Info(Log.EModule.MachineComm, "Waiting for controller to be ready");
                #endregion
                IsPLCConnected = false;
                try
                {
                    // Writes index 1 before waiting. On the already-downloaded path the loop below
                    // waits for the controller to echo 1 at 0xDE6.
                    SetDprWord(0xef6, 1); //CyclicDataAdr.IDX=0xef6
                    // With firmware already present, the echo word is polled every 100 ms. After a
                    // fresh load, the loop instead waits for CallbackEx to set IsPLCConnected on
                    // an NC message with sb1 equal to 7.
                    if (res == ECommResult.AlreadyDownloaded)
                    {
                        short cIdx;
                        do
                        {
                            // Leaves the loop once connected or once the window has elapsed. Which
                            // of the two happened is decided by IsPLCConnected after the loop.
                            if (IsPLCConnected || stopWatch.ElapsedMilliseconds >= lMilliseconds)
                            {
                                break;
                            }

                            cIdx = GetDprWord(0xDE6);//CyclicDataAdr.CONTROLLER_IDX=0xDE6
                            IsPLCConnected = cIdx == 1;
                            Thread.Sleep(100);
                            Console.Write(".");
                        } while (cIdx != 1);
                    }
                    else
                    {
                        while (!IsPLCConnected)
                        {
                            if (stopWatch.ElapsedMilliseconds >= lMilliseconds)
                            {
                                break;
                            }
                            Thread.Sleep(100);
                            Console.Write(".");
                        }
                    }
                }
                catch
                {
                    // Any failure during the wait is swallowed after a one-second pause, and
                    // IsPLCConnected alone then decides the outcome.
                    Thread.Sleep(1000);
                    Console.WriteLine("*");
                }

                stopWatch.Stop();
                if (IsPLCConnected)
                {
                    Console.WriteLine("\r\nController is ready");
                    #region ICC URP
                    Log.Info(Log.EModule.MachineComm, "Controller is ready");
                    #endregion
                    // Besides the firmware version, this also pulls the S offset file into
                    // Lib.SOffsetPath.
                    GetFirmareInfo();
                }
                else
                {
                    Console.WriteLine("Not able to connect to controller");
                    #region ICC URP
                    Log.Error(Log.EModule.MachineComm, Extension.X(EMachineErr.ControllerInitError));
                    #endregion
                    return EMachineErr.ControllerInitError;
                }

                // The handshake continues at 2, because 1 was already written during the readiness
                // wait. CheckCyclicData writes the current index before it increments.
                mCyclicIdx = 1;
                mCyclicIdx++;

                // The MK file is sent only after a fresh firmware load, using the same timed-task
                // pattern. Firmware that was already present skips it, and any other result fails
                // with DownloadMKError.
                if (res == ECommResult.Success && File.Exists(mkName))
                {
                    lTask = new Task<int>(() =>
                    {
                        Console.WriteLine("Entering download");
                        #region ICC URP
                        Log.Info(Log.EModule.MachineComm, "Entering MK file download");
                        #endregion
                        res = res2 = DownloadMachineConstant(mkName);
                        #region ICC URP
                        Log.Info(Log.EModule.MachineComm, "Exiting MK file download");
                        #endregion
                        Console.WriteLine("Exiting download");
                        if (res == ECommResult.Success)
                        {
                            #region ICC URP
                            Log.Info(Log.EModule.MachineComm, "MK successfully downloaded");
                            #endregion
                            return 0;
                        }
                        else if (res == ECommResult.AlreadyDownloaded)
                        {
                            #region ICC URP
                            Log.Info(Log.EModule.MachineComm, "MK already downloaded");
                            #endregion
                            return -1;
                        }
                        else return -2;
                    });

                    try
                    {
                        lTask.Start();
                        CancellationTokenSource lTimeOutSrc = new CancellationTokenSource(lMilliseconds);
                        lTask.Wait(lTimeOutSrc.Token);
                        if (!lTimeOutSrc.IsCancellationRequested)
                            res = res2;                        
                    }
                    catch (OperationCanceledException)
                    {
                        #region ICC URP
                        Log.Error(Log.EModule.MachineComm, "Timed out while downloading MK file");
                        #endregion
                        Console.WriteLine("Timed out while downloading MK file");
                        return EMachineErr.DownloadMKError;
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine(ex.StackTrace);
                        if (ex.InnerException != null)
                            Console.WriteLine(ex.InnerException.StackTrace);
                        #region ICC URP
                        Log.Error(Log.EModule.MachineComm, Extension.X(EMachineErr.DownloadMKError));
                        #endregion
                        Console.WriteLine("Error while downloading MK file");
                        return EMachineErr.DownloadMKError;
                    }
                }
                else if (res != ECommResult.AlreadyDownloaded)
                {
                    #region ICC URP
                    Log.Error(Log.EModule.MachineComm, Extension.X(EMachineErr.DownloadMKError));
                    #endregion
                    return EMachineErr.DownloadMKError;
                }

                // The cyclic loop runs on the thread pool with the token that Disconnect cancels.
                if (IsPLCConnected)
                {
                    mCancellationTokenSource = new CancellationTokenSource();
                    ThreadPool.QueueUserWorkItem(new WaitCallback(CheckCyclicData), mCancellationTokenSource.Token);
                }

                return EMachineErr.None;

            }
            catch (FormatException)
            {
                #region ICC URP
                // FormatException comes from a non-numeric timeout or from a CNC name with no
                // digits in PreCheck.
                Log.Error(Log.EModule.MachineComm, Extension.X(EMachineErr.ControllerConfigFormatError));
                #endregion
                return EMachineErr.ControllerConfigFormatError;
            }
            catch (Exception)
            {
                #region ICC URP
                Log.Error(Log.EModule.MachineComm, Extension.X(EMachineErr.ControllerInitError));
                #endregion
                return EMachineErr.ControllerInitError;
            }
        }

        /// <summary>
        /// Jogs to target pts.
        /// Convert ui axis id to id defined in controller.
        /// </summary>
        /// <param name="id">Axis id.</param>
        public override void JogToTargetPt(ushort id, bool iHome = false)
        {
            // Home mode writes code 102. Otherwise TargetPoint goes into the axis target parameter
            // and code 110 is written. Both go through the same axis id mapping.
            if (iHome)
                StepAxisPosOrNeg(id, true, false, false, true);
            else
                StepAxisPosOrNeg(id, true, false, true, false);
        }

        /// <summary>
        /// Load KOR file.
        /// </summary>
        public override string LoadKOR(string korFile)
        {
            int iRetVal = QUAROFEN.SendFileBlocked(mCtrlHnd, korFile, "", 5);
            // Null means success. Any non-zero return gives the LoadKORError text.
            return iRetVal == 0 ? null : Extension.X(EMachineErr.LoadKORError);
        }

        /// <summary>
        /// Load S offsets. Force a cycle after conpensation file downloaded. Cannot use SetRS.
        /// File path is needed, like "C:\small.wsk".
        /// </summary>
        public override string LoadSOffsets(string soffsetFile)
        {
            int iRetVal = QUAROFEN.SendFileBlocked(mCtrlHnd, soffsetFile, "", 4);
            // Null means success. Any non-zero return gives the LoadSOffsetError text.
            return iRetVal == 0 ? null : Extension.X(EMachineErr.LoadSOffsetError);
        }

        /// <summary>
        /// RCS run. ADR Cable with pin 53.
        /// </summary>
        public override void Run(bool iPressed = false)
        {
            // Writes 1 for pressed and 0 for released to the byte at 0xE30. Every call then blocks
            // 500 ms, whichever value was written.
            if (iPressed)
                SetDprByte(0xE30, 0x01);
            else
                SetDprByte(0xE30, 0x00);
            //Set to 0 for resume
            Thread.Sleep(500);
        }

        public override ECommResult SetDprByte(short addr, byte val)
        {
            // Always reports Success. The write goes straight to the RAM base plus offset, with no
            // range check.
            Marshal.WriteByte(mDPrHnd, addr, val);
            return ECommResult.Success;
        }

        public override ECommResult SetDprDouble(short addr, double val)
        {
            // Stores the double's raw bits as eight bytes, the layout GetDprDouble reads back.
            Marshal.WriteInt64(mDPrHnd, addr, BitConverter.DoubleToInt64Bits(val));
            return ECommResult.Success;
        }

        public override ECommResult SetDprWord(short addr, short val)
        {
            // Always reports Success. The 16-bit write is the counterpart of GetDprWord.
            Marshal.WriteInt16(mDPrHnd, addr, val);
            return ECommResult.Success;
        }

        /// <summary>
        /// Set machine operationmode.
        /// </summary>
        /// <param name="mode">0 for Jog mode and 1 for Auto mode.</param>
        public override void SetOperationMode(int mode) => SetDprByte(0xE60, (byte)mode);

        /// <summary>
        /// Set the percentage of speed override. Max 100.
        /// </summary>
        public override void SetSpeedOverride(double value)
        {
            // Negative values are clamped to 0, and values over 100 are not capped here. The word
            // holds tenths, so 75.5 is written as 755.
            if (value < 0)
                value = 0;
            SetDprWord(0xE48, (short)(value * 10));
        }

        /// <summary>
        /// Sets step size for individual axis. No difference for trans and rotary.
        /// Max one decimal.
        /// </summary>
        /// <param name="value">Step size user prefers.</param>
        public override bool SetStep(double value)
        {
            bool iRetVal = QUAROFEN.WriteParamArray(mCtrlHnd, new[] { Step }, new[] { value });
            // StepSize changes only when the controller accepted the write.
            if (iRetVal)
                StepSize = value;
            return iRetVal;
        }

        /// <summary>
        /// Set target point. Unit in mm not controller unit.
        /// </summary>
        public override bool SetTarget(EAxis a, double value)
        {
            // The index is Target plus the EAxis value. TargetPoint keeps only the last value
            // written, whichever axis it was for.
            bool iRetVal = QUAROFEN.WriteParamArray(mCtrlHnd, new[] { (ushort)(Target + (int)a) }, [value]);
            if (iRetVal)
                TargetPoint = value;
            return iRetVal;
        }

        /// <summary>
        /// Modal jog negative direction.
        /// </summary>
        public override void StartJogAxisNegative(ushort id) => StepAxisPosOrNeg(id, false, true);

        /// <summary>
        /// Modal jog positive direction.
        /// </summary>
        public override void StartJogAxisPositive(ushort id) => StepAxisPosOrNeg(id, iModal: true);

        /// <summary>
        /// Single step: code -104, written to the mapped axis jog flag.
        /// </summary>
        public override void StepAxisNegative(ushort id) => StepAxisPosOrNeg(id, false);

        /// <summary>
        /// Single step: code 104, written to the mapped axis jog flag.
        /// </summary>
        public override void StepAxisPositive(ushort id) => StepAxisPosOrNeg(id);

        /// <summary>
        /// Stop axes independently.
        /// </summary>
        public override void StopAxis()
        {
            // mDprAddr is 0 until some jog has run. A flag already at 0 is left alone, so only a
            // non-zero jog flag is cleared.
            if (GetDprByte(mDprAddr) == 0 || mDprAddr == 0)
                return;
            SetDprByte(mDprAddr, 0);
        }

        /// <summary>
        /// Stop program. ADR Cable with pin 37.
        /// </summary>
        public override void StopProgram(bool iPressed = false)
        {
            // Writes 1 for pressed and 0 for released to the byte at 0xE13.
            if (iPressed)
                SetDprByte(0xE13, 0x01);
            else
                SetDprByte(0xE13, 0x00);
        }

        public override void WritePFields(ushort[] indices, double[] values)
        {
            // The bool result of the write is discarded, so a failed write goes unreported.
            QUAROFEN.WriteParamArray(mCtrlHnd, indices, values);
        }

        public override double ReadPField(ushort id)
        {
            var val = QUAROFEN.ReadParamArray(mCtrlHnd, [id])!;
            // Returns NaN when the read fails.
            return val == null ? double.NaN : val[0];
        }

        public override double[] ReadPFields(ushort[] indices)
        {
            var vals = QUAROFEN.ReadParamArray(mCtrlHnd, indices)!;
            // A failed read gives a zero-filled array of the requested length instead of null.
            return vals == null ? new double[indices.Length] : vals;
        }

        /// <summary>
        /// Version for different machines.
        /// NCInfo.txt
        /// </summary>        
        public string GetFirmareInfo()
        {
            // The old file is removed first, so the read below only sees a file that this receive
            // wrote.
            var fileName = Path.Combine(Lib.ProgramDataPath, "NCInfo.txt");
            if (File.Exists(fileName))
                File.Delete(fileName);
            string lLine = "";
            int iRetVal = QUAROFEN.ReceiveFileBlocked(mCtrlHnd, fileName, 20);
            if (iRetVal == 0)
            {
                var versionInfoLine = File.ReadAllLines(fileName).FirstOrDefault(x => x.StartsWith("firmware_version="));
                if (versionInfoLine != null)
                {
                    // The version is the text after the first '=' and before any second '='.
                    var versionLine = versionInfoLine.Split('=')[1];
                    Lib.FirmwareVersion = versionLine;

                    // "V3.2" parses as 3.2 and counts as latest, while "V3.15" does not. A line
                    // without a V-number leaves IsLatestFirmware unchanged.
                    var r = Regex.Match(versionLine, @"(V)\d+(\.\d+)?");
                    if (r.Success)
                        Lib.IsLatestFirmware = r.Value.Trim('V').ToDouble() > 3.15;
                }
            }
            // The file is deleted whether or not the receive succeeded.
            File.Delete(fileName);

            ReceiveWSKFile(Lib.SOffsetPath);

            // Returns an empty string in every case; the version itself goes to
            // Lib.FirmwareVersion.
            return lLine;
        }

        /// <summary>
        /// Gives one result per input field, in order. Blank or non-numeric fields give -1.
        /// </summary>
        public List<double> GetMachineInfo(List<string> pFields)
        {
            List<double> lvals = new List<double>();
            foreach (var field in pFields)
            {
                if (field == "")
                    lvals.Add(-1);
                else
                {
                    ushort index;
                    if (!ushort.TryParse(field, out index))
                        lvals.Add(-1);
                    else
                    {
                        var vals = QUAROFEN.ReadParamArray(mCtrlHnd, [index])!;
                        // For field 555, while the status is Run and not paused, the value is
                        // scaled by 60000, so 0.5 gives 30000. Otherwise three other parameters
                        // are tried.
                        if (field == "555") //remaining time
                        {
                            if (GetControllerStatus() == EControllerStatus.Run && !IsPgmInPausedState)
                            {
                                lvals.Add(vals == null ? -1 : vals[0] * 60000);
                            }
                            else
                            {
                                // Takes the first of the three that reaches its threshold (5, 5,
                                // 2). For example, [3, 7, 1] gives 7, [3, 2, 4] gives 4, and [3,
                                // 2, 1] falls back to 3.
                                vals = QUAROFEN.ReadParamArray(mCtrlHnd, [62100, 62101, 62102])!;
                                if (vals == null)
                                    lvals.Add(-1);
                                else
                                {
                                    if (vals[0] >= 5)
                                        lvals.Add(vals[0]);
                                    else
                                    {
                                        if (vals[1] >= 5)
                                            lvals.Add(vals[1]);
                                        else
                                        {
                                            if (vals[2] >= 2)
                                                lvals.Add(vals[2]);
                                            else
                                                lvals.Add(vals[0]);
                                        }
                                    }
                                }
                            }
                        }
                        else
                            lvals.Add(vals == null ? -1 : vals[0]);
                    }
                }
            }
            return lvals;
        }

        /// <summary>
        /// Expects b in the form module.task.number, the shape CallbackEx builds. An empty b or
        /// class 0 goes straight to Log.NCError.
        /// </summary>
        public void OnNCRXErrorMsg(int i, string a, string b, string c)
        {
            var lMsg = $"{i}, {a}, {b}, {c}";
            Log.Error(Log.EModule.MachineComm, lMsg);
            Console.WriteLine(lMsg);
            if (string.IsNullOrEmpty(b) || i == 0)
            {
                Log.NCError(i, a, c);
            }
            else
            {
                byte[] arr = new byte[2];
                // A b with fewer than three dot-separated parts throws IndexOutOfRangeException
                // here.
                var arr2 = b.Split('.');
                string task = arr2[1];
                string errNum = arr2[2];
                arr[0] = Encoding.ASCII.GetBytes(task)[0];
                arr[1] = BitConverter.GetBytes(i)[0];

                string lErrNum;
                // Known messages are matched on module, task and number. A match adds its fourth
                // field to the id and is logged with its third and fourth fields.
                var lTuple = Lib.CNCDefinedErrMsgs.FirstOrDefault(x => x.Item1 == arr2[0] && x.Item2 == task && x.Item3 == errNum);
                if (lTuple != null)
                    lErrNum = $"{lTuple.Item1}.{lTuple.Item2}.{lTuple.Item3}.{lTuple.Item4}";
                else
                    lErrNum = $"{arr2[0]}.{task}.{errNum}";

                if (lTuple != null)
                    Log.NCError(i, lTuple.Item3, lTuple.Item4);

                // Extra text c is appended when the id does not already contain it, followed by
                // the match's fifth field, or by nothing when there is no match.
                if (!CAMLibLangUtils.IsBlank(c) && !lErrNum.Contains(c))
                    lErrNum = lErrNum + " " + c + ". " + lTuple?.Item5;

                var lErrInfo = new Tuple<int, string>(i, lErrNum);
                // Tuple compares by value, so the same class and id text is recorded only once.
                if (!Lib.CNCErrMsgs.Contains(lErrInfo))
                    Lib.CNCErrMsgs.Add(lErrInfo);
            }
        }
        #endregion

        #region Private Functions

        /// <summary>
        /// Callback function registered when controller was inited.
        /// </summary>
        private void CallbackEx(uint type, long param, IntPtr ctx)
        {
            // param carries a native pointer to the message data for the callback type.
            IntPtr ptr = new IntPtr(param);
            switch ((QUAROFEN.ECodes)(int)type)
            {
                case QUAROFEN.ECodes.VK_MMI_DOWNLOAD_STATE:
                case QUAROFEN.ECodes.VK_MMI_DOWNLOAD_PART:
                case QUAROFEN.ECodes.VK_MMI_DOWNLOAD_COMPLETE:
                case QUAROFEN.ECodes.VK_MMI_DOWNLOAD_ERROR:
                case QUAROFEN.ECodes.VK_MMI_TRANSFER_STATE:
                case QUAROFEN.ECodes.VK_MMI_TRANSFER_OK:
                case QUAROFEN.ECodes.VK_MMI_TRANSFER_ERROR:
                case QUAROFEN.ECodes.VK_MMI_TRANSFER_BREAK:
                    int transferType = QUAROFEN.GetTransferType(ptr);
                    QUAROFEN.GetTransferState(ptr, out QUAROFEN.TrasferState transferState);
                    // The percent divides the position by a size built from its high and low
                    // 16-bit parts. High 1 and low 0 give 65536, so position 32768 reports 50.
                    OnTransferStateMsg?.Invoke(transferState.StateInfo, transferState.Name, (int)((double)transferState.FilePosition / ((transferState.FileSizeHigh << 16) | transferState.FileSizeLow) * 100));
                    break;

                case QUAROFEN.ECodes.VK_MMI_ERROR_MSG:
                    var msg = Marshal.PtrToStructure<QUAROFEN.MSG_TR>(ptr);
                    var insid = QUAROFEN.MsgData.FromBytes(msg.Message, msg.len_us);
                    // Module 0 maps to 1 and any other module to 2. This forms the first part of
                    // the dotted id that OnNCRXErrorMsg splits.
                    var id = msg.modul_uc == 0 ? 1 : 2;
                    // The event is raised on the thread pool, so its handlers run outside the
                    // native callback thread.
                    Task.Run(() => // https://stackoverflow.com/questions/484233/how-to-avoid-deadlocks-with-async-await
                    {
                        OnErrorMsg?.Invoke((int)insid.klasse_uc, "", $"{id}.{insid.task_uc}.{insid.nummer_s}", insid.Format);
                    });
                    break;

                case QUAROFEN.ECodes.VK_MMI_NCMSG_RECEIVED:
                    msg = Marshal.PtrToStructure<QUAROFEN.MSG_TR>(ptr);
                    // The payload is trimmed to len_us bytes before it is handed out.
                    byte[] response = new byte[msg.len_us];
                    Array.Copy(msg.Message, 0, response, 0, msg.len_us);
                    // sb1 equal to 7 is the signal Init's fresh-load wait watches for.
                    if (msg.sb1_uc == 7)
                        IsPLCConnected = true;
                    Task.Run(() => // https://stackoverflow.com/questions/484233/how-to-avoid-deadlocks-with-async-await
                    {
                        OnPLCMsg?.Invoke(msg.sb1_uc, msg.sb2_uc, (byte)msg.len_us, response);
                    });
                    break;

                default:
                    break;
            }

            // Every callback code except 1220 is printed to the console.
            if (type != 1220u)
                Console.WriteLine((QUAROFEN.ECodes)type);

        }

        /// <summary>
        /// Callback function. Periodically update next idx.
        /// Application hangs if these outputs are open.
        /// </summary>
        private void CheckCyclicData(object obj)
        {
            // The token arrives as the ThreadPool state object.
            CancellationToken token = (CancellationToken)obj;
            while (true)
            {
                if (token.IsCancellationRequested)
                    return;

                // Writes the current index, then polls every 10 ms until the controller echoes it
                // at 0xDE6. Cancellation breaks the poll, and the outer check then returns.
                SetDprWord(0xef6, //CyclicDataAdr.IDX=0xef6
                    mCyclicIdx);

                short val = GetDprWord(0xDE6);//CyclicDataAdr.CONTROLLER_IDX=0xDE6
                while (val != mCyclicIdx)
                {
                    if (token.IsCancellationRequested)
                    {
                        break;
                    }

                    val = GetDprWord(0xDE6);//CyclicDataAdr.CONTROLLER_IDX=0xDE6
                    Thread.Sleep(10);
                }
                // The next round uses the following index after a 50 ms pause.
                mCyclicIdx++;
                Thread.Sleep(50);
            }
        }

        /// <summary>
        /// Download firmware to controller. Can only be called at the beginning.
        /// </summary>
        private ECommResult DownLoadFirmware(string cncName, string fwFileName, string pgmFileName)
        {
            // Writes a two-line list pairing tnc with the firmware file and ncr with the program
            // file, both as full paths. LoadFirmwareBlocked reads that list.
            var fileName = Path.Combine(Lib.ProgramDataPath, "download.cfg");
            using (var sw = new StreamWriter(fileName))
            {
                sw.WriteLine("tnc; " + new FileInfo(fwFileName).FullName + ";");
                sw.WriteLine("ncr; " + new FileInfo(pgmFileName).FullName + ";");
            }

            // Opening the control registers CallbackEx, so callbacks can start arriving during the
            // firmware load.
            mCallBack = new QUAROFEN.CallBack(CallbackEx);
            mCtrlHnd = QUAROFEN.OpenControl(cncName, mCallBack, (IntPtr)0);
            int iRetVal = QUAROFEN.LoadFirmwareBlocked(mCtrlHnd, fileName);
            // The RAM address is fetched after the load whatever its result, so mDPrHnd is set
            // even when the load failed.
            mDPrHnd = QUAROFEN.GetDPRAddress(mCtrlHnd, false);
            switch (iRetVal)
            {
                case -1: ; return ECommResult.AlreadyDownloaded;
                case 0: ; return ECommResult.Success;
                default: ; return ECommResult.InCorrect;
            }
        }

        private double GetProgNumber(string pgmNumLine)
        {
            // No '%' line gives program number 0.
            if (pgmNumLine == null)
                return 0;
            else
            {
                string pgmNum = null;
                var match = Regex.Match(pgmNumLine, @"^%[0-9]\d*");
                if (match.Success)
                {
                    var str = match.Groups[0].Value;
                    pgmNum = str.Split('%')[1].Trim();
                }
                return Convert.ToDouble(pgmNum);
            }
        }

        private void PreCheck()
        {
            string cncName = Lib.CNCName;
            if (CAMLibLangUtils.IsBlank(cncName))
                return;

            // The first digit run in the CNC name picks the ini section, one lower: "NC2" uses
            // UdpConn1. A name with no digits throws FormatException.
            int i = Convert.ToInt32(Regex.Match(cncName, @"\d+").Value);
            var env = System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData);
            var cfgFolder = Path.Combine(env, @"Eckelmann\MMIGTWAY\cfg");
            string iniFile = Path.Combine(cfgFolder, "mmigtway.ini");
            if (!File.Exists(iniFile))
                return;

            string cfg = Lib.CfgPath;

            var ini = new IniFile(iniFile, $@"UdpConn{i - 1}");
            var lCfg = ini.GetS("PcDir");
            // When PcDir already equals Lib.CfgPath, nothing is written and no process is touched.
            if (lCfg == cfg)
                return;
            // After PcDir is rewritten, only the first running process named mmigtway is killed.
            ini.Set("PcDir", cfg);
            ini.Dispose();
            var processes = Process.GetProcessesByName("mmigtway");
            if (processes.Length != 0)
                processes[0].Kill();
        }

        /// <summary>
        /// Returns 1 or 0 from SendMessage, or -1 when val is neither null nor a byte array.
        /// </summary>
        public int SendPLCMsg(QUAROFEN.ESB0 sb0, byte id1, byte id2, byte index, short length, object val)
        {
            if (val == null)
            {
                // With no payload, only the header fields are sent, and length is still passed as
                // given.
                QUAROFEN.MSG_TR msg = new QUAROFEN.MSG_TR
                {
                    sb0_uc = (byte)sb0,
                    sb2_uc = id2,
                    modul_uc = 0xF,
                    sb1_uc = id1,
                    index_uc = index,
                    len_us = (ushort)length,
                    Message = null
                };
                return QUAROFEN.SendMessage(mCtrlHnd, ref msg) ? 1 : 0;
            }
            else
            {
                if (val is byte[] msgArr)
                {
                    // The payload is copied into a fixed 512-byte buffer. length is passed
                    // separately and not checked against the array, and an array over 512 bytes
                    // throws during the copy.
                    byte[] bytes = new byte[512];
                    Array.Copy(msgArr, 0, bytes, 0, msgArr.Length);
                    QUAROFEN.MSG_TR msg = new QUAROFEN.MSG_TR
                    {
                        sb0_uc = (byte)sb0,
                        sb2_uc = id2,
                        modul_uc = 0xF,
                        sb1_uc = id1,
                        index_uc = index,
                        len_us = (ushort)length,
                        Message = bytes
                    };
                    return QUAROFEN.SendMessage(mCtrlHnd, ref msg) ? 1 : 0;
                }
            }
            return -1;
        }

        private void StepAxisPosOrNeg(ushort id, bool iPositive = true, bool iModal = false, bool iTarget = false, bool iHome = false)
        {
            // Axis ids are folded around 912: 910 becomes 2 and 915 becomes 3. The result is then
            // added to jog flag base 0xE38, giving 0xE3A for 2.
            if (id <= 912)
                id = (ushort)(912 - id);
            else
                id = (ushort)(id - 912);
            // The address is remembered so StopAxis can clear the flag of the last jogged axis.
            mDprAddr = (short)(0xE38 + id); //jog flag address 
            int val;
            if (iTarget)
            {
                // Target mode first writes TargetPoint into this axis's target parameter, then
                // sets code ±110.
                val = iPositive ? 110 : -110;
                QUAROFEN.WriteParamArray(mCtrlHnd, new[] { (ushort)(Target + id) }, [TargetPoint]);
            }
            else if (iHome)
                val = 102;//home:102
            else
                val = iModal ? (iPositive ? 100 : -100) : (iPositive ? 104 : -104);
            // Negative codes are stored as their low byte, so -104 becomes 152.
            SetDprByte(mDprAddr, (byte)val);
        }

        #endregion
    }
}

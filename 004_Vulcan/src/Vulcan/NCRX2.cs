/*
 * Wraps a native CNC control library: DownLoadFirmware or Connect opens a control handle and
 * registers CallbackEx, and later calls reuse that handle. Only DownLoadFirmware fetches the
 * dual-port RAM pointer, so the Get/SetDpr accessors read and write through whatever pointer that
 * call last stored. CallbackEx turns native notification codes into events or console log lines.
 * Message events are raised on the thread pool, while transfer progress is raised on the
 * callback's own thread.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace Vulcan
{
    class NCRX2
    {
        #region Fields

        /// <summary>
        /// Kept in a field so the delegate stays reachable by the garbage collector for as long as
        /// the native side may call it.
        /// </summary>
        QUAROFEN.CallBack mCallBack;
        IntPtr mCtrlHnd;
        /// <summary>
        /// Base pointer for the Dpr accessors; set only by DownLoadFirmware, and Connect leaves it
        /// unchanged.
        /// </summary>
        IntPtr mDPrHnd;
        #endregion
        #region Methods

        public int DownLoadFirmware(string cncName, string fwFileName, string pgmFileName)
        {
            // The two lines written here name the firmware file and the program file, and the same
            // path is passed to LoadFirmwareBlocked so the library reads them back.
            var confPath = "C:/ProgramData/Lanmetec/Vulcan/Data/download.cfg";
            File.WriteAllLines(confPath, new string[]{ 
                $"tnc; {fwFileName};",
                $"ncr; {pgmFileName};"});
            

            mCallBack = new QUAROFEN.CallBack(CallbackEx);
            mCtrlHnd = QUAROFEN.OpenControl(cncName, mCallBack, IntPtr.Zero);
            // Blocks until the load returns, and CallbackEx may report progress meanwhile; the
            // native result code is returned unchanged.
            var res = QUAROFEN.LoadFirmwareBlocked(mCtrlHnd, confPath);
            mDPrHnd = QUAROFEN.GetDPRAddress(mCtrlHnd, false);
            return res;
        }

        public int DownloadMK(string mkFileName)
        {
            // Uses the handle from an earlier Connect or DownLoadFirmware and sends an empty
            // header.
            return QUAROFEN.SendFileBlocked(mCtrlHnd, mkFileName, "", 7);
        }

        public IntPtr Connect()
        {
            // Opens the fixed control name "CNC1" and replaces any earlier handle and callback
            // without closing them.
            mCallBack = new QUAROFEN.CallBack(CallbackEx);
            mCtrlHnd = QUAROFEN.OpenControl("CNC1", mCallBack, IntPtr.Zero);
            return mCtrlHnd;
        }

        public void DisConnect()
        {
            // The handle field is not cleared, so later calls still pass the closed handle.
            QUAROFEN.CloseControl(mCtrlHnd);
        }

        public byte GetDprByte(short addr)
        {
            // addr is a byte offset added to the DPR base pointer.
            return System.Runtime.InteropServices.Marshal.ReadByte(mDPrHnd, addr);
        }

        public double GetDprDouble(short addr)
        {
            // Reads the raw 8 bytes and reinterprets their bits as a double, with no numeric
            // conversion.
            var i64 = System.Runtime.InteropServices.Marshal.ReadInt64(mDPrHnd, addr);
            return BitConverter.Int64BitsToDouble(i64);
        }

        public double ReadPField(UInt16 id)
        {
            // The wrapper returns null when the native read fails, and that is mapped to NaN, so
            // callers test with double.IsNaN.
            var res = QUAROFEN.ReadParamArray(mCtrlHnd, new UInt16[] { id });
            return res == null ? double.NaN : res[0];
        }

        public short GetDprWord(short addr)
        {
            return System.Runtime.InteropServices.Marshal.ReadInt16(mDPrHnd, addr);
        }

        public void SetDprByte(short addr, byte val)
        {
            System.Runtime.InteropServices.Marshal.WriteByte(mDPrHnd, addr, val);
        }

        public void SetDprDouble(short addr, double val)
        {
            System.Runtime.InteropServices.Marshal.WriteInt64(mDPrHnd, addr, BitConverter.DoubleToInt64Bits(val));
        }

        public void SetDprWord(short addr, short val)
        {
            System.Runtime.InteropServices.Marshal.WriteInt16(mDPrHnd, addr, val);
        }

        public int SendPLCMsg(byte sb1, byte sb2, byte index, byte[] val)
        {
            return SendMsg(QUAROFEN.ESB0.RawDataTransfer, sb1, sb2, index, val);
        }


        public int SendMsg(QUAROFEN.ESB0 sb0, byte sb1, byte sb2, byte index, byte[] val)
        {
            // MSG_TR marshals Message as a fixed 512-byte array, so larger payloads cannot fit.
            if (val.Length > 512)
            {
                throw new NotSupportedException($"Message cannot handle more than {512} bytes");
            }
            // The real length is captured before padding; for a 3-byte payload len_us is 3 and
            // bytes 3..511 are zero.
            ushort len = (ushort)val.Length;
            // Resize makes a new array for this parameter only, so the caller's array keeps its
            // length.
            Array.Resize(ref val, 512);
            QUAROFEN.MSG_TR message = new QUAROFEN.MSG_TR
            {
                sb0_uc = (byte)sb0,
                sb2_uc = sb2,
                modul_uc = (byte)QUAROFEN.ETask.MMIToPLC,
                sb1_uc = sb1,
                index_uc = index,
                len_us = len,
                Message = val
            };
            // Maps the native bool to 1 for success and 0 for failure.
            return (QUAROFEN.SendMessage(mCtrlHnd, ref message)) ? 1 : 0;
        }
        #endregion

        #region callback
        void CallbackEx(UInt32 type, long param, IntPtr ctx)
        {
            QUAROFEN.ECodes code = (QUAROFEN.ECodes)type;

            // param carries a native pointer whose target depends on the code: a transfer handle
            // for state codes and an MSG_TR for message codes.
            IntPtr oClass = new IntPtr(param);

            switch (code)
            {
                case QUAROFEN.ECodes.VK_MMI_DOWNLOAD_STATE:
                    {
                        int transferType = QUAROFEN.GetTransferType(oClass);
                        QUAROFEN.TrasferState state;
                        QUAROFEN.GetTransferState(oClass, out state);
                        // FileSizeHigh is the high 32 bits above FileSizeLow. Max with 1 avoids
                        // division by zero, so an unknown size reports position relative to 1.
                        var size = Math.Max(1, ((ulong)state.FileSizeHigh << 32) | state.FileSizeLow);
                        // Progress in percent with two decimals, e.g. position 512 of 2048 bytes
                        // gives 25.
                        OnTransferStateMsg?.Invoke(
                            state.StateInfo, state.Name,
                            Math.Round(state.FilePosition / (double)size * 100, 2));
                    }
                    return;
                case QUAROFEN.ECodes.VK_MMI_DOWNLOAD_PART:
                    // These download outcome codes are only logged and raise no event.
                    PLog.OutL(ELog.Info, "Firmware already downloaded");
                    return;
                case QUAROFEN.ECodes.VK_MMI_DOWNLOAD_ERROR:
                    PLog.OutL(ELog.Info, "Firmware download error");
                    return;
                case QUAROFEN.ECodes.VK_MMI_DOWNLOAD_COMPLETE:
                    PLog.OutL(ELog.Info, "Firmware downloaded");
                    return;
                case QUAROFEN.ECodes.VK_MMI_TRANSFER_STATE:
                    {
                        int transferType = QUAROFEN.GetTransferType(oClass);
                        QUAROFEN.TrasferState state;
                        QUAROFEN.GetTransferState(oClass, out state);
                        var size = Math.Max(1, ((ulong)state.FileSizeHigh << 32) | state.FileSizeLow);
                        OnTransferStateMsg?.Invoke(
                            state.StateInfo, state.Name,
                            Math.Round(state.FilePosition / (double)size * 100, 2));
                    }
                    return;
                case QUAROFEN.ECodes.VK_MMI_ERROR_MSG:
                    {
                        QUAROFEN.MSG_TR msg = System.Runtime.InteropServices.Marshal.PtrToStructure<QUAROFEN.MSG_TR>(oClass);
                        QUAROFEN.MsgData errorData = QUAROFEN.MsgData.FromBytes(msg.Message, msg.len_us);
                        // Prefix 1 when modul_uc is 0, otherwise 2; e.g. modul 0, task 3, number
                        // 42 yields "1.3.42".
                        int id = msg.modul_uc == 0 ? 1 : 2;
                        // Raised on the thread pool so handlers do not run inside the native
                        // callback; the second argument is always empty.
                        Task.Run(() => OnErrorMsg?.Invoke(errorData.klasse_uc, "", $"{id}.{errorData.task_uc}.{errorData.nummer_s}", errorData.Format));
                    }
                    return;
                case QUAROFEN.ECodes.VK_MMI_TRANSFER_ERROR:
                    PLog.OutL(ELog.Info, "Transfer error");
                    return;
                case QUAROFEN.ECodes.VK_MMI_TRANSFER_BREAK:
                    PLog.OutL(ELog.Info, "Transfer not successfully completed");
                    return;
                case QUAROFEN.ECodes.VK_MMI_TRANSFER_OK:
                    PLog.OutL(ELog.Info, "Transfer completed");
                    return;
                case QUAROFEN.ECodes.VK_MMI_NCMSG_RECEIVED:
                    try
                    {
                        QUAROFEN.MSG_TR msg = System.Runtime.InteropServices.Marshal.PtrToStructure<QUAROFEN.MSG_TR>(oClass);
                        // Only len_us bytes are copied out of the 512-byte buffer; a larger length
                        // makes Array.Copy throw, which the catch below logs.
                        byte[] response = new byte[msg.len_us];
                        Array.Copy(msg.Message, 0, response, 0, msg.len_us);
                        // Raw data goes to OnPLCMsg, Debug trace transfers go to OnTraceMsg, and
                        // every other message goes to OnMsg with all header bytes.
                        if ((QUAROFEN.ESB0)msg.sb0_uc == QUAROFEN.ESB0.RawDataTransfer)
                        {
                            Task.Run(()=>OnPLCMsg?.Invoke(msg.sb1_uc, msg.sb2_uc, msg.index_uc, response));
                        } 
                        else if ((QUAROFEN.ESB0)msg.sb0_uc == QUAROFEN.ESB0.Debug && (QUAROFEN.ESB1Trace)msg.sb1_uc == QUAROFEN.ESB1Trace.Transfer)
                        {
                            // The payload is split into 128-byte records, each read up to its
                            // first zero byte.
                            QUAROFEN.TRACEMSG_R[] trace_tr = QUAROFEN.TRACEMSG_R.FromBytes(response);
                            // FromBytes fills only Format, so each tuple's second element is null.
                            Task.Run(() => OnTraceMsg?.Invoke(trace_tr.Select(a => (a.Format, a.Data)).ToArray()));
                        }
                        else
                        {
                            Task.Run(() => OnMsg?.Invoke(msg.sb0_uc, msg.sb1_uc, msg.sb2_uc, msg.index_uc, response));
                        }
                    }
                    catch(Exception ex)
                    {
                        // Exceptions are logged here and not passed back into the native caller.
                        PLog.OutL(ELog.Error, "Error while reading NC message - " + ex.Message);
                    }
                    return;
                default:
                    // Enum.ToString gives the name for defined codes and the plain number for any
                    // other value.
                    PLog.OutL(ELog.Info, ((QUAROFEN.ECodes)type).ToString());
                    return;
            }
        }
        #endregion

        /// <summary>
        /// Arguments: error class, an empty string, the "prefix.task.number" identifier, and the
        /// text decoded from the message.
        /// </summary>
        public event Action<int, string, string, string> OnErrorMsg;
        /// <summary>
        /// Arguments: state text, file name, percent complete; raised synchronously on the callback
        /// thread.
        /// </summary>
        public event Action<string, string, double> OnTransferStateMsg;
        /// <summary>
        /// answer to a PLC-request to VK.PLCToMMI
        /// SB1	PLCsubfunctions refer o class V.PLC
        /// SB2	PLCmessage -code 0..255,	"SB2+20h" corresponds  to the code in the answer-message (bit 7 is set)
        /// Index	occurrence counter of the variable-query,	only within type <eol>0=type.. 254=occurrence^255=every occurrence 
        /// Data	3..146	answer
        /// </summary>
        public event Action<byte, byte, byte, byte[]> OnPLCMsg;


        /// <summary>
        /// R.ErrorMsg
        /// C.PLCToMMI
        /// </summary>
        public event Action<byte, byte, byte, byte, byte[]> OnMsg;

        /// <summary>
        /// Handlers may run concurrently with other message events because each is raised on the
        /// thread pool.
        /// </summary>
        public event Action<(string name, string val)[]> OnTraceMsg;
    }
}

using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;

namespace Vulcan
{
    /// <summary>
    /// P/Invoke surface for the control library. Every entry point is bound to the same native DLL,
    /// and handles returned here are passed back unchanged to later calls.
    /// </summary>
    public static class QUAROFEN
    {
        /// <summary>
        /// Resolved by the runtime's DLL search at first call, so the 64-bit library must be
        /// findable from the process; a missing file surfaces as DllNotFoundException on the first
        /// P/Invoke, not at load.
        /// </summary>
        private const string MMIDLL = "MMICTRL64.DLL";

        /// <summary>
        /// Signature of the notification callback. type carries an ECodes value and param is a
        /// native pointer (transfer handle or message struct) whose meaning depends on type.
        /// Callers must keep the delegate instance referenced for as long as the control is open,
        /// or the GC may collect it while native code still calls it.
        /// </summary>
        internal delegate void CallBack(UInt32 type, Int64 param, IntPtr context);


        /// <summary>
        /// Returns a control handle used by every nc* call below. Test the result with IsInvalid
        /// before use.
        /// </summary>
        [DllImport(MMIDLL, EntryPoint = "ncrOpenControl")]
        static extern internal IntPtr OpenControl([MarshalAs(UnmanagedType.LPStr)] string name, CallBack callback, IntPtr context);

        [DllImport(MMIDLL, EntryPoint = "ncrOpenDefaultControl")]
        static extern internal IntPtr OpenDefaultControl(CallBack callback, IntPtr context);

        /// <summary>
        /// Returns the base of the shared memory window. NCRX2 reads and writes it directly by byte
        /// offset, so the pointer is only meaningful while the control stays open.
        /// </summary>
        [DllImport(MMIDLL, EntryPoint = "ncrGetDprAddress")]
        static extern internal IntPtr GetDPRAddress(IntPtr hControl, bool showErrors);

        [DllImport(MMIDLL, EntryPoint = "ncrGetInitState")]
        static extern internal int GetInitState(IntPtr hControl);

        [DllImport(MMIDLL, EntryPoint = "ncrLoadFirmware")]
        static extern internal IntPtr LoadFirmware(IntPtr hControl, [MarshalAs(UnmanagedType.LPStr)] string configFileName);

        /// <summary>
        /// Blocks until the firmware load finishes and returns a status code rather than a transfer
        /// handle.
        /// </summary>
        [DllImport(MMIDLL, EntryPoint = "ncrLoadFirmwareBlocked")]
        static extern internal int LoadFirmwareBlocked(IntPtr hControl, [MarshalAs(UnmanagedType.LPStr)] string configFileName);
        
        [DllImport(MMIDLL, EntryPoint = "ncrConnect")]
        static extern internal bool Connect(IntPtr hControl);

        [DllImport(MMIDLL, EntryPoint = "ncrSendFile")]
        static extern internal IntPtr SendFile(IntPtr hControl, [MarshalAs(UnmanagedType.LPStr)] string filename, [MarshalAs(UnmanagedType.LPStr)] string header,Int32 fileType);


        /// <summary>
        /// The 64-bit start offset is split into offsetLow and offsetHigh words, for example offset
        /// 0x1_0000_0010 is passed as low 0x10 and high 0x1.
        /// </summary>
        [DllImport(MMIDLL, EntryPoint = "ncrSendFileEx")]
        static extern internal IntPtr SendFileEx(IntPtr hControl, [MarshalAs(UnmanagedType.LPStr)] string filename, UInt32 offsetLow, UInt32 offsetHigh, [MarshalAs(UnmanagedType.LPStr)] string header, Int32 fileType);


        [DllImport(MMIDLL, EntryPoint = "ncrSendFileBlocked")]
        static extern internal int SendFileBlocked(IntPtr hControl, [MarshalAs(UnmanagedType.LPStr)] string filename, [MarshalAs(UnmanagedType.LPStr)] string header, Int32 fileType);

        [DllImport(MMIDLL, EntryPoint = "ncrReceiveFile")]
        static extern internal IntPtr ReceiveFile(IntPtr hControl, [MarshalAs(UnmanagedType.LPStr)] string filename, Int32 fileType);

        [DllImport(MMIDLL, EntryPoint = "ncrReceiveFileBlocked")]
        static extern internal int ReceiveFileBlocked(IntPtr hControl, [MarshalAs(UnmanagedType.LPStr)] string filename, Int32 fileType);

        /// <summary>
        /// Takes a transfer handle from one of the non-blocking Send/Receive/Load calls. The handle
        /// should be released with CloseTransfer afterwards.
        /// </summary>
        [DllImport(MMIDLL, EntryPoint = "ncrWaitTransfer")]
        static extern internal int WaitTransfer(IntPtr hTransfer);

        [DllImport(MMIDLL, EntryPoint = "ncrCloseTransfer")]
        static extern internal bool CloseTransfer(IntPtr hTransfer);

        [DllImport(MMIDLL, EntryPoint = "ncrGetTransferType")]
        static extern internal int GetTransferType(IntPtr hTransfer);

        [DllImport(MMIDLL, EntryPoint = "ncrGetTransferState")]
        static extern internal int GetTransferState(IntPtr hTransfer, out TrasferState ptr);

        /// <summary>
        /// responseKey ties a later NCMSG_RECEIVED reply to this post. SendMessage has no such key.
        /// </summary>
        [DllImport(MMIDLL, EntryPoint = "ncrPostMessage")]
        static extern internal bool PostMessage(IntPtr hControl, [In] ref MSG_TR message, Int32 responseKey);

        [DllImport(MMIDLL, EntryPoint = "ncrSendMessage")]
        static extern internal bool SendMessage(IntPtr hControl, [In] ref MSG_TR message);

        [DllImport(MMIDLL, EntryPoint = "ncrReadParamArray")]
        static extern bool ReadParamArray(IntPtr hControl, UInt16[] indices, [Out] double[] readValues, UInt16 count);

        /// <summary>
        /// Reads one double per index. Returns null when the native call reports failure, so
        /// callers must check for null before indexing. More than 65535 indices are silently
        /// truncated by the ushort cast in the count.
        /// </summary>
        internal static double[] ReadParamArray(IntPtr hControl, UInt16[] indices)
        {
            var readValues = new double[indices.Length];
            var res = ReadParamArray(hControl, indices, readValues, (ushort)indices.Length);

            return res ? readValues : null;
        }

        [DllImport(MMIDLL, EntryPoint = "ncrWriteParamArray")]
        static extern bool WriteParamArray(IntPtr hControl, UInt16[] indices, double[] values, UInt16 count);

        /// <summary>
        /// values must hold at least indices.Length entries because the count is taken from indices
        /// only, and native code reads that many doubles from values.
        /// </summary>
        internal static bool WriteParamArray(IntPtr hControl, UInt16[] indices, double[] values)
        {
            return WriteParamArray(hControl, indices, values, (ushort)indices.Length);
        }

        [DllImport(MMIDLL, EntryPoint = "ncrEvaluateExpression")]
        static extern bool EvaluateExpression(IntPtr hControl,UInt16 expCount, string[] expressions, [Out] double[] result, [Out] IntPtr pExpErrorInfo);

        /// <summary>
        /// One result per expression, or null on failure. Per-expression error details are not
        /// collected because the error info pointer is passed as zero.
        /// </summary>
        internal static double[] EvaluateExpression(IntPtr hControl, string[] expressions)
        {
            var readValues = new double[expressions.Length];
            var res = EvaluateExpression(hControl, (ushort)expressions.Length, expressions, readValues, IntPtr.Zero);

            return res ? readValues : null;
        }

        [DllImport(MMIDLL, EntryPoint ="ncrDefineRealtimeExpression")]
        static extern bool DefineRealtimeExpression(IntPtr hControl,UInt16 expCount, string[] expressions, [Out] IntPtr pExpErrorInfo);

        /// <summary>
        /// Error info is discarded (zero pointer), so only the overall success flag is available.
        /// </summary>
        internal static bool DefineRealtimeExpression(IntPtr hControl, string[] expressions)
        {
            return DefineRealtimeExpression(hControl, (ushort)expressions.Length, expressions, IntPtr.Zero);
        }

        [DllImport(MMIDLL, EntryPoint = "ncrGetNumberOfRealtimeData")]
        static extern internal int GetNumberOfRealtimeData(IntPtr hControl, Int32 maxData);


        [DllImport(MMIDLL, EntryPoint = "ncrGetRealtimeData")]
        static extern internal bool GetRealtimeData(IntPtr hControl, Int32 count, [In, Out] Double[] result);

        [DllImport(MMIDLL, EntryPoint = "ncrCANopenReadSingleObjects")]
        static extern internal int CANOpenReadSingleObjects(IntPtr hControl, Byte byCanUnit, ref CAN_OBJECT_DESC_TR sdo);

        [DllImport(MMIDLL, EntryPoint = "ncrCANopenWriteSingleObjects")]
        static extern internal int CANOpenWriteSingleObjects(IntPtr hControl, Byte byCanUnit, ref CAN_OBJECT_DESC_TR sdo);

        [DllImport(MMIDLL, EntryPoint = "ncrSetDefaultApp")]
        static extern internal bool SetDefaultApp(IntPtr hControl, Int32 lPrio);

        [DllImport(MMIDLL, EntryPoint = "ncrCloseControl")]
        static extern internal void CloseControl(IntPtr hControl);

        [DllImport(MMIDLL, EntryPoint = "ncrCloseAllControls")]
        static extern internal void CloseAllControls();


        [DllImport(MMIDLL, EntryPoint = "gtwOpenServiceChannel")]
        static extern internal IntPtr OpenServiceChannel([MarshalAs(UnmanagedType.LPStr)] string name);
        [DllImport(MMIDLL, EntryPoint = "gtwCloseServiceChannel")]
        static extern internal void CloseServiceChannel(IntPtr hGateway);

        // Anzahl der in einem Gateway konfigurierten Verbindungen
        [DllImport(MMIDLL, EntryPoint = "gtwGetNumOfConns")]
        static extern internal int GetNumOfConnections(IntPtr hGateway, out Int32 numOfConns);

        // Informationen über eine Verbindung aus einem ServiceChannel lesen
        [DllImport(MMIDLL, EntryPoint = "gtwGetConnInfo")]
        static extern internal int GetConnectionInfo(IntPtr hGateway, ref CONN_INFO_TR info);
   
        // Informationen zu Verbindung setzen
        [DllImport(MMIDLL, EntryPoint = "gtwSetConnInfo")]
        static extern internal int SetConnectionInfo(IntPtr hGateway, [In] ref CONN_INFO_TR info);
   
        // Neue Verbindung hinzufügen
        [DllImport(MMIDLL, EntryPoint = "gtwAddConn")]
        static extern internal int AddConnectionInfo(IntPtr hGateway, [In] ref CONN_INFO_TR info);
 
        // Verbindung löschen
        [DllImport(MMIDLL, EntryPoint = "gtwDelConn")]
        static extern internal int DeleteConnectionInfo(IntPtr hGateway, [In] ref  CONN_INFO_TR info);

        // Abfrage Verbindungsstatus beim Protokolltreiber
        [DllImport(MMIDLL, EntryPoint = "gtwGetConnState")]
        static extern internal int GetConnectionState(IntPtr hGateway, [In] ref CONN_INFO_TR info, out Int32 state);

        // Version des Connectivity - Gateway holen
        [DllImport(MMIDLL, EntryPoint = "gtwGetGtwVer")]
        static extern int GetGatewayVersion(IntPtr hGateway, [MarshalAs(UnmanagedType.LPStr)] StringBuilder buffer, int bufferLen);

        /// <summary>
        /// Fixed 256-character buffer. Returns null on any non-zero status, so an empty string
        /// means success with an empty version.
        /// </summary>
        internal static string GetGatewayVersion(IntPtr hGateway)
        {
            var buffer = new StringBuilder(256);
            var res = GetGatewayVersion(hGateway, buffer, 256);

            return res == 0 ? buffer.ToString() : null;
        }

        // Abfrage des Zustandes der Message - Trace - Funktion
        [DllImport(MMIDLL, EntryPoint = "gtwTraceState")]
        static extern internal int GetTraceState(IntPtr hGateway, Int32 index, out Int32 state);

        // Ausschnittweise Aufzeichnung der im Gateway ablaufenden
        // Kommunikationsvorgänge
        [DllImport(MMIDLL, EntryPoint = "gtwTraceEnable")]
        static extern internal int TraceEnable(IntPtr hGateway, Int32 index);

        [DllImport(MMIDLL, EntryPoint = "gtwTraceDisable")]
        static extern internal int TraceDisable(IntPtr hGateway, Int32 index);

        /// <summary>
        /// Only -1 counts as invalid here. A zero handle passes this check.
        /// </summary>
        internal static bool IsInvalid(IntPtr handle)
        {
            return handle.ToInt64() == -1;
        }


        // Download Messages
        public enum ECodes
        {
            // Status des Downloads
            VK_MMI_DOWNLOAD_STATE = 1200,
            // Ein Downloadteil wurden empfangen
            VK_MMI_DOWNLOAD_PART = 1201,
            // Der Download ist abgeschlossen
            VK_MMI_DOWNLOAD_COMPLETE = 1202,
            // Fehler ist im Downloadthread aufgetreten
            VK_MMI_DOWNLOAD_ERROR = 1203,


            // Status der Transfer
            VK_MMI_TRANSFER_STATE = 1204,
            // Transfer vollstandig beendet
            VK_MMI_TRANSFER_OK = 1205,
            // Transfer mit Fehler beendet
            VK_MMI_TRANSFER_ERROR = 1206,
            // Transfer wurde abgebrochen
            VK_MMI_TRANSFER_BREAK = 1207,

            // Message wurde an die Steuerung gesendet
            VK_MMI_NCMSG_SENT = 1208,
            // Message von Steuerung empfangen
            VK_MMI_NCMSG_RECEIVED = 1209,

            VK_MMI_ERROR_MSG = 1210,
            VK_MMI_NCMSG_NOT_SENT = 1211,

            VK_MMI_CAN_TRANSFER_STATE = 1212,
            VK_MMI_CAN_TRANSFER_COMPLETE = 1213,

            // Cycling Call - das Ereigniss wird nach jedem Zeittakt der Steuerung ausgeloesst.
            VK_MMI_CYCLIC_CALL = 1220,
            // Default Application activation status msg
            VK_MMI_DEFAPP_STATE = 1230
        }

        // Task nr.
        public enum ETask
        {
            /// <summary>
            /// Task numbers for the message direction. SendMsg always stamps MMIToPLC into
            /// modul_uc.
            /// </summary>
            PLCToMMI = 0x0E,
            MMIToPLC = 0x0F
        }

        // SB0 Code
        public enum ESB0
        {
            Init = 1,

            // Start remote tool programme (BG)
            Display = 2,

            // The V.Assignment-class is exchanged by remote control programmes
            Assignment = 3,

            // Class V.General
            General = 4,

            // Start data transfer flag
            DataTransferFirstBlock = 5,

            // Further data transfer
            DataTransferNextBlock = 6,

            // Last block of data transfermitted
            DataTransferLastBlock = 7,

            // Receipt of data transfer on the first data block
            ReceiptOnFirstBlock = 8,

            // Receipt of data transfer on the next data blocks
            ReceiptOnNextBlock = 9,

            // Receipt of data transfer on the last data block
            ReceiptOnLastBlock = 10,

            // Value of the V.1.10.0 periphery output is requested (answer  see   class V.I.32.0)
            PollMessage = 11,

            // Cancel the current block transfer
            AbortBlockTransfer = 12,

            // Receive a I/O C-request to the MMI
            IOCmdToMMI = 13,

            // Message with no header where Format = length
            RawDataTransfer = 14,

            // Job - message
            Job = 15,

            // Debug meldung
            Debug = 0x80,

            // Exception
            Exception = 255,
        }

        /// <summary>
        /// SB1 values used with SB0 Debug. Only Transfer is decoded into trace records by NCRX2.
        /// </summary>
        public enum ESB1Trace
        {
            // Ausschnittweise Aufzeichnung der im Gateway ablaufenden  Kommunikationsvorgänge
            Flags = 0x80,
            Transfer = 0x81,
            Selection = 0x82
        }

        public enum ESB1General
        {
            MKConstant = 7,
        }

        public enum ESB1Assignment
        {
            PFieldPermDisp = 0x0A,
        }

        public enum ESB1Exception
        {
            AcknowledgeErrorToMMI = 1,
            AcknowledgeErrorFromHMI = 2,
            AcknowledgeAllErrors = 3,
        }


        public enum ESB1DataTransfer
        {
            DIN = 1,
            MK = 7
        }

        public enum ESB2PLCEvent
        {
            Reset = 1,			/* 1.2	Reset in PLC-programme */
            FSOpenReleased = 2,			/* 1.2	Opening of the workspace door */
            FSClosePressed = 3,			/* 1.2	Press VK_FS_CLOSE */
            FSCloseReleased = 4,			/* 1.2	Release VK_FS_CLOSE after it had been pressed */
            BatteryModeActive = 5			/* 1.2	Control unit is in battery mode */
        }

        public enum ESB2SystemPLC
        {
            PLCVersion = 0,
            BootUp = 0x09,          /* 1.2	1.16 PLC Start */
            Ready = 0x0A,          /* 1.2	1.16 PLC Ready */
            VulcanVersion = 0x80  /* Vulcan Kernel Version  0.0.0 */
        };

        public enum ESB1PLC
        {
            ToVulcanEvent = 237,
            ToVulcanPgm = 238,
            FromVulcanPgm = 239,
            System = 0xFF
        }



        // Windows-MSG als Platform Invoke
        public struct MSG_TR
        {
            /// <summary>
            /// Field order matches the native layout: sb0, sb2, sb1. It is not in numeric order, so
            /// do not reorder to sb0/sb1/sb2 or the bytes land in the wrong slots.
            /// </summary>
            public byte sb0_uc;
            public byte sb2_uc;
            public byte sb1_uc;
            public byte index_uc;
            public byte modul_uc;
            public byte handle_uc;

            // Groesse der Daten im Array message in Bytes
            public UInt16 len_us;

            // Daten des DPR - Messages
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 512)]
            public byte[] Message;
        }

        // Fehler-MSG als Platform Invoke
        public struct MsgData
        {
            public Byte task_uc;
            public Byte klasse_uc;
            public UInt16 nummer_s;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public String Format;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 80)]
            public String Data;

            /// <summary>
            /// Layout in data: byte 0 task, byte 1 class, bytes 2-3 number (little-endian on this
            /// platform), text from byte 4. length must be at least 4 or GetString throws. Data is
            /// left unset.
            /// </summary>
            public static MsgData FromBytes(byte[] data, int length)
            {
                return new MsgData()
                {
                    task_uc = data[0],
                    klasse_uc = data[1],
                    nummer_s = BitConverter.ToUInt16(data, 2),
                    Format = Encoding.ASCII.GetString(data, 4, length - 4)
                };
            }
        }

        public struct TRACEMSG_R
        {
            // Auftraggeber und zugehöriger Arbeitsschritt
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 48)]
            public String Format;
            // Auftrag oder Abnahmebeleg (Pointer auf den Speicher)
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 80)]
            public String Data;

            /// <summary>
            /// Splits the payload into fixed 128-byte records. Each record's text runs up to and
            /// including its first zero byte, so the trailing NUL is part of Format.
            /// </summary>
            public static TRACEMSG_R[] FromBytes(byte[] data)
            {
                var list = new List<TRACEMSG_R>();
                for(int offset = 0; offset < data.Length; offset += 128)
                {
                    // IndexOf searches this record only and returns -1 when it holds no zero byte,
                    // making length -1 + 1 - offset (0 or below), and then 127 bytes are taken.
                    int length = Array.IndexOf(data, (byte)0, offset, Math.Min(128, data.Length - offset)) + 1 - offset;
                    if (length <= 0) length = 127;
                    list.Add(new TRACEMSG_R() { Format = Encoding.ASCII.GetString(data, offset, length) });
                }
                return list.ToArray();
            }
        }

        // Struktur zum Senden und zum Empfangen von Byte - Werten
        public struct CAN_OBJECT_DESC_TR
        {
            // Platzhalter für interne Listenverwaltung
            public IntPtr Next;

            // Index - Byte High
            public UInt16 ObjIndex;

            // Subindex
            public Byte SubIndex;

            // Knoten - ID
            public Byte NodeId;

            // Länge der Antwort - Daten in Bytes
            public Int32 MaxSize;

            // Datenpuffer des Messwerts
            public IntPtr Data;

            // Transferergebnis CAN - Openobjekt
            public Int32 Result;

            // Fehlergrund des Services
            public UInt32 AbortCode;
        }

        // Routen Auswahl
        public struct CONN_INFO_TR
        {
            // Index der Verbindung innerhalb der Konfiguration
            public Int32 Index;

            // Art des Treibers für die Verbindungen
            public Int32 DriverType;

            // Name der betroffenen Steuerung, if any exist
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public String NameOfController;

            // Parameter für Verbindung  z.B Host-IP-Adresse, oder Port
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 216)]
            public String Parameter;
        }

        /// <summary>
        /// Filled by GetTransferState. NCRX2 builds the size from FileSizeHigh and FileSizeLow
        /// rather than FileSize.
        /// </summary>
        public struct TrasferState
        {
            // momentane Position des Lese - / Schreibkopfes
            public UInt32 FilePosition;

            // Grösse der geöffneten Datei in Bytes
            public UInt32 FileSize;

            // Grösse der geöffneten Datei in Bytes (low)
            public UInt32 FileSizeLow;

            // Grösse der geöffneten Datei in Bytes (high)
            public UInt32 FileSizeHigh;

            // Dateiname
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
            public String Name;
            // Information über Zustand des Transfers (z.B "Senden...")
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
            public String StateInfo;
        }
    }
}

using System;
using System.Text;
using System.Security;
using System.Runtime.InteropServices;

namespace CAMLib;

[SuppressUnmanagedCodeSecurity]
public static class QUAROFEN
{
    const string MMIDLL = "MMICTRL64.DLL";

    public struct MsgData
    {
        public byte task_uc;
        public byte klasse_uc;
        public UInt16 nummer_s;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
        public String Format;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 80)]
        public String Data;

        /// <summary>
        /// length counts the whole packet including the 4-byte header, so a length below 4 throws.
        /// Format receives the payload after the header and Data is never set; e.g. length 20 gives
        /// 16 ASCII characters in Format.
        /// </summary>
        public static MsgData FromBytes(byte[] data, int length)
            => new() { task_uc = data[0], klasse_uc = data[1], nummer_s = BitConverter.ToUInt16(data, 2), Format = Encoding.ASCII.GetString(data, 4, length - 4) };
    }

    public enum ESB0 : int
    {
        Init = 1,
        Display,			// MMI -> PLC: MSG_DISPLAY
        Assignment,     	// MMI -> PLC: MSG_Assignment
        General,   			// include PLC custom  
        DataTransferFirstBlock,    	// data transfer
        DataTransferNextBlock,		// MSG_DATA_TRANSFER
        DataTransferLastBlock,     	
        ReceiptOnFirstBlock,    	// retval. from receiver
        ReceiptOnNextBlock,			// MSG_RECEIPT 
        ReceiptOnLastBlock,     	
        PollMessage,				// PLC only 
        AbortBlockTransfer,			// MSG_Abort
        IOCmdToMMI,					// MSG_IORespFromMMI
        RawDataTransfer,
        Job = 15,                   // config
        Exception = 255
    };

    public enum ESB1_DataTransfer : int   //for MSG_Display SB0=2
    {
        DIN = 1,                // display DIN-table ASCII
        ErrorAcknowledgement,   // 3 parameters
        G253,                   // get XYZ-position
        WorkOffset,             // overwrite RES
        G252,                   // RES-REFA
        MK = 7,
        G252SendMsg = 11,       // RES-REFA
        BlockSearchLimit,       // S50+...
        BlockSearchTargetPosition,	// only MT
        ProgramStart = 18,
        ProgramEnd,
        ProgramStop,
        UserMsg = 244,
        Technology = 250,
        DIV = 251,
        System = 255,
        ProgramName = 22,
        PLCEventAck = 237,
    };

    public enum ESB2 : int
    {
        HCommand = 0,
        PLCReqQueryDlg = 1,
        ShowHint = 2,
        LumiMeasure = 3,
        AckSaveParams = 4,
        PLCShowMsg = 5,

        PLCBootUp = 9,
        PLCInitReady = 0x0A,
        TestPFieldResult = 0x10,
        
        MMIVersion = 128,			// MMI -> PLC: Szenario
        HMIDialogQuit = 129,		//OperatorMsg
        SaveParams = 132,			// MMI -> PLC: MSG_SaveParams
        PrgLoad = 135,
        LoadExhaustSystemData = 137,//MSG_SB2_PCLParameterOK
        TestPField = 144,		// MMI: Transmitting a Technology Table
        TechTableHMIToPLC,

        

        CycleStart = 255,
        CycleEnd = 254,
    };

    public enum ETask : int
    {
        /// <summary>
        /// PLC -> MMI
        /// </summary>
        PLCToMMI = 14,
        /// <summary>
        /// MMI -> PLC
        /// </summary>
        MMIToPLC = 15,
    };

    public enum ECodes : int
    {
        VK_MMI_DOWNLOAD_STATE = 1200,
        VK_MMI_DOWNLOAD_PART,
        VK_MMI_DOWNLOAD_COMPLETE,
        VK_MMI_DOWNLOAD_ERROR,

        VK_MMI_TRANSFER_STATE,
        VK_MMI_TRANSFER_OK,
        VK_MMI_TRANSFER_ERROR,
        VK_MMI_TRANSFER_BREAK,

        VK_MMI_NCMSG_SENT,
        VK_MMI_NCMSG_RECEIVED,
        VK_MMI_ERROR_MSG,
        VK_MMI_NCMSG_NOT_SENT,

        VK_MMI_CAN_TRANSFER_STATE,
        VK_MMI_CAN_TRANSFER_COMPLETE,

        VK_MMI_CYCLIC_CALL = 1220,
        VK_MMI_DEFAPP_STATE = 1230, //lParam: lState : 0 = terminiert; 1 =ASUP aktiv; 2 = DefApp aktiv; 3 = erste Iteration fertig 
    };

    // msg to send

    [StructLayout(LayoutKind.Sequential)]
    public struct MSG_TR
    {
        /// <summary>
        /// The field order sb0, sb2, sb1 is the native layout and must not be reordered to match
        /// the names.
        /// </summary>
        public byte sb0_uc;
        public byte sb2_uc;
        public byte sb1_uc;
        public byte index_uc;
        public byte modul_uc;
        public byte handle_uc;
        public UInt16 len_us;
        /// <summary>
        /// Fixed 512-byte payload; the array must be exactly this length when marshalled, and
        /// len_us tells the receiver how much of it is used.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 512)]
        public byte[] Message;
    };


	/// <summary>
	/// Field order and the fixed string sizes of 260 and 256 must match the native struct, since it
	/// is filled by GetTransferState through an out parameter.
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
    public struct TrasferState
	{
		public uint FilePosition;
		public uint FileSize;
		public uint FileSizeLow;       
		public uint FileSizeHigh;      
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
		public string Name;
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
		public string StateInfo;
	}

    //SDO destriptor for CANopen ([my]compi live)

    [StructLayout(LayoutKind.Sequential)]
    public struct CAN_OBJECT_DESC_TR
    {
        /// <summary>
        /// Next and Data are raw native pointers; Data must point to a buffer of at least MaxSize
        /// bytes that stays pinned for the whole call.
        /// </summary>
        public IntPtr  Next;
        public ushort	ObjIndex;	
        public byte	SubIndex;	
        public byte	NodeId;	
        public int		MaxSize;
        public IntPtr	Data;
        public int		Result;
        public uint	AbortCode;
    }

    //connection info descriptor for gateway access

    [StructLayout(LayoutKind.Sequential)]
    public struct CONN_INFO_TR
    {
        public int Index;
        public int DriverType;
        /// <summary>
        /// The fixed sizes of 32 and 216 characters define the native struct layout; longer strings
        /// are truncated by the marshaller.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
        public string  NameOfController;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 216)]
        public string  Parameter;
    }

    // callback prototype

    public delegate void CallBack(
                                     UInt32 type, 	    // packet type 
                                     Int64 param,   // packet specific parameter 
                                      nint context);

    /// <summary>
    /// The callback delegate must be kept referenced for as long as the handle is open, or the GC
    /// can collect it while native code still calls it.
    /// </summary>
    [DllImport(MMIDLL, EntryPoint = "ncrOpenControl")]
    public static extern nint OpenControl([MarshalAs(UnmanagedType.LPStr)]	// open a communication handle 
    													string name,		// with name at startup time 
                                     CallBack callback,	// returns a handle of the control 
                                      nint context);	// or 0 (NULL) on fail 

    /// <summary>
    /// Only one instance may use the default control, as its own comment notes; the callback needs
    /// the same lifetime care as in OpenControl.
    /// </summary>
    [DllImport(MMIDLL, EntryPoint = "ncrOpenDefaultControl")]
    public static extern nint OpenDefaultControl(
                                     CallBack callback,	// open a communication handle 
                                      nint context);	// with name of the controller[0] 
                                                        // for one instance ONLY
                                                        // returns a handle of the control 
                                                        // or 0 (NULL) on fail 

    [DllImport(MMIDLL, EntryPoint = "ncrGetDprAddress")]
    public static extern nint GetDPRAddress(
                                     nint hControl,   // control handle
                                     bool showErrors);	// true if the error message should be shown

    /// <summary>
    /// The init state is returned as a plain int whose meaning is defined by the native library.
    /// </summary>
    [DllImport(MMIDLL, EntryPoint = "ncrGetInitState")]
    public static extern int GetInitState(
                                     nint hControl);   // control handle

    /// <summary>
    /// Only -1 counts as invalid here; the open calls report failure as 0, so a zero handle passes
    /// this check and must be tested separately.
    /// </summary>
    public static bool IsInvalid(nint handle) => handle.ToInt64() == -1;

    [DllImport(MMIDLL, EntryPoint = "ncrLoadFirmware")]
    public static extern nint LoadFirmware(
                                   nint hControl,	// control handle
                                   [MarshalAs(UnmanagedType.LPStr)] string configFileName);	// returns a handle of the transfer 
                                                                            // or 0 (NULL) on fail 

    [DllImport(MMIDLL, EntryPoint = "ncrLoadFirmwareBlocked")]
    public static extern int LoadFirmwareBlocked(
                                   nint hControl,	// control handle
                                   [MarshalAs(UnmanagedType.LPStr)] string configFileName);	// returns
                                                                          // 0 on success or error code

    [DllImport(MMIDLL, EntryPoint = "ncrConnect")]
    public static extern bool Connect(
                                 nint hControl);				// returns true on connection established 

    /// <summary>
    /// Returns 0 on failure rather than -1, so check with zero, not IsInvalid.
    /// </summary>
    [DllImport(MMIDLL, EntryPoint = "ncrSendFile")]
    public static extern nint SendFile(
                                   nint hControl,	// control handle
                                   [MarshalAs(UnmanagedType.LPStr)]string filename,
                                   [MarshalAs(UnmanagedType.LPStr)]string header,
                                   int fileType);	// returns a handle of the transfer 
                                                    // or 0 (NULL) on fail 

    [DllImport(MMIDLL, EntryPoint = "ncrSendFileEx")]
    public static extern nint SendFileEx(
                                   nint hControl,	// control handle
                                   [MarshalAs(UnmanagedType.LPStr)] string filename,
                                   uint offsetLow,
                                   uint offsetHigh,
                                   [MarshalAs(UnmanagedType.LPStr)] string header,
                                   int fileType);	// returns a handle of the transfer 
                                                    // or 0 (NULL) on fail 

    [DllImport(MMIDLL, EntryPoint = "ncrSendFileBlocked")]
    public static extern int SendFileBlocked(
                                   nint hControl,	// control handle
                                   [MarshalAs(UnmanagedType.LPStr)] string filename,
                                   [MarshalAs(UnmanagedType.LPStr)] string header,
                                   int fileType);	// returns
                                                    // 0 on success or error code

    [DllImport(MMIDLL, EntryPoint = "ncrReceiveFile")]
    public static extern nint ReceiveFile(
                                   nint hControl,	// control handle
                                   [MarshalAs(UnmanagedType.LPStr)] string filename,
                                   int fileType);	// returns a handle of the transfer
                                                    // or 0 (NULL) on fail

    [DllImport(MMIDLL, EntryPoint = "ncrReceiveFileBlocked")]
    public static extern int ReceiveFileBlocked(
                                   nint hControl,	// control handle
                                   [MarshalAs(UnmanagedType.LPStr)] string filename,
                                   int fileType);	// returns
                                                    // 0 on success or error code

    [DllImport(MMIDLL, EntryPoint = "ncrWaitTransfer")]
    public static extern int WaitTransfer(
                                  nint hTransfer);

    /// <summary>
    /// Closing the transfer invalidates the handle; call GetTransferState or WaitTransfer before
    /// this, not after.
    /// </summary>
    [DllImport(MMIDLL, EntryPoint = "ncrCloseTransfer")]
    public static extern bool CloseTransfer(
                                 nint hTransfer);				// returns true on transfer was completed 

    [DllImport(MMIDLL, EntryPoint = "ncrGetTransferType")]
    public static extern int GetTransferType(
                                  nint hTransfer);

    /// <summary>
    /// The struct is fully overwritten on return; its fields are valid only when the call succeeds.
    /// </summary>
    [DllImport(MMIDLL, EntryPoint = "ncrGetTransferState")]
    public static extern int GetTransferState(
                                  nint hTransfer,
                                  out TrasferState ptr);

    /// <summary>
    /// PostMessage queues without waiting; responseKey lets a later callback be matched to this
    /// message.
    /// </summary>
    [DllImport(MMIDLL, EntryPoint = "ncrPostMessage")]
    public static extern bool PostMessage(
                                  nint hControl,   // returns true on message was sent 
                                  [In] ref MSG_TR message,
                                  int responseKey);

    /// <summary>
    /// SendMessage takes the message by reference without copying back ([In]), so changes made by
    /// the native side are not visible.
    /// </summary>
    [DllImport(MMIDLL, EntryPoint = "ncrSendMessage")]
    public static extern bool SendMessage(
                                   nint hControl,
                                   [In] ref MSG_TR message);
    [DllImport(MMIDLL, EntryPoint = "ncrReadParamArray")]
    static extern bool ReadParamArray(
                                   nint hControl,						// control handle
                                   ushort[] indices,					// Index-Array
                                   [Out] double[] readValues,			// Read-Array
                                   ushort count);						// Count of arrays
    /// <summary>
    /// Returns null, not an empty array, when the native read fails, so callers must null-check.
    /// indices.Length is cast to ushort, so more than 65535 indices wrap and the native side sees a
    /// shorter count.
    /// </summary>
    public static double[] ReadParamArray(nint hControl, ushort[] indices)
    {
        double[] values = new double[indices.Length];
        // values is preallocated to the index count and filled in place by the [Out] marshalling;
        // the controller never sizes it.
        if (ReadParamArray(hControl, indices, values, (ushort)indices.Length))
            return values;
        else
            return null;
    }

    [DllImport(MMIDLL, EntryPoint = "ncrWriteParamArray")]
    static extern bool WriteParamArray(
                                   nint hControl,						// control handle
                                   ushort[] indices,					// Index-Array
                                   double[] values,						// Values-Array
                                   ushort count);						// Count of arrays
    /// <summary>
    /// The count passed is taken from indices only; values must be at least as long as indices or
    /// the native side reads past the managed array.
    /// </summary>
    public static bool WriteParamArray(nint hControl, ushort[] indices, double[] values)
    {
        return WriteParamArray(hControl, indices, values, (ushort)indices.Length);
    }

    [DllImport(MMIDLL, EntryPoint = "ncrEvaluateExpression")]
    static extern bool EvaluateExpression(
                                   nint hControl,						// control handle
                                   ushort expCount,					    // Count of calculations
                                   string[] expressions,				// Expression
                                   [Out] double[] result,		        // Result array
                                   [Out] nint pExpErrorInfo);			// Pointer to expression error
    /// <summary>
    /// Returns null when any expression fails to evaluate; no error detail is surfaced because the
    /// error-info pointer is always passed as zero.
    /// </summary>
    public static double[] EvaluateExpression(nint hControl, string[] expressions)
    {
        double[] result = new double[expressions.Length];
        // Passing 0 for pExpErrorInfo asks for no error information; result holds one double per
        // expression in the same order.
        if (EvaluateExpression(hControl, (ushort)expressions.Length, expressions, result, 0))
            return result;
        else
            return null;
    }

    [DllImport(MMIDLL, EntryPoint = "ncrDefineRealtimeExpression")]
    static extern bool DefineRealtimeExpression(
                                   nint hControl,						// control handle
                                   ushort expCount,					    // Count of calculations
                                   string[] expressions,				// Expression
                                   [Out] nint pExpErrorInfo);           // Pointer to expression error
    /// <summary>
    /// The error-info pointer is always zero here, so a rejected definition only shows as false.
    /// The same ushort truncation applies to very large expression arrays.
    /// </summary>
    public static bool DefineRealtimeExpression(
                                   nint hControl,						// control handle
                                   string[] expressions)
    {
        return DefineRealtimeExpression(hControl, (ushort)expressions.Length, expressions, 0);
    }

    [DllImport(MMIDLL, EntryPoint = "ncrGetNumberOfRealtimeData")]
    public static extern int GetNumberOfRealtimeData(
                                   nint hControl,   // control handle
                                   int maxData);		// Count of data to return

    /// <summary>
    /// result must hold at least count doubles; count comes from GetNumberOfRealtimeData.
    /// </summary>
    [DllImport(MMIDLL, EntryPoint = "ncrGetRealtimeData")]
    public static extern bool GetRealtimeData(
                                   nint hControl,						// control handle
                                   int count,  		// Number of values to read (returned by GetNumberOfRealtimeData)
                                   [In, Out] double[] result);		// Result array

    /// <summary>
    /// The descriptor is passed by ref, so Result and AbortCode are written back into it after the
    /// call.
    /// </summary>
    [DllImport(MMIDLL, EntryPoint = "ncrCANopenReadSingleObjects")]
    public static extern int CANOpenReadSingleObjects(
                                   nint hControl,   // control handle
                                   byte byCanUnit,    	// i.e. can0
                                   ref CAN_OBJECT_DESC_TR sdo);		

    [DllImport(MMIDLL, EntryPoint = "ncrCANopenWriteSingleObjects")]
    public static extern int CANOpenWriteSingleObjects(
                                   nint hControl,   // control handle
                                   byte byCanUnit,    	// i.e. can0
                                   ref CAN_OBJECT_DESC_TR sdo);		


    /// <summary>
    /// The priority accepted is 1 to 15.
    /// </summary>
    [DllImport(MMIDLL, EntryPoint = "ncrSetDefaultApp")]
    public static extern bool SetDefaultApp(
                                   nint hControl,   // control handle
                                   int lPrio);		// 1..15

    [DllImport(MMIDLL, EntryPoint = "ncrCloseControl")]
    public static extern void CloseControl(
                                 nint hControl);	// close the communication handle 
                                                    // with name on release time 


    //------- seit version 01.02 ------

    [DllImport(MMIDLL, EntryPoint = "ncrCloseAllControls")]
    public static extern void CloseAllControls();		// close all communication handles 

    //------- seit version 01.03 ------

    [DllImport(MMIDLL, EntryPoint = "gtwOpenServiceChannel")]
    public static extern nint OpenServiceChannel(
                                  [MarshalAs(UnmanagedType.LPStr)]string name);			// returns a handle of the gateway service instance 
                                                        // or 0 (NULL) on fail 

    [DllImport(MMIDLL, EntryPoint = "gtwCloseServiceChannel")]
    public static extern void CloseServiceChannel(
                                   nint hGateway);	// close a gateway service instance handle 

    /// <summary>
    /// The int return is a status; the connection count comes back through numOfConns.
    /// </summary>
    [DllImport(MMIDLL, EntryPoint = "gtwGetNumOfConns")]
    public static extern int GetNumOfConnections(
                                   nint hGateway,   // gateway service instance handle
                                   out int numOfConns);	// returns the number of controller connections 

    [DllImport(MMIDLL, EntryPoint = "gtwGetConnInfo")]
    public static extern int GetConnectionInfo(
                                   nint hGateway,   // gateway service instance handle
                           ref CONN_INFO_TR info);	// returns the connection with requested index 

    [DllImport(MMIDLL, EntryPoint = "gtwSetConnInfo")]
    public static extern int SetConnectionInfo(
                                   nint hGateway,   // gateway service instance handle
                   [In] ref CONN_INFO_TR info);	// changes the connection with requested index 

    [DllImport(MMIDLL, EntryPoint = "gtwAddConn")]
    public static extern int AddConnectionInfo(
                                   nint hGateway,   // gateway service instance handle
                          [In] ref CONN_INFO_TR info);	// adds a new connection 

    [DllImport(MMIDLL, EntryPoint = "gtwDelConn")]
    public static extern int DeleteConnectionInfo(
                                    nint hGateway,   // gateway service instance handle
                   [In] ref CONN_INFO_TR info);	// deletes the connection with requested index 


    /// <summary>
    /// state is meaningful only when the returned status indicates success.
    /// </summary>
    [DllImport(MMIDLL, EntryPoint = "gtwGetConnState")]
    public static extern int	GetConnectionState(
                                    nint hGateway,   // gateway service instance handle
                           [In] ref CONN_INFO_TR info,	// connection with requested index 
 					        out int state);		// returns the connection with requested index 

    [DllImport(MMIDLL, EntryPoint = "gtwGetGtwVer")]
    static extern int GetGatewayVersion(
                                    nint hGateway,   // gateway service instance handle
                                    [MarshalAs(UnmanagedType.LPStr)] StringBuilder buffer, // gateway version 
                                    int bufferLen);	// buffer length

    /// <summary>
    /// Returns null on any nonzero native result; zero means success for the gtw calls.
    /// </summary>
    public static string GetGatewayVersion(nint hGateway)
    {
        // Capacity and the length passed to the native call must stay equal, or the callee may
        // write past the buffer.
        StringBuilder str = new (256);
        if (GetGatewayVersion(hGateway, str, 256) == 0)
            return str.ToString();
        else
            return null;
    }

    /// <summary>
    /// state is -1 when the trace is inactive and 0 when active; the return value is a separate
    /// status.
    /// </summary>
    [DllImport(MMIDLL, EntryPoint = "gtwTraceState")]
    public static extern int GetTraceState(
                                   nint hGateway,   // gateway service instance handle
                                   int index,			// trace index 0..
                                   out int state);		// returns -1 if inactive or 0 if trace is active 

    [DllImport(MMIDLL, EntryPoint = "gtwTraceEnable")]
    public static extern int TraceEnable(
                                   nint hGateway,   // gateway service instance handle
                                   int index);			// trace index 0..

    [DllImport(MMIDLL, EntryPoint = "gtwTraceDisable")]
    public static extern int TraceDisable(
                                   nint hGateway,   // gateway service instance handle
                                   int index);			// trace index 0..
}

/*
 * Declares the abstract contract for talking to a machine controller. It covers file transfers
 * (DIN programs, machine constants, WSK files), reading status, axis positions and P-fields, raw
 * DPR access by byte, word and double, and commands for running, stopping, jogging and stepping
 * axes. No behaviour lives here: each member is abstract. Callers reach the active implementation
 * through the static It property.
 */
namespace CAMLib
{
    public abstract class DataComm
    {
        /// <summary>
        /// Holds the single instance used by callers; only code inside this assembly can assign it,
        /// so outside code can read it but cannot replace it.
        /// </summary>
        public static DataComm It { get; internal set; }

        public abstract void Disconnect();

        // file transfers
        public abstract ECommResult DownloadDIN(string fileName);
        public abstract ECommResult DownloadMachineConstant(string filename);
        public abstract ECommResult ReceiveWSKFile(string filename);

        public abstract double GetAxisPos(ushort id);
        public abstract int GetCurrentLineNumber();
        /// <summary>
        /// The default ids let callers read the usual status, block and counter values without
        /// passing an id; implementations receive whatever id is given.
        /// </summary>
        public abstract EControllerStatus GetControllerStatus(ushort id = 556);
        public abstract double GetCurrentBlockLie(ushort id = 566);
        /// <summary>
        /// The Get and Set DPR members pair up by width (byte, word, double) and all address memory
        /// by a signed 16-bit addr; the setters report delivery through ECommResult.
        /// </summary>
        public abstract byte GetDprByte(short addr);
        public abstract double GetDprDouble(short addr);
        public abstract short GetDprWord(short addr);
        public abstract int GetGeometryCounter(ushort id = 565);
        public abstract int GetProgramNumber();
        public abstract string GetProgramStatus();
        // returns speed in percent
        public abstract double GetSpeedOverride();
        public abstract EMachineErr Init();
        public abstract void JogToTargetPt(ushort id, bool iHome = false);
        public abstract string LoadSOffsets(string soffsetFile);
        public abstract string LoadKOR(string korFile);
        public abstract double ReadPField(ushort id);
        /// <summary>
        /// Batch form of ReadPField; WritePFields at the end takes a matching values array for the
        /// given indices.
        /// </summary>
        public abstract double[] ReadPFields(ushort[] indices);

        // control the running machine; actual control might be partial: control is in the machine's hands
        public abstract void Run(bool iPressed = false);
        public abstract ECommResult SetDprByte(short addr, byte val);
        public abstract ECommResult SetDprDouble(short addr, double val);
        public abstract ECommResult SetDprWord(short addr, short val);
        public abstract void SetOperationMode(int mode);
        public abstract void SetSpeedOverride(double value);
        // IF no error: jogs
        public abstract bool SetStep(double value);
        // IF no error: sets target point
        public abstract bool SetTarget(EAxis a, double value);
        public abstract void StartJogAxisNegative(ushort id);
        public abstract void StartJogAxisPositive(ushort id);
        public abstract void StepAxisNegative(ushort id);
        public abstract void StepAxisPositive(ushort id);
        public abstract void StopAxis();
        public abstract void StopProgram(bool iPressed = false);
        public abstract void WritePFields(ushort[] indices, double[] values);
    }
}

using System;

namespace CAMLib
{
    // signature which is used by machine class that notifies subscribers about arrival of a command
    // argument cmd contains enum type of command that has arrived.
    // in case when command is accompanied with any type of data, it's packed into args[]
    public delegate bool CmdHandler(ECmd cmd, object[] args);

    /// <summary>
    /// _Last = 14 sits between TR and KO. Loops that stop at _Last therefore leave out KO, BR and
    /// JP.
    /// </summary>
    public enum ELangCode
    {
        /// <summary>
        /// The numeric values are stored and exchanged as codes, so existing numbers must not be
        /// renumbered.
        /// </summary>
        EN = 0,
        UP = 1,
        CN = 2,   //china
        CR = 3,   //chorwatia
        CZ = 4,   //chehg republic
        DE = 5,   //german
        DK = 6,   //denmark
        ES = 7,   //spanish
        FR = 8,   //franceh
        IT = 9,   //italy
        PL = 10,  //poland
        RU = 11,  //russia
        SR = 12,  //serbia
        TR = 13,  //turkey
        _Last = 14,
        KO = 15,  //korea
        BR = 16,  //brazil
        JP = 17,  //japan
    };

    public enum ECmd
    {
        None,
        RefreshPrograms,
        SwitchToPrograms,
        Continue,
    }

    /// <summary>
    /// Marked Flags, yet the values are sequential codes such as 3 = 1|2. A bitwise test cannot
    /// tell ControllerResourcesError apart from Unknown plus ControllerConfigFormatError.
    /// </summary>
    [Flags]
    public enum EMachineErr : long
    {
        None = 0,
        Unknown = 1,
        ControllerConfigFormatError = 2,
        ControllerResourcesError = 3,
        LoadDINError = 4,
        LoadSOffsetError = 5,
        PgmNotFound = 6,
        DownloadFirmareError = 7,
        DownloadMKError = 8,
        ControllerError = 9,
        ControllerInitError = 10,
        BlockSearchTargetPtReached = 11,
        G253Error = 12,
        JogMaxLimitError = 13,
        JogMinLimitError = 14,
        G252LimitError = 15,
        LoadKORError = 16,
        ControllerIPNotConfigured = 17,
        UnexpectedResponse = 18,
        EllipseNotSupported = 19,
        MissingXYLogField = 20
    }

    public enum EControllerStatus
    {
        /// <summary>
        /// Only Idle and Run have explicit values. The rest count upward from 1, so inserting a
        /// member shifts every later code.
        /// </summary>
        Idle = 0,
        Run = 1,
        DecelerationAbort,
        AbortWaitQuit,
        Abort,
        DecelerationInterrupt,
        Interrupt,
        DecelerationBlockJump,
        BlockJump,
        DecelerationPgmCallInterrupt,
        PgmCallInterrupt,
        DecelerationError,
        Error,
        CompensationTravel,
        Demo
    }
    public enum EAxis
    {
        X = 0,
        Y,
        Z,
        R,
        /// <summary>
        /// XY is not a single axis, so code that indexes arrays by EAxis has to handle it on its
        /// own.
        /// </summary>
        XY,   // bending limit allows this mode also
        Targeting,
        All
    }
    public enum EPageMode
    {
        Jog = 0,
        Homing = 6
    }
    public enum EZRetract
    {
        /// <summary>
        /// Numbering starts at 1, so default(EZRetract) is 0 and is not a defined member.
        /// </summary>
        DefinedDist = 1,
        Home = 2,
        None = 3
    };
    // status of lase regarding height regulation
    public enum EDistanceRegulation
    {
        // On: all times (raising, lowering, cutting, pierce)
        On = 0,
        // On in cut and freeze in leadin-on (raising, lowering and cutting)
        OnInCutAndFreezeInLeadin = 1,
        // On in positive and freeze in negative (raising and cutting)
        OnInPositiveAndFreezeInNegative = 2,
        // Off: always off
        Off = 3,
    }

    /// <summary>
    /// These are true bit flags, so both features can be set at once, giving 3.
    /// </summary>
    [Flags]
    public enum ESplMachineFeatures
    {
        None = 0,
        // value get from PField 98
        BlockSearch = 1,
        // value get from PField 26462
        PalletChanger = 2,
    }
    public enum EContourType
    {
        Large = 0,  //meaning head 1
        Medium = 1, //meaning head 2
        Small = 2   //meaning head 3
    }
    public enum EMsg
    {
        Override = 0,
        Prog = 1,
        ErrorPLCVersion = 2,
        ErrorHomingMode = 3
    }

    public enum ECutSpeed : int
    {
        Normal = 0,
        Reduced = 1
    }
    public enum EAcceleration : int
    {
        Normal = 0,
        Reduced = 1,
        High = 2
    }
    public enum ECommResult
    {
        Success,
        Cancelled,
        InCorrect,
        TimeOut,
        NotSent,
        Retry,
        AlreadyDownloaded
    }
    public enum ECutProcess
    {
        None,
        Cutting,
        SpecialCutting,
        Marking,
        SpecialMarking,
        Evapourating
    };
    public enum EProtectiveGlassCond
    {
        NoData,
        Contaminated,
        ContaminationPossible,
        Clean,
        Measuring
    }
    /// <summary>
    /// The values have gaps and are matched as codes, so an arithmetic range check cannot be used
    /// to validate them.
    /// </summary>
    public enum EPierceType
    {
        None = 0,
        Normal = 1,
        Peck = 3,
        MultipleStep = 20,
        MultipleStepAndPeck = 21,
        PowerVariedRamp = 22,
        DutyVariedRamp = 23,
        NozzleHeightVaried = 24,
        MultipleStepAndPowerRamp = 25,
        MultipleStepAndDutyRamp = 26,
        MultipleStepAndNozzleHeightRamp = 27,
        DotPunchPierce = 30
    }
}

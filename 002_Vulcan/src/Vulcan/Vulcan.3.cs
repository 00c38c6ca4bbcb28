/*
 * Declares the enumerations used across the application: the ETxt, ELaserMsg and EMsg name lists,
 * the ECmd command list, and the work offset, speed, step size, jog, master, edit, display,
 * selection and E enums. Nothing here runs; each type only fixes a set of names and their numbers.
 * Every member except those of EWorkOffsetMode takes its value from its position, starting at 0.
 * Inserting, removing or reordering a member therefore shifts the value of everything after it.
 * This matters wherever values are cast to or from integers or stored as numbers. Several enums
 * reuse the same member names, but each one is a separate type.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using Flux.API;

namespace Vulcan {
  /// <summary>
  /// Internal, so only this assembly can name it. The frame members run from 0 to 3,
  /// ProCutterProcess is 4, and Current is 5.
  /// </summary>
  internal enum ETxt {
    // Frames
    MachineMonitor, ProgramStatus, MachineStatus, ProcessMonitor,

    // ProCutter identifier
    ProCutterProcess,
    
    // Process monitor
    Current,
    Last,
    ProgramCycleTime,
    IdleTravelLength,
    Head1PiercingTime,
    Head2PiercingTime,
    Head1CuttingTime,
    Head2CuttingTime,
    Head1CuttingLength,
    Head2CuttingLength,
    LubricationHrs,
    TotalIdletravelLength,
    TotalMachineRunTime,
    TotalCuttingLength,
    TotalCuttingTime,
    /// <summary>
    /// TotalPierce is 20, so ActiveCuttingHead, which opens the machine monitor group below, is 21.
    /// </summary>
    TotalPierce,

    // Machine monitor
    ActiveCuttingHead,
    PeakPower,
    Frequency,
    DutyCycle,
    GasType,
    BeamModeIdx,
    Imageratio,
    Head1,
    Head2,
    AveragePower,
    FocusDist,
    NozzleHeight,
    GasPressure,
    NozzleTemp,
    NozzleCleanParams,
    CutLength,

    // ProCutter process
    ProtectiveWindowTemp,
    CuttingGasPressure,
    PurgeGasPressure,
    CollimatingLensTemp,
    FocusingLensTemp,
    HousingTemp,
    ActLensPos,
    DiffusedLaserLightInBeamPath,
    FocalLengthConfig,
    FocusOffsetCorrection,
    /// <summary>
    /// The digits in FixedOutput0 and FixedOutput20 are only part of their names and do not set
    /// their values, which are 47 and 48.
    /// </summary>
    FixedOutput0,
    FixedOutput20,

    // MC_ProcessMonitor
    NoHeadActive,
    Head1IsActive,
    Head2IsActive,
    BothHeadsActive,
    Reset,
    Plasma,
    SetValue,

    // Machine Settings, Authentication
    ResetAuthentication,
    EnterPwd,
    ResetPwd,
    ResetWrongPwd,    
    SaveAuthentication,
    SavePwd,
    SaveWrongPwd,

    // ProCutter machine monitor
    Humidity,
    WindowContamination,
    RestoreAuthentication,
    Restore,
    Save,
    TrumpfKL59,
    SealingGasPressure,

    // ImportSettings, Authentication
    Location,
    Name,
    Action,
    MachineInside,
    MachineOutside,
    WillBeProcessed,
    /// <summary>
    /// ETxt.Empty (76) and the later ETxt.SheetEmpty (87) are distinct from EMsg.Empty and
    /// EMsg.SheetEmpty; moving a value between the two enums needs an explicit cast and maps by
    /// number, not by name.
    /// </summary>
    Empty,
    WillBeUnloaded,
    CurrentProcessingSheet,
    NextPreparingSheet,
    ImportAuthentication,
    ExportAuthentication,
    ImportPwd,
    ImportWrongPwd,
    DistanceSensorTemperature,
    CuttingHeadTemperature,
    
    /// <summary>
    /// SheetInfo is 86; the two members after it take 87 and 88, even though a section comment and
    /// a blank line sit between them.
    /// </summary>
    SheetInfo,

    // Sheet setisfy
    SheetEmpty,
    

    // MC_OtherSettings
    CollimatorProtectionWindowContamination,

  }

  /// <summary>
  /// Values are set explicitly from 1 to 6 and none is 0, so default(EWorkOffsetMode) or an
  /// uninitialised field of this type holds 0, which matches no named member and for which
  /// Enum.IsDefined returns false.
  /// </summary>
  public enum EWorkOffsetMode {
    PositioningDiode = 1,
    NozzleCentre = 2,
    MachineZeroPoint = 3,
    Manual = 4,
    TwoPointEdgeDetection = 5,
    ThreePointEdgeDetection = 6,
  }

  /// <summary>
  /// Internal. Values follow position, for example Material 0, Varimode 7 and Name 8. Within each
  /// size group the entries come in Large, Medium, Small order.
  /// </summary>
  internal enum ELaserMsg {
    Material,
    Thickness,
    NozzleDiameter,
    GasType,
    SurfaceTreatment,
    Film,
    FocusDiameter,
    Varimode,
    Name,
    Width,
    Height,
    PartGap,
    /// <summary>
    /// Each contour size is followed by its AppMode member, so Large is 12, LargeAppMode 13, Medium
    /// 14 and so on, up to SmallAppMode at 17.
    /// </summary>
    Large,
    LargeAppMode,
    Medium,
    MediumAppMode,
    Small,
    SmallAppMode,
    CornerDwell,
    CornerDwellTime,
    CornerProcessing,
    LargeNoCornerProcAngle,
    MediumNoCornerProcAngle,
    SmallNoCornerProcAngle,
    LargeCornerDetours,
    MediumCornerDetours,
    SmallCornerDetours,
    /// <summary>
    /// Rounding radii come as a minimum and ideal pair for each size, while the other corner groups
    /// hold one member per size.
    /// </summary>
    LargeMinCornerRoundingRadius,
    LargeIdealCornerRoundingRadius,
    MediumMinCornerRoundingRadius,
    MediumIdealCornerRoundingRadius,
    SmallMinCornerRoundingRadius,
    SmallIdealCornerRoundingRadius,
    LargeMinCornerLoopingRadius,
    MediumMinCornerLoopingRadius,
    SmallMinCornerLoopingRadius,
  }

  /// <summary>
  /// Public; Edit is 0, so a default ECmd reads as Edit.
  /// </summary>
  public enum ECmd {
    Edit,
    Run,
    Simulate,
    Done,
    /// <summary>
    /// _unused_ takes the value 4, which places JogAxes at 5; removing it would lower every later
    /// command by one.
    /// </summary>
    _unused_,
    JogAxes,
    Play,
    Pause,
    Rewind,
    Start,
    Stop,
    SpeedControl,
    LaserDB,
    StepSize,
    Plus,
    Minus,
    AddPage,
    ClonePage,
    DeletePage,
    Cancel,
    WriteFields,
    WorkOffset, 
    ScreenSize,
    BlockSearch,
    SpeedOverride,
    MachineSettings,
    Back,
    AddRemnantCut,
    DeleteRemnantCut,
    RemnantSettings,
    Display,
    Sheet,
    Machine,
    PLCKeys,
    PLCMsg,
    Skip,
    ToSelected,
    Selected,
    Contour,
    Part,
    Apply,
    Save,
    GoTo,
    Segment,
    Next,
    Previous,
    Create,
    Rename,
    Delete,
    Search,
    Organize,
    AddCycle,
    Rectangle,
    Circle,
    Flange,
    Diagnostics,
    PFieldParameter,
    PFieldRead,
    PFieldWrite,
    SaveBackUp,
    LoadBackUp,
    Data,
    Log,
    Programs,
    Automatic,
    Manual,
    MoveInsert,
    RotateInsert,
    MoveInsertLeft,
    MoveInsertRight,
    MoveInsertUp,
    MoveInsertDown,
    Rotate90CW,
    Rotate90CCW,
    RotateCW,
    RotateCCW,
    MicroJoint,
    AddMicroJoint,
    ReduceMicroJoint,
    EnsureMicroJoint,
    MoveSliceLine,
    DeleteSliceLine,
    ScrapCut,
    CreateScrapCut,
    DeleteScrapCut,
    ContourSettings,
    EditTooling,
    PartStepSize,
    PartSettings,
    SkeletonCutSettings,
    Toggle,
    ImportPosition,
    FlipDirection,
    MoveApproach,
    LaserPageSettings,
    Renest,
    MoveLeft,
    MoveRight,
    MoveUp,
    MoveDown,
    SaveMK,
    HighlightMicroJoint,
    /// <summary>
    /// These X, Y and Z are ECmd members, separate from the EMsg members with the same names.
    /// </summary>
    X,
    Y,
    Z,
    JogSettings,
    Info,
    ConfirmShutdown,
    ShutdownWindows,
    RestartVulcan,
    ContinueRunning,
    CloseVulcan,
    RestartSmartCore,
    ShutdownSmartCore,
    RestartSmartCoreError,
    WorkOffsets,
    Download,
    ImportDXF,
    FromDXF,
    CreateJob,
    UseExternalKeys,
    Continue,
    Abort,
    ErrorLogBook,
    Register,
    BlockInput,
    ReCompute,
    Homing,
    SaveLayouts,
    Traverse,
    SysPrograms,
    ProgramControlKeys,
    PierceEnd,
    RetraceForward,
    RetraceReverse,
    AlarmOverride,
    BlockStopOn,
    StopAfterPierce,
    MarkingOn,
    EvaporatingOn,
    EmissionOn,
    More,
    AdjustOverride,
    About,
    Version,
    RestoreDefaults,
    SaveAsDefaults,
    IncreaseGasPressure,
    DecreaseGasPressure,
    BoundaryCheck,
    Copy,
    Paste,
    License,
    UpdateLicense,
    ReleaseLicense,
    RestoreAngle,
    Import,
    Export,
    Time,
    Power,
    Down,
    OscillatorData,
    TestPFields,
    Mode,
    Help,
    Restart,
    DisplayDefaults,
    AddPart,
    UpdateDB,
    LoadPLC,
    DFCOn,
    ShutdownVulcan,
    ProductionPlan,
    AddPlan,
    SequenceUp,
    SequenceDown,
    StopOnSheet,
    LumiMeasureLogBook,
    SaveParams,
    LockEditing,
  }

  /// <summary>
  /// Ordered fastest first, so Fast is 0 and Slow is 2, while EStepSize below runs the other way,
  /// from Small at 0 to Large at 2.
  /// </summary>
  internal enum ESpeed { Fast, Medium, Slow }

  public enum EStepSize { Small, Medium, Large }

  /// <summary>
  /// None sits at 4 rather than 0, so a default EJogMode is Modal, not None.
  /// </summary>
  public enum EJogMode { Modal, Step, TargetPoint, Homing, None, Ramp, Single, Spot, Continuous }

  /// <summary>
  /// Setup is 0, so a default EMasterMode is Setup; _unused_ takes 6 between Configure (5) and Off
  /// (7).
  /// </summary>
  public enum EMasterMode {
    Setup, Create, Programs, Controls, Run, Configure, _unused_, Off
  }

  /// <summary>
  /// EMode.Part is 2 while ESelectionMode.Part is 0, so casting one enum to the other maps Part to
  /// a different name; Contour is 1 in both.
  /// </summary>
  internal enum EMode { Segment, Contour, Part }

  internal enum EPFieldDisplayMode { Permanent, Consecutive }

  internal enum ESelectionMode { Part, Contour, Tooling, Skeleton, Sequence }

  /// <summary>
  /// Members name end of input, error, comment, identifier, newline, whitespace and the brace and
  /// parenthesis marks; EOF is 0, so a default value of this type is EOF.
  /// </summary>
  public enum E {
    EOF,
    Error,
    Comment,
    Identifier,
    NewLine,
    Whitespace,
    OpenBrace,
    CloseBrace,
    OpenParen,
    CloseParen,
  }

  /// <summary>
  /// Public. SpeedOverride is 0 and InvalidProgram is 1. Members with trailing comments note the
  /// text or screen they relate to; the rest carry only their name.
  /// </summary>
  public enum EMsg {
    SpeedOverride, 
    InvalidProgram, // Program in an invalid directory
    ImportPosition, // Current head position to be used when 'Machine' is selected for osilator data 
    WorkOffsetDownloadErr, // 'Work Offsets' download error
    WorkOffsetDownloadDone, // 'Work Offsets' download done
    FileMissing, // File missing
    JogMode, // Jog mode
    NCRState, // NCR state
    MachineSettingsDownloadErr, // 'Machine Settings' download error
    LaserPageExists, // 'Layout' page exists
    SmartFunctions, // 'Global Parameters'
    Text, // Text
    Microjoint, // Microjoint
    MicrojointWidth, // microjoint Width
    PierceMethod, // Piercing method
    CutMethod, // Cutting method
    LaserEnd, // Start or stop cutting after a pierce
    ZRetractHeight, // Z Retract Height
    SheetEmpty,
    UserLevel,
    User,
    Password,
    BlockSearchActive, // 'Block search active' popup message
    WritePFieldsDone, // 'Processing parameters downloaded' popup message
    WritePFieldsError, // 'Pfields download fail' popup message
    Pierce, // 'Piercing' section title
    CutCondition, // 'Cutting condition' text
    ApplyToSimilarContours, // Apply to similar contours' text
    Move, // Move section header
    Rotate, // Rotate section header
    StepSizes, // Section header for 'Step sizes'
    MoveSliceLineErr,
    SheetCuttingRules, // 'Sheet cutting rules' - MCPicture
    CreateSheetCut, // 'Create sheet cut' msg - Operator->Input
    XSpacing, // 'X Spacing' msg - Operator->Input
    YSpacing, // 'Y Spacing' msg - Operator->Input
    CreateRemainderSheet, // 'Create remainder sheet' msg - Operator->Input
    MinRemSheetWidth, // 'Min remainder sheet width' msg - Operator->Input
    FinalXCutOffset, // 'X Offset' msg - Operator->Input
    ProcessSheetCutAfterAllParts, // 'Process sheet cut after all parts' msg - Operator->Input
    SheetCutParams, // 'Sheet cut parameters' text - Operator->Input      
    SheetEdgeMicroJointGap, // 'Sheet edge microjoint gap' msg - Operator->Input
    PartEdgeMicroGap,// 'Part edge microjoint gap' msg - Operator->Input
    PartEdgePierceDistance,
    SheetEdgeMeasuringDistance, // 'Sheet- Edge measuring distance' msg - Operator->Input
    SheetEdgeOverTravel,
    SheetSize,
    SheetMargin,
    SheetGrain,
    Vaporize, // 'Vaporize marked lines' msg - Operator->Input
    PartGap,
    ContourMicrojointWidth,
    ScrapCutGridSize,
    ScrapCutAppLength,
    LaserSequence,
    RouteTraverse,
    WorkSupportConfiguation,
    SheetLoadingTolerance, // 'Sheet loading tolerance' - Operator->Input
    ImportSettings,
    DXFSettings,
    SplineConversion,
    LayerMapping,
    WorkOffsets,
    Cutting,
    PierceSettings,
    CornerProcessing,
    ScrapCutting,
    LaserMarking,
    MicrojointSettings,
    ElementOrdering,
    FinishingRules,
    LaserPathCut,
    LaserCut,
    Approach,
    ApproachLength,
    ApproachRadius,
    ApproachAngle,
    StitchCut,
    PointCut,
    ScrapGridSize,
    ScrapCut,
    TrimExists,
    TrimNoExists,
    SkeletonExists,
    SliceCutNoSelectedToDelete,
    SliceCutNoSelectedToMove,
    DeleteFinishRule, // 'Delete finish rule' popup message
    FinishRuleIndex,
    ConfirmMoveApproach, // 'Confirm move approach' popup message
    OtherSettings, // 'Other Settings' text
    PFieldIndex,
    PFieldValue,
    WrongPassword,
    NestingInProgress,
    NestingDone,
    SelectApproach,
    SelectAppTargetPt,
    RemnantAlreadyExists,
    CannotAddRemnant,
    NoMicrojoint,
    ConfirmDelete,
    ConfirmSaveChanges,
    LaserDatabase,
    DCAPage,
    HeightControl,
    PierceBeamMsg,
    CoolTime,
    SideAirBlow,
    BurrClean,
    LeadIn,
    PreHole,
    FlyControl,
    RetraceLeadIn,
    FrogJump,
    FreezeHC,
    EndParam,
    PierceID,
    PierceHC,
    PierceBeam,
    PierceCoolTime,
    PierceAirBlow,
    PierceBurrClean,
    CutProcess,
    CutContour,
    CutHC,
    CutLeadIn,
    CutPreHole,
    CutFlyControl,
    CutRetraceLeadIn,
    EndID,
    EndZRetract,
    EndFrogJump,
    EndFreezeHC,
    EndParamUse,
    EndBeam,
    EndBeamMsg,
    Advanced,
    ConfirmDownloadToNC, // 'Confirm download to NC' message
    Sheets,
    Size,
    MinQuantity,
    MaxQuantity,
    Quantity,
    Priority,
    Grain,
    Margin,
    Group,
    Parts,
    MaterialSettings,
    JobDetails,
    Id,
    Rotation,
    /// <summary>
    /// Name also exists in ETxt and ELaserMsg; each is a separate type, so code must qualify which
    /// enum it uses.
    /// </summary>
    Name,
    JobCreationInProgress,
    JobCreated,
    NoJobCreated,
    RunningStatus,
    ErrMsg,
    ErrNum,
    ErrClass,
    DateTime,
    RegisterVulcan,
    RegisteredTo,
    SerialNumber,
    RegistrationInfo,
    InitializationFail,
    Registering,
    InvalidSerialNo,
    InvalidUser,
    ApproachEscapeSettings,
    ConfirmDeletePart,
    PageNotFound,
    JobSizeBiggerThanMachineSize,
    LineNotFound,
    UnNestedParts,
    NoPartsSelected,
    MinRemainderSheetWidth,
    CutOffset,
    CutMeasureDist,
    PierceDist,
    MachineControl,
    PalletControl,
    ServiceProgram,
    Vulcan,
    FluxCore,
    PLC,
    SmartCore,
    DeleteSection,
    SectionIndex,
    DeleteSplitter,
    SplitterIndex,
    RemnantCut,
    CutRemnantCut,
    SavedAsDefaults,
    LoadPgm,
    FrequencyRamp,
    PierceFrequencyRamp,
    CopyTableValues,
    PasteTableValues,
    InvalidTable,
    LaserPage,
    SheetsUsed,
    LicenseExpiryDays,
    LicenseExpiryToday,
    SerialKey,
    ExpiryDate,
    LicensedTo,
    FeaureList,
    UpdatingLicense,
    LicenseUpdateFailed,
    CheckInternetConnection,
    ReleasingLicense,
    ReleaseSuccess,
    ConfirmLicenseRelease,
    ReleaseLicenseFailed,
    Step, 
    Speed,
    Cut,
    End,
    ConfigFile,
    ResourceFile,
    PLCFile,
    MKFile,
    ZykFiles,
    ControllerStatus,
    WaitForController,
    ControllerReady,
    Power,
    GasPressure,
    GasType,
    NozzleHeight,
    FocalDistance,
    BlockNumber,
    LineNumber,
    Material,
    Thickness,
    NozzleDiameter,
    SurfaceTreatment,
    Film,
    SaveAs,
    ExhaustSystemInfoUpdated,
    ExhaustSystemInfoNotUpdated, 
    RampCycles,
    LytCheckedOut,
    /// <summary>
    /// The six one-letter members on this line take consecutive values in the order X, Y, Z, S, T,
    /// M.
    /// </summary>
    X, Y, Z, S, T, M,
    Time,
    QtyDone,
    MofN,
    MissingOscillatorData,
    ReloadSheet,
    CutMacMissing, // CutMac.ini not found
    LaserDBExported,
    AddRampCycle,
    /// <summary>
    /// Power1 to Power6 are six members and Time12 to Time56 are five, whose names pair adjacent
    /// digits from 1-2 to 5-6.
    /// </summary>
    Power1, Power2, Power3, Power4, Power5, Power6,
    Time12, Time23, Time34, Time45, Time56,
    GatingFrequency,
    PulsePower,
    DeleteCycle,
    CycleNumber,
    FileImported,
    InternalComment,
    TechnologyData,
    Lens,
    NozzleType,
    NanoJoints,
    Reduced,
    SynchronizedSwitch,
    Normal,
    PowerControl,
    FrequencyControl,
    NormalPierce,
    Widen1,
    Widen2,
    Geometry,
    Point,
    Hard,
    Cycle,
    LesserThanXNegLimit,
    GreaterThanXPosLimit,
    LesserThanYNegLimit,
    GreaterThanYPosLimit,
    LesserThanZNegLimit,
    GreaterThanZPosLimit,
    Monitor,
    LoadBackup,
    LoadingPgmInProgress,
    ProgramResume,
    LoadBackupError,
    Commonline,
    LoadDB,  
    ErrorSaveSettings,
    GeometryCounter,
    BlockSearchCounter,
    SaveDB,
    RevertingChanges,
    RestoringDefaults,
    ActualSpeed,
    AveragePower,
    Frequency,
    NozzleDistance,
    XPosition, YPosition, ZPosition,
    XSpeed, YSpeed, ZSpeed,
    LDMId,
    LTTDataExists,
    MachineMismatchError,
    DefaultsMode,
    LTTSelection,
    SaveChanges,
    Importing,
    SaveLyt,
    MissingLaserPage,
    UpdatingLTT,
    LaserDBUpdated,
    Machine,
    /// <summary>
    /// Members marked as ProCutter special are spread through the list rather than grouped, so each
    /// one's value depends on every member declared above it.
    /// </summary>
    LaserPower, // ProCutter special
    LaserDevice, // ProCutter special
    LaserHead,  // ProCutter special
    ErrorRestoringDefaults,
    InvalidTT,
    ApplyToFocusDiameter,
    UnhandledCodes,
    LoadTrumpfLTT, // ProCutter special
    ApplyToVarimode,
    ErrorMaxStorage, // ProCutter special
    EditRampCycle,
    SaveSettings, // ProCutter special
    OEMPLCVersion, // ProCutter special
    LoadPLC, // ProCutter special
    ErrorLoadPLC, // ProCutter special
    LaserHeads, // ProCutter special
    InputError,
    LaserDBEmpty,
    ConfirmShutDown,    
    /// <summary>
    /// There is no Frequency1 member; the plain Frequency member appears earlier in the list.
    /// </summary>
    Frequency2, Frequency3, Frequency4, Frequency5, Frequency6,
    State,
    Program,
    Actual,
    Target,
    NoProdPlanSelected,
    NoActivePP,
    Nozzle,
    DeletePrompt,
    ShutDownMsg,
    ErrorOnSaveDefaults,
    MarginOverSize,
    SaveParams,
    SaveParamsDone,
    SaveParamsError,
    MarkRemainderSheet, // 'Mark remainder sheet' - Operator->Input
    CornerTreatment, // MCPicture
    AutoCompute, // Automatically Compute
    Treatment,
    Radius,
    DwellTime,    
    LoadLST,    
    NozzleInfo,
    DAOutput,
    Feedback,
        EstimateTime,
        RunningTime,
    Empty,
    /// <summary>
    /// RecomputeTooling is the last member and has no trailing comma, so a member appended after it
    /// needs a comma added here.
    /// </summary>
    RecomputeTooling
  };

}

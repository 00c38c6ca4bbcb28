/*
 * Holds shared UI state as static members: theme brushes, fonts, fixed sizes, the display
 * language, names for UI elements and the current production plan. It also holds the import
 * routine that brings program and plan files into the working folders. Setting Language, or any
 * font property except PromptBoxFont, raises the static PropertyChanged event, and setting
 * PlanInfo raises PlanInfoChanged, so listeners learn of changes without holding an instance.
 * DoImport reads files picked in a dialog or passed in and checks each for a production plan
 * against the import mode. It then asks once before overwriting, writes each plan's sub-programs
 * into a folder per plan, and finally copies the collected files to their destination folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Media;
using System.ComponentModel;
using Flux.API;
using System.Windows;
using System.Windows.Threading;
using System.Windows.Controls;

using CAMLib;
using PelbeRex;

namespace CUILib
{
    public static class UILib
    {
        /// <summary>
        /// A public field rather than a property, so assigning it raises no notification; it starts
        /// as a SolidColorBrush with its default colour and is not frozen.
        /// </summary>
        public static Brush BackgroundBrush = new SolidColorBrush();

        public static bool IsTesting { get; set; } = false;

        // Default language is English
        private static string mLanguage = "EN";
        /// <summary>
        /// Setting the same code again returns early, so PropertyChanged fires only on a real
        /// change; the comparison is ordinal and case-sensitive, so "en" counts as a change from
        /// "EN".
        /// </summary>
        public static string Language
        {
            get => mLanguage;
            set
            {
                if (mLanguage == value) return;
                mLanguage = value;
                FirePropertyChanged("Language");
            }
        }

        public static Color32 Blue => new Color32(1, 0, 0, 255);
        /// <summary>
        /// Passes the same byte three times to the Color32 constructor: Gray(128) gives new
        /// Color32(128, 128, 128).
        /// </summary>
        public static Color32 Gray(byte b) => new Color32(b, b, b);

        #region Properties -- UI related
        /// <summary>
        /// Members are numbered in declaration order from zero, so inserting one anywhere but the
        /// end renumbers every member after it; anything that stores or compares these values as
        /// numbers would then see different names.
        /// </summary>
        public enum EVNames
        {
            HomePage, BtnYes, ImgLogo,
            XPosJogUpFast1, XPosJogMedium2, XPosJogUpSlow3,
            XNegJogDownFast1, XNegJogMedium2, XNegJogDownSlow3,
            YPosJogUpFast1, YPosJogMedium2, YPosJogUpSlow3,
            YNegJogDownFast1, YNegJogMedium2, YNegJogDownSlow3,
            ZPosJogUpFast1, ZPosJogMedium2, ZPosJogUpSlow3,
            ZNegJogDownFast1, ZNegJogMedium2, ZNegJogDownSlow3,
            BtnXStart, BtnYStart, BtnZStart,
            BtnXStop, BtnYStop, BtnZStop,
            VTJogPage, HomingDialog, RBtnX, RBtnY, RBtnZ,
            BtnStart, BtnStop, WorkOffsetDialog, TBlkX, TBlkY,
            BtnDone, BtnCancel, SpeedOverrideDialog,
            JogSettingsDialog, NEditFastStep, NEditMediumStep, NEditSlowStep,
            NEditFastSpeed, NEditMediumSpeed, NEditSlowSpeed, BtnDiagnostics,

            PFieldDisplay,
            /// <summary>
            /// The NEditPField members come in 32 pairs, 0 through 31 each followed by 0 or 1,
            /// giving 64 members.
            /// </summary>
            NEditPField00, NEditPField01,
            NEditPField10, NEditPField11,
            NEditPField20, NEditPField21,
            NEditPField30, NEditPField31,
            NEditPField40, NEditPField41,
            NEditPField50, NEditPField51,
            NEditPField60, NEditPField61,
            NEditPField70, NEditPField71,
            NEditPField80, NEditPField81,
            NEditPField90, NEditPField91,
            NEditPField100, NEditPField101,
            NEditPField110, NEditPField111,
            NEditPField120, NEditPField121,
            NEditPField130, NEditPField131,
            NEditPField140, NEditPField141,
            NEditPField150, NEditPField151,
            NEditPField160, NEditPField161,
            NEditPField170, NEditPField171,
            NEditPField180, NEditPField181,
            NEditPField190, NEditPField191,
            NEditPField200, NEditPField201,
            NEditPField210, NEditPField211,
            NEditPField220, NEditPField221,
            NEditPField230, NEditPField231,
            NEditPField240, NEditPField241,
            NEditPField250, NEditPField251,
            NEditPField260, NEditPField261,
            NEditPField270, NEditPField271,
            NEditPField280, NEditPField281,
            NEditPField290, NEditPField291,
            NEditPField300, NEditPField301,
            NEditPField310, NEditPField311,

            NumericKeyboard, AlphaNumericKeyboard,
            BtnAlphaKeyBrd1, BtnAlphaKeyBrd2, BtnAlphaKeyBrd3,
            BtnAlphaKeyBrd4, BtnAlphaKeyBrd5, BtnAlphaKeyBrd6,
            BtnAlphaKeyBrd7, BtnAlphaKeyBrd8, BtnAlphaKeyBrd9,
            BtnAlphaKeyBrd0, BtnAlphaKeyBrdMinus, BtnAlphaKeyBrdEquals,
            BtnAlphaKeyBrdBackSpace, BtnAlphaKeyBrdUp,
            BtnAlphaKeyBrdq, BtnAlphaKeyBrdw, BtnAlphaKeyBrde,
            BtnAlphaKeyBrdr, BtnAlphaKeyBrdt, BtnAlphaKeyBrdy,
            BtnAlphaKeyBrdu, BtnAlphaKeyBrdi, BtnAlphaKeyBrdo,
            BtnAlphaKeyBrdp, BtnAlphaKeyBrdDecimal,
            BtnAlphaKeyBrdDivide, BtnAlphaKeyBrdLeft, BtnAlphaKeyBrdRight,
            BtnAlphaKeyBrda, BtnAlphaKeyBrds, BtnAlphaKeyBrdd,
            BtnAlphaKeyBrdf, BtnAlphaKeyBrdg, BtnAlphaKeyBrdh,
            BtnAlphaKeyBrdj, BtnAlphaKeyBrdk, BtnAlphaKeyBrdl,
            BtnAlphaKeyBrdLessThan, BtnAlphaKeyBrdGreaterThan, BtnAlphaKeyBrdDown,
            BtnAlphaKeyBrdCaps, BtnAlphaKeyBrdz, BtnAlphaKeyBrdx,
            BtnAlphaKeyBrdc, BtnAlphaKeyBrdv,
            BtnAlphaKeyBrdb, BtnAlphaKeyBrdn, BtnAlphaKeyBrdm,
            BtnAlphaKeyBrdComma, BtnAlphaKeyBrdEscape, BtnAlphaKeyBrdHash,
            BtnAlphaKeyBrdColon, BtnAlphaKeyBrdSpace,

            NEditX, NEditY, NEditZ, BtnMinus, BtnPlus,

            DiagnosticsWnd, VersionInfoDlg, BackupDlg, LoadBackUp,
            CreateVertBar,

            SearchTB, SearchBtn,
            WndJobSettings, IdCtrl, NameCtrl, SizeCtrl, QuantityCtrl, PriorityCtrl,
            GrainCtrl, RotationCtrl, GroupCtrl, CommonlineCtrl,
            MarginCtrl, MaterialCtrl, ThicknessCtrl, NozzleDiameterCtrl,
            GasTypeCtrl, SurfaceTreatmentCtrl, FilmCtrl,
            PartGapCtrl, JobVertBar,

            SaveAsDlg,

            SimulateWnd, BtnPlay, BtnPause, BtnRewind, BtnSpeedControl,
            RemnantCutSettingsWnd, NEditCutMeasureDist, NEditCutOffset,
            NEditMinRemnantSheetWidth, NEditPierceDist,
            MaterialCBox, ThicknessCBox, NozzleDiameterCBox, GasTypeCBox,
            SurfaceTreatmentCBox, FilmCBox, PierceIDCBox, ProcessCBox,
            ContourCBox, HeightcontrolCBox, EndIDCBox,
            HeightcontrolChkBox, BeamChkBox, CooltimeOFFChkBox, SideairblowChkBox,
            BurrcleanChkBox, FrequencyRampChkBox, LeadINChkBox, PreholeChkBox,
            FlycontrolChkBox, LeadInRetraceChkBox, RemnantCutChkBox,
            FrogjumpChkBox, FreezeHCChkBox, EndparamChkBox, EndBeamChkBox,
            HasWireJointChkBox, NEditZRetract, NEditWireJointWidth,

            SmallChkBox, MediumChkBox, LargeChkBox,
            NEditMoveSmall, NEditRotateSmall,
            NEditMoveMedium, NEditRotateMedium,
            NEditMoveLarge, NEditRotateLarge,
            NameCBox,
            
            //Scrap window
            NEditPartGap, NEditWirejointWidth, NEditScrapGridSize, NEditScrapGridAppLength,
            NEditSliceSheetXSpacing, NEditSliceSheetYSpacing, NEditFinalCutXOffset,
            NEditSliceJointGapSheet, NEditSliceJointGapPart, NEditSlicePierceDistFromPart,
            NEditSliceMeasureDist, NEditSliceOvertravel,
            SliceSheetChkBox, CreateRemnantSheetChkBox, SliceAtEndChkBox,

            DisplayDlgWnd, SheetChkBox, MachineChkBox, TraverseChkBox,

            ProgramControlsDlg,
            LargeAppModeChkBox, MediumAppModeChkBox, SmallAppModeChkBox,
            CornerDwellChkBox, NEditCornerDwellTime,
            NEditLargeNoCornerProcAngle,
            NEditMediumNoCornerProcAngle,
            NEditSmallNoCornerProcAngle,
            LargeCornerDetoursCBox,
            MediumCornerDetoursCBox,
            SmallCornerDetoursCBox,
            NEditLargeMinCornerRoundingRadius,
            NEditLargeIdealCornerRoundingRadius,
            NEditMediumMinCornerRoundingRadius,
            NEditMediumIdealCornerRoundingRadius,
            NEditSmallMinCornerRoundingRadius,
            NEditSmallIdealCornerRoundingRadius,
            NEditLargeMinCornerLoopingRadius,
            NEditMediumMinCornerLoopingRadius,
            NEditSmallMinCornerLoopingRadius,

            MarkRemainderSheetChkBox,

            BtnSavePFields,
        }

        #region Size, Font
        /// <summary>
        /// Backing fields for the two lazily built brushes and the five notifying fonts; the brush
        /// fields stay null until their getters first run.
        /// </summary>
        private static Brush sDwgCtrlBackground;
        private static Brush sUIReadOnlyBgrd;
        private static FontFamily mBigFont;
        private static FontFamily mJogAxesTextFont;
        private static FontFamily mMonospacedFont;
        private static FontFamily mSmallFont;
        private static FontFamily mToolbarFont;

        /// <summary>
        /// Getter-only properties with initializers, so each keeps its value for the life of the
        /// process.
        /// </summary>
        public static double Size5 { get; } = 5;
        public static double Size10 { get; } = 10;
        public static double Size14 { get; } = 14;
        public static double Size15 { get; } = 15;
        public static double Size17 { get; } = 17;
        public static double Size19 { get; } = 19;
        public static double Size20 { get; } = 20;
        public static double Size24 { get; } = 24;
        public static double Size27 { get; } = 27;
        public static double Size30 { get; } = 30;
        public static double Size50 { get; } = 50;

        /// <summary>
        /// Built on first read and then frozen; a frozen WPF brush cannot be modified and can be
        /// used from any thread, so later reads return that same instance.
        /// </summary>
        public static Brush DwgCtrlBackground
        {
            get
            {
                if (sDwgCtrlBackground == null)
                {
                    sDwgCtrlBackground = new SolidColorBrush(Color.FromRgb(180, 180, 188));
                    sDwgCtrlBackground.Freeze();
                }

                return sDwgCtrlBackground;
            }
        }

        /// <summary>
        /// Same lazy build-and-freeze pattern, but the colour is parsed from a hex string; the cast
        /// holds because BrushConverter yields a SolidColorBrush for a colour string.
        /// </summary>
        public static Brush UIReadOnlyBgrd
        {
            get
            {
                if (sUIReadOnlyBgrd == null)
                {
                    sUIReadOnlyBgrd = (SolidColorBrush)new BrushConverter().ConvertFrom("#FF4E4E4D");
                    sUIReadOnlyBgrd.Freeze();
                }

                return sUIReadOnlyBgrd;
            }
        }

        /// <summary>
        /// Unlike Language, the font setters raise PropertyChanged on every assignment, even when
        /// the new value equals the old one.
        /// </summary>
        public static FontFamily BigFont
        {
            get => mBigFont;
            set
            {
                mBigFont = value;
                FirePropertyChanged("BigFont");
            }
        }

        public static FontFamily JogAxesTextFont
        {
            get => mJogAxesTextFont;
            set
            {
                mJogAxesTextFont = value;
                FirePropertyChanged("JogAxesFont");
            }
        }

        public static FontFamily MonospacedFont
        {
            get => mMonospacedFont;
            set
            {
                mMonospacedFont = value;
                FirePropertyChanged("MonospacedFont");
            }
        }

        /// <summary>
        /// A plain auto-property, so assigning it raises no PropertyChanged and listeners of that
        /// event are not told of the change.
        /// </summary>
        public static FontFamily PromptBoxFont { get; set;  }

        public static FontFamily SmallFont
        {
            get => mSmallFont;
            set
            {
                mSmallFont = value;
                FirePropertyChanged("SmallFont");
            }
        }

        public static FontFamily ToolbarFont
        {
            get => mToolbarFont;
            set
            {
                mToolbarFont = value;
                FirePropertyChanged("ToolbarFont");
            }
        }
        #endregion

        #region COLORS
        /// <summary>
        /// None of the brushes in this region has an initializer or raises a notification; each
        /// stays null until assigned, and a reassignment reaches only code that reads the property
        /// afterwards.
        /// </summary>
        public static Brush AlphaKeyBoardBgrd { get; set; }
        public static Brush AlphaNumKeyBoardBtnBgrd { get; set; }
        public static Brush AxisLineBrush { get; set; }
        public static Brush AxisLetterTxt { get; set; }
        public static Brush AxisTargetPtTxt { get; set; }

        public static Brush BtnStyleBgrd { get; set; }
        public static Brush BtnStylePressedBorder { get; set; }

        public static Brush CheckBoxTxt { get; set; }
        public static Brush ComboBoxArrow { get; set; }
        public static Brush ComboBoxBorder { get; set; }
        public static Brush ComboBoxDisabledFgrd { get; set; }
        public static Brush ComboBoxDropDownBgrd { get; set; }
        public static Brush ComboBoxItemKeyboardFocused { get; set; }
        public static Brush ComboBoxItemMouseOver { get; set; }
        public static Brush ComboBoxItemSelected { get; set; }
        public static Brush CtrlBgrd { get; set; }
        public static Brush CtrlBorder { get; set; }
        public static Brush CtrlsBtnsBgrd { get; set; }
        public static Brush CtrlsBtnsPressedBgrd { get; set; }
        public static Brush CtrlsBtnsPressedForegrd { get; set; }
        public static Brush CtrlsPageBgrd { get; set; }
        public static Brush CtrlsPageTitle { get; set; }

        public static Brush DimBrush { get; set; }
        public static SolidColorBrush DlgBgrdBrush { get; set; }
        public static SolidColorBrush DlgCaptionBorder { get; set; }

        public static Brush FocusBgrd { get; set; }
        public static Brush FolderViewBgrd { get; set; }
        public static Brush FolderViewCellBgrd { get; set; }
        public static Brush FolderViewCellBgrd2 { get; set; }
        public static Brush FolderViewCellSelected { get; set; }
        public static Brush FolderViewErrorTB { get; set; }

        public static Brush FTPanelFindBoxBorder { get; set; }
        public static Brush FTPanelScrollBarThumb { get; set; }

        public static Brush GridViewHeader { get; set; }

        public static Brush HeaderText { get; set; }

        public static Brush InnerFrameBgrd { get; set; }
        public static Brush InnerFrameTxt { get; set; }

        public static Brush JogPanelBgrd { get; set; }

        public static Brush KeyBoardBgrd { get; set; }

        public static Brush LargeButtonStackBgrd { get; set; }
        public static Brush Level2Bgrd { get; set; }
        public static Brush Level3Bgrd { get; set; }
        public static Brush ListViewBorder { get; set; }
        public static Brush ListViewItemHover { get; set; }
        public static Brush ListViewItemSelected { get; set; }
        public static Brush LostFocusBgrd { get; set; }

        public static Brush MacInfoTabBgrd { get; set; }
        public static Brush MacInfoTabBorder { get; set; }
        public static Brush MacSettingsInnerBgrd { get; set; }
        public static Brush MacSettingsInnerTxt { get; set; }
        public static Brush MacSettingsOuterBgrd { get; set; }
        public static Brush MacSettingsOuterTxt { get; set; }
        public static Brush MacSettingsUnitTxt { get; set; }
        public static Brush MaskClr { get; set; }
        public static Brush MenuItemSelected { get; set; }
        public static Brush ModeKnobBgrd { get; set; }
        public static Brush ModeKnobPanel { get; set; }

        public static Brush NumKeyBoardBtnBgrd { get; set; }

        public static Brush OuterFrameBgrd { get; set; }
        public static Brush OuterFrameTxt { get; set; }

        public static Brush PopupDlgHeader { get; set; }
        public static Brush ProgressBarStroke { get; set; }
        public static Brush PromptBoxBgrd1 { get; set; }
        public static Brush PromptBoxBgrd2 { get; set; }
        public static Brush PromptBoxBgrd4 { get; set; }
        public static Brush PromptBoxFooter { get; set; }
        public static Brush PromptBoxRLine { get; set; }

        public static Brush RadioBtnBgrd { get; set; }
        public static Brush RadioBtnBorder { get; set; }
        public static Brush RadioBtnBullet { get; set; }
        public static Brush RoundedBtnBgrd { get; set; }
        public static Brush RunPageBgrd { get; set; }

        public static Brush ScrollBarThumb { get; set; }
        public static Brush SeparatorClr { get; set; }
        public static Brush SettingsHeader { get; set; }
        public static Brush SliderDecrease { get; set; }
        public static Brush SliderIncrease { get; set; }

        public static Brush TabItemSelected { get; set; }
        public static Brush TextBrush { get; set; }
        public static Brush TextBoxSelection { get; set; }
        public static Brush ToastBgrd { get; set; }
        public static Brush ToastTxt { get; set; }
        public static Brush ToggleBtnCheckedBgrd { get; set; }
        public static Brush TreeViewBgrd { get; set; }
        public static Brush TreeViewItemSelected { get; set; }

        public static Brush WndBgrd { get; set; }

        #endregion

        public static double IncrementalStepSize { get; set; }
        public static string CheckMark { get; set; }
        #endregion

        #region INotifyPropChanged
        public static event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The sender is null because the event is static and there is no instance; the
        /// null-conditional call makes firing with no subscribers do nothing.
        /// </summary>
        private static void FirePropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(null, new PropertyChangedEventArgs(propertyName));
        }
        #endregion

        #region Functions
        /// <summary>
        /// Hooks that are null until assigned from outside this class; none of them is invoked in
        /// the code here.
        /// </summary>
        public static Func<string, string> UpdatePng;
        public static Action<string> UpdateStatus;
        public static Action<ProductionPlanInfo> UpdateQuantity;
        public static Action UpdateLTT;

        public static event Action PlanInfoChanged;

        private static ProductionPlanInfo sPlanInfo = null;
        /// <summary>
        /// Raises PlanInfoChanged on every assignment, including null or the same plan again, so
        /// subscribers get repeated and empty notifications too.
        /// </summary>
        public static ProductionPlanInfo PlanInfo
        {
            get => sPlanInfo;
            set
            {
                sPlanInfo = value;
                PlanInfoChanged?.Invoke();
            }
        }
        public static bool IsProdPlanExpanded { get; set; } = false;
        public static List<Tuple<string, string>> FilesInfo { get; set; } = new List<Tuple<string, string>>();

        /// <summary>
        /// DoImport checks this list, by Program and ignoring case, to ask before re-importing a
        /// plan already present; DoImport itself never adds to it.
        /// </summary>
        public static List<ProductionPlan> ProductionPlans { get; set; } = new List<ProductionPlan>();

        /// <returns>
        /// ("",null,"") when the user cancels picking files,
        /// too many production plans are picked or the user declines to overwrite existing files.
        ///
        /// ("",productionPlans,"") when there was an error importing
        /// files.
        ///
        /// (pickedFolder,productionPlans,firstFile) otherwise.
        /// </returns>
        public static (string folder, List<ProductionPlan> productionPlans, string firstFile)
                            DoImport(bool iDXFView = false, bool iCheckProdPlan = false,
                                     int prodPlanCnt = 0,
                                     string[] files = null, string savePath = null)
        {
            string[] selectedFiles = null;
            string pickedFolder = "";
            string firstFilePicked = "";
            bool copyFiles;

            // With no files given, a multi-select dialog opens whose filter is the DXF pattern
            // when iDXFView is set, else the .lst pattern when iCheckProdPlan is set, else the
            // configured extensions joined with semicolons; iDXFView wins if both flags are set.
            if (files == null)
            {
                // Pick files to import
                FileOpenDlg dlg = new FileOpenDlg(EMsg.ImportFiles.X(), Settings.ImportFolder,
                                                  iDXFView ?
                                                  "*.dxf" :
                                                  (iCheckProdPlan) ?
                                                  "*.lst" :
                                                  string.Join(";", Settings.FileExtension))
                { MultiSelect = true };

                // ShowDialog returns a nullable bool, so both cancel and a null result end the
                // import before any file is read or written.
                if (dlg.ShowDialog() != true)
                {
                    return ("", null, "");
                }
                else
                {
                    selectedFiles = dlg.SelectedFiles.ToArray();
                    pickedFolder = dlg.SelectedFolder;
                }
            }
            else
            {
                // Files passed in skip the dialog, so pickedFolder stays empty and the returned
                // folder is empty even on success.
                selectedFiles = files;
            }

            // Only plan imports are limited, and the limit counts plans already held plus those
            // picked: with prodPlanCnt 18, picking 2 gives 20 and continues, while picking 3 gives
            // 21 and stops.
            if (iCheckProdPlan && prodPlanCnt + selectedFiles.Length > 20)
            {
                PromptBox.Alert(EMsg.ImportProdPlanErr2.X(), null, false, PromptBox.EType.Error);
                return ("", null, "");
            }

            List<ProductionPlan> productionPlans;
            List<string> importedFiles = new List<string>();
            List<string> copiedFiles = new List<string>();
            
            // Check if any files exist in the programs folder
            bool foundExisting = false;

            // Plan imports go to savePath when given, otherwise to the library's production plan
            // path; the per-plan sub-program folders below use the same root.
            string savePathEx = savePath ?? CAMLib.Lib.ProductionPlanPath;

            productionPlans = new List<ProductionPlan>();

            try
            {
                foreach (string path in selectedFiles)
                {
                    string fName = System.IO.Path.GetFileName(path);
                    // Destination for this file: the DXF program folder for DXF views, savePathEx
                    // for plan imports, otherwise the program folder, always with the original
                    // file name.
                    string tmpX = System.IO.Path.Combine(iDXFView ? 
                                                        Settings.DXFProgramFolder : 
                                                        (iCheckProdPlan) ?
                                                        savePathEx :
                                                        Settings.ProgramFolder, fName);

                    if (iCheckProdPlan)
                    {
                        // The plan name is the file name before "_pkg.lst", so "ABC_pkg.lst" gives
                        // "ABC"; the split is case-sensitive, so a name without that exact suffix
                        // is compared whole. Declining the prompt skips only this file.
                        if (ProductionPlans.Any(x => x.Program.Equals(fName.Split("_pkg.lst")[0], StringComparison.CurrentCultureIgnoreCase)))
                        {
                            if (!PromptBox.AskYesNo(EMsg.CopyFileErr.X(fName ?? ""), true))
                            {
                                continue;
                            }
                        }
                    }
                    else 
                    {
                        // Outside plan imports, a file picked from its own destination folder,
                        // ignoring case, is skipped, so it is neither recorded nor copied.
                        if (path.Equals(tmpX, StringComparison.CurrentCultureIgnoreCase)) continue;
                    }

                    // check production plan exists
                    var codeFile = NCCodeFile.LoadNCCodeFile(path, false);
                    // A file that loads but has no contours is skipped with no message. A null
                    // result from the loader falls to the else branch with no plan, so a normal
                    // import still copies it and a plan import stops there.
                    if (codeFile != null && codeFile.Contours == null)
                    {
                        continue;
                    }
                    else
                    {
                        var pp = codeFile?.ProductionPlan;
                        
                        bool hasPlan = pp != null;

                        bool shouldBreak = false;

                        // The file must match the mode: a plan found in a normal import deletes
                        // the file at codeFile.FilePath and stops, and a plan import of a file
                        // without a plan also stops.
                        if (hasPlan)
                        {
                            if (!iCheckProdPlan)
                            {
                                File.Delete(codeFile.FilePath);
                                Toast.Error(EMsg.ImportProdPlanErr3.X(fName));
                                shouldBreak = true;
                            }
                        } 
                        else
                        {
                            if (iCheckProdPlan)
                            {
                                Toast.Error(EMsg.ImportProdPlanErr.X());
                                shouldBreak = true;
                            }
                        }

                        if (shouldBreak)
                        {
                            // The break ends the scan, but files gathered before it still go
                            // through the overwrite question, plan writing and copying below; the
                            // file that caused the break is not added.
                            break;
                        }

                        // When iCheckProdPlan is false, pp is always null here, so the returned
                        // list holds one null per plain file; in plan imports it is never null.
                        // The three lists stay index-aligned for the copy loop.
                        productionPlans.Add(pp);
                        importedFiles.Add(path);
                        copiedFiles.Add(tmpX);
                        // Records whether any destination already exists, so one overwrite
                        // question covers the whole batch.
                        foundExisting |= File.Exists(tmpX);
                    }
                }

                // Declining returns before any sub-program is written or file copied; otherwise
                // the copy toast is shown even if nothing was collected.
                if (foundExisting &&
                    !PromptBox.AskYesNo(EMsg.Overwrite.X(), true))
                {
                    return ("", null, "");
                }
                else
                {
                    Toast.Show(EMsg.CopyFile.X());
                }

                // The plans' sub-programs are written only once the overwrite question is passed.
                foreach (var pp in productionPlans.Where(x => x != null))
                {
                    // Each plan gets a folder named after its Program under savePathEx, and each
                    // Info entry is written there as its Program plus ".lst"; WriteAllLines
                    // replaces any existing file of that name.
                    if (!Directory.Exists(savePathEx)) Directory.CreateDirectory(savePathEx);
                    var tmpY = Path.Combine(savePathEx, pp.Program);
                    if (!Directory.Exists(tmpY)) Directory.CreateDirectory(tmpY);
                    // save sub files
                    foreach (var p in pp.Info)
                        File.WriteAllLines(Path.Combine(tmpY, p.Program + ".lst"), p.Contents);
                }

                copyFiles = importedFiles.Count > 0;

                int i = 0;
                // copyFiles only guards the empty case; the loop walks importedFiles and
                // copiedFiles by the same index.
                while (copyFiles && i < importedFiles.Count)
                {
                    // This is an ordinal, case-sensitive compare, and normal imports already
                    // dropped files sitting in their own destination, so only plan files picked
                    // from savePathEx itself reach the empty branch.
                    if (importedFiles[i] == copiedFiles[i])
                    {
                        // This file has already been imported, do not copy it.
                    }
                    else
                    {
                        // Overwrites any existing destination, which the overwrite question
                        // allowed; firstFilePicked takes the source path, not the destination, of
                        // the first file actually copied while LangUtils.IsBlank reports it blank.
                        File.Copy(importedFiles[i], copiedFiles[i], true);
                        if (LangUtils.IsBlank(firstFilePicked))
                            firstFilePicked = importedFiles[i];
                    }

                    ++i;
                }
            }
            catch
            {
                // Any exception while loading, deleting, writing or copying lands here; plan
                // folders, written files and copies already made stay on disk, and the returned
                // list holds the plans gathered so far.
                Log.Error(Log.EModule.Program, EMsg.ImportErr.X());
                Toast.Error(EMsg.ImportErr.X());
                return ("", productionPlans, "");
            }

            // Reached only on success; the error path returns before this call.
            Toast.Kill();

            // Logs every selected path, including files that were skipped or not copied.
            Log.Info(Log.EModule.Program, "Imported file(s): " + string.Join(",", selectedFiles));

            // The list may be empty, and firstFilePicked stays as it started when every file was
            // skipped or already in place.
            return (pickedFolder, productionPlans, firstFilePicked);
        }

        #endregion
    }
}

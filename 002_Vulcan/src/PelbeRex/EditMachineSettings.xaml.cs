/*
 * A full-screen settings window that loads the machine settings list from MLib, shows one home
 * button per entry plus a Close button, and displays the chosen entry in an AllSettings view. When
 * a machine id is set and a cut machine exists, a processing-defaults entry is appended to the end
 * of that list. The static AddAxis and DeleteAxis edit the axis list through the static sItems and
 * It fields, so they need a window to have been constructed first. On closing, the edited list is
 * compared with MLib's current settings and the user is asked whether to save. A save goes through
 * RegenerateAndSave, which writes the PLC parameter files, saves the settings, may send PLC
 * messages and may regenerate the MK output.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using CAMLib;
using CUILib;
using System.Collections.Generic;
using Flux.API;
using Vulcan;

namespace PelbeRex {
    public class EditMachineSettings : Window {
        /// <summary>
        /// The list being edited. Entry 0 is the GenSettings, entry 1 the List&lt;AxisSettings&gt;,
        /// entries 2 and 3 are lists holding the TechnologySettings and PLCSettings at index 0, and
        /// entry 4 is the appended ProcessingDefaults when present. It is static so AddAxis and
        /// DeleteAxis can reach it, and each new window replaces it.
        /// </summary>
        private static List<object> sItems;
        private Border mSettingsContainer;
        /// <summary>
        /// miMacId holds whether the machine id was blank. miMKDownload is set by
        /// IsSettingsChanged, and when it is false RegenerateAndSave returns before calling
        /// MLib.GenerateMK.
        /// </summary>
        private bool miMacId, miMKDownload;
        private CutMachine mCutMac;
        public event Action<CUILib.ELangCode> LangChanged;
        /// <summary>
        /// The most recently constructed window; AddAxis and DeleteAxis rebuild its settings
        /// container after changing the axis list.
        /// </summary>
        public static EditMachineSettings It;
        private RadioButton mCloseBtn;
        /// <summary>
        /// Kept so OnClosed can unhook the Checked handler from every home button.
        /// </summary>
        private readonly List<RadioButton> mHomeBtns = new List<RadioButton>();

        public EditMachineSettings() {
            Style = ResUtils.GetResource("VulcanDialog") as Style;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
            Top = Left = 0;
            Background = UILib.OuterFrameBgrd;

            // Clearing IsExhaustSystemDirty here means IsSettingsChanged and RegenerateAndSave
            // react only to exhaust changes flagged after this window opened.
            sItems = MLib.LoadSettings();
            miMKDownload = true;
            MLib.IsExhaustSystemDirty = false;

            // With nothing to show, the window closes and returns before any controls are built
            // and before It is set.
            if (sItems == null || sItems.Count == 0) {
                Close();
                return;
            }

            // Hides the axis address keyboard whenever the application loses focus.
            Application.Current.Deactivated += (s, t) => {
                AxisAddressKeyboard.It?.Hide();
            };

            // The caption is the object's type name passed through X(). For a list with at least
            // one element, the first element's type is used instead, so the List<AxisSettings>
            // entry gets the AxisSettings caption rather than a generic list name.
            RadioButton MakeHomeButton(object obj) {
                var r = new RadioButton {
                    FontSize = UILib.Size20
                };
                r.Style = ResUtils.GetResource("HomeBtnStyle") as Style;
                var txt = obj.GetType().ToString().X();
                var l = obj as IList;
                if ((l is not null) && (l.Count >= 1)) {
                    txt = l[0].GetType().ToString().X();
                }
                r.Content = txt;
                return r;
            }

            // Seeds UsedAxisNames from the loaded axis list, skipping names already present, so
            // AddAxis offers only names not yet configured.
            var axisSett = sItems[1] as List<AxisSettings>;
            if (axisSett is not null) {
                foreach (var axSett in axisSett) {
                    if (!MLib.UsedAxisNames.Contains(axSett.AxisName)) {
                        MLib.UsedAxisNames.Add(axSett.AxisName);
                    }
                }
            }

            var macId = Vulcan.Settings.Machine.Machine.Id;
            miMacId = LangUtils.IsBlank(macId);
            mCutMac = null;
            if (!miMacId) {
                mCutMac = Vulcan.Settings.CutMac;
                if (mCutMac is not null) { //PROCESSING SETS
                    // Inserting at Count appends, so this becomes the last entry.
                    // RegenerateAndSave reads it as sItems[4] and leaves it out of what it passes
                    // to MLib.SaveSettings and MLib.GenerateMK.
                    sItems.Insert(sItems.Count,
                            new ProcessingDefaults() {
                                IOSettings = mCutMac.SettingsIO,
                                CutCAMSettings = mCutMac.SettingsCAM,
                                WorkSupportSettings = mCutMac.SettingsLayout.Support,
                                SkeletonSettings = mCutMac.SettingsLayout.Skeleton,
                                LaserCAMSettings = mCutMac.SettingsCAM.Laser,
                                LaserSeqSettings = mCutMac.SettingsCAM.Laser.Sequence
                            }
                        );
                }
            }

            var dp = new DockPanel { Background = UILib.MacSettingsInnerBgrd, Width = Vulcan.Settings.ScreenSize.Width, Height = Vulcan.Settings.ScreenSize.Height };
            var grid = new UniformGrid { Margin = new Thickness(0, -2, 0, 0) };
            dp.Children.Add(grid);
            grid.SetDock(Dock.Bottom);
            // One column per settings entry plus one for the Close button; for example, five
            // entries give six columns.
            grid.Columns = sItems.Count + 1;

            // Only the bottom edge gets a 2-unit border, which separates the settings view from
            // the button row docked below it.
            mSettingsContainer = new Border { BorderThickness = new Thickness(0, 0, 0, 2), BorderBrush = UILib.MacSettingsOuterBgrd };
            dp.Children.Add(mSettingsContainer);
            mSettingsContainer.SetDock(Dock.Bottom);

            Content = dp;
            // Checked is hooked before IsChecked is set, so checking the first button raises
            // OnHomeBtnClicked and shows entry 0 as soon as the window opens. Tag holds the
            // entry's index for that handler.
            for (int i = 0; i < sItems.Count; i++) {
                var hb = MakeHomeButton(sItems[i]);
                hb.Checked += OnHomeBtnClicked;
                mHomeBtns.Add(hb);
                grid.Children.Add(hb);
                hb.Tag = i;
                hb.IsChecked = (i == 0);
            }
            // Styled like the home buttons but handled through Click rather than Checked, and
            // given no Tag, so OnHomeBtnClicked never sees it.
            mCloseBtn = new RadioButton {
                Content = CUILib.EMsg.Close.X(),
                FontSize = UILib.Size20
            };
            mCloseBtn.Style = ResUtils.GetResource("HomeBtnStyle") as Style;
            grid.Children.Add(mCloseBtn);
            mCloseBtn.Click += OnCloseBtnClick;

            // Set last, so It refers to this window only once its container and buttons exist.
            It = this;
        }

        private void OnCloseBtnClick(object sender, RoutedEventArgs e) {
            Close();
        }

        protected override void OnClosing(CancelEventArgs e) {
            base.OnClosing(e);
            // The cut machine's settings are saved before the user is asked anything, so they are
            // kept even if the user later cancels.
            if (!this.miMacId && mCutMac is not null) {
                this.mCutMac.SaveSettings();
            }
            // Both values are read before any saving. The first comes from the edited GenSettings
            // and the second from MLib's stored copy, so they differ only when this session
            // changed DownloadToNC.
            var beforeDownloadToNC = (sItems[0] as GenSettings).MachineSettings.DownloadToNC;
            var afterDownloadToNC = MLib.General.MachineSettings.DownloadToNC;
            // When nothing changed, no prompt is shown and the window simply closes.
            if (IsSettingsChanged()) {
                string[] opts = { Vulcan.ECmd.SaveMK.X(), Vulcan.ECmd.Cancel.X() };
                var op = ExitDialog.Ask(Vulcan.ECmd.MachineSettings.X(), opts, this);
                const int cancelOp = -1;

                // Cancel, or a closed prompt returning -1, discards the session. UsedAxisNames is
                // rebuilt from MLib.AxisSettings so that names added or removed by AddAxis or
                // DeleteAxis are undone. The window still closes because e.Cancel is left false.
                if (op == cancelOp || op == 1) {
                    MLib.UsedAxisNames.Clear();
                    foreach (var axsett in MLib.AxisSettings) {
                        MLib.UsedAxisNames.Add(axsett.AxisName);
                    }
                    return;
                }
                // A save that could not write the PLC parameter file keeps the window and its edits.
                if (!RegenerateAndSave()) {
                    e.Cancel = true;
                    return;
                }
                var mac = Vulcan.Settings.Machine;
                // A simulated machine never gets the download. On real hardware the download runs
                // only when DownloadToNC changed and MLib reports it as true after the save.
                if (beforeDownloadToNC != afterDownloadToNC && mac is not SimMachine) {
                    if (MLib.General.MachineSettings.DownloadToNC) {
                        Vulcan.Settings.DownloadKORToNC();
                    }
                }
                Vulcan.Settings.GeneralSettings = null;
            }


        }

        /// <summary>
        /// Unhooks the handlers added in the constructor so the buttons no longer reference this
        /// window.
        /// </summary>
        protected override void OnClosed(EventArgs e) {
            base.OnClosed(e);
            foreach (var hb in mHomeBtns) {
                hb.Checked -= OnHomeBtnClicked;
            }
            mCloseBtn.Click -= OnCloseBtnClick;
        }

        /// <summary>
        /// Shows a modal dialog for adding an axis. The combo box lists only names not yet used,
        /// and choosing UserDefined reveals a text box for a custom name. On OK the input is
        /// checked and a new AxisSettings with default values is appended to sItems[1], after which
        /// It's container is rebuilt to show the axis page.
        /// </summary>
        public static void AddAxis() {
            var wnd = new Window {
                Style = ResUtils.GetResource("VulcanDialog") as Style,
                WindowStartupLocation = WindowStartupLocation.CenterOwner,
                Topmost = true
            };
            wnd.Owner = CUILib.Settings.WindowOwner;
            var stkMain = new DockPanel() { Width = 350 };
            wnd.Content = stkMain;
            var stk = new StackPanel { Margin = new Thickness(10) };
            var stk2 = new StackPanel { Margin = new Thickness(10), Visibility = Visibility.Collapsed };
            var stk1 = new StackPanel { Margin = new Thickness(10) };
            var pn = new StackPanel { Orientation = Orientation.Horizontal };
            var txt = new TextBlock {
                FontSize = UILib.Size19,
                Height = 30,
                TextAlignment = TextAlignment.Right,
                Text = CUILib.EMsg.AxisName.X(),
                FontFamily = UILib.BigFont,
                Margin = new Thickness(35, 7, 0, 0),
                VerticalAlignment = VerticalAlignment.Center,
            };
            pn.Children.Add(txt);
            // The query drops None and every name whose X() text is already in UsedAxisNames.
            var comboBox = new ComboBox {
                FontSize = UILib.Size19,
                Height = 30,
                MinWidth = 120,
                FontFamily = UILib.BigFont,
                Margin = new Thickness(15, 7, 0, 0),
                ItemsSource =
                    from AxisSettings.EAxisName x in
                        Enum.GetValues(typeof(AxisSettings.EAxisName))
                    where
                        x != AxisSettings.EAxisName.None && !MLib.UsedAxisNames.Contains(x.X())
                    select x,
                Foreground = UILib.MacSettingsInnerTxt
            };
            // Shared by both local handlers: YieldEvtName writes it and Yield reads it when OK is
            // pressed.
            AxisSettings.EAxisName axisName = AxisSettings.EAxisName.None;
            comboBox.SelectionChanged += YieldEvtName;
            // Maps the selected item's enum name back to its member; for example, choosing Pallet1
            // yields the string "Pallet1" and sets axisName to EAxisName.Pallet1. A name not
            // listed leaves axisName unchanged. The custom-name row is shown only while
            // UserDefined is selected.
            void YieldEvtName(object s, SelectionChangedEventArgs t) {
                var item = comboBox.SelectedItem.ToString();
                switch (item) {
                    case "X":
                        axisName = AxisSettings.EAxisName.X;
                        break;
                    case "Y":
                        axisName = AxisSettings.EAxisName.Y;
                        break;
                    case "Z":
                        axisName = AxisSettings.EAxisName.Z;
                        break;
                    case "C":
                        axisName = AxisSettings.EAxisName.C;
                        break;
                    case "U":
                        axisName = AxisSettings.EAxisName.U;
                        break;
                    case "V":
                        axisName = AxisSettings.EAxisName.V;
                        break;
                    case "W":
                        axisName = AxisSettings.EAxisName.W;
                        break;
                    case "A":
                        axisName = AxisSettings.EAxisName.A;
                        break;
                    case "B":
                        axisName = AxisSettings.EAxisName.B;
                        break;
                    case "u":
                        axisName = AxisSettings.EAxisName.u;
                        break;
                    case "v":
                        axisName = AxisSettings.EAxisName.v;
                        break;
                    case "w":
                        axisName = AxisSettings.EAxisName.w;
                        break;
                    case "x":
                        axisName = AxisSettings.EAxisName.x;
                        break;
                    case "y":
                        axisName = AxisSettings.EAxisName.y;
                        break;
                    case "z":
                        axisName = AxisSettings.EAxisName.z;
                        break;
                    case "a":
                        axisName = AxisSettings.EAxisName.a;
                        break;
                    case "b":
                        axisName = AxisSettings.EAxisName.b;
                        break;
                    case "c":
                        axisName = AxisSettings.EAxisName.c;
                        break;
                    case "Pallet1":
                        axisName = AxisSettings.EAxisName.Pallet1;
                        break;
                    case "LPC1":
                        axisName = AxisSettings.EAxisName.LPC1;
                        break;
                    case "LPC2":
                        axisName = AxisSettings.EAxisName.LPC2;
                        break;
                    case "Pallet2":
                        axisName = AxisSettings.EAxisName.Pallet2;
                        break;
                    case "Focus1":
                        axisName = AxisSettings.EAxisName.Focus1;
                        break;
                    case "Focus2":
                        axisName = AxisSettings.EAxisName.Focus2;
                        break;
                    case "UserDefined":
                        axisName = AxisSettings.EAxisName.UserDefined;
                        break;
                    default:
                        break;
                }
                stk2.Visibility = axisName == AxisSettings.EAxisName.UserDefined ? Visibility.Visible : Visibility.Collapsed;
            }

            // Set after the handler is attached so that, when the list has items, axisName starts
            // as the first offered name instead of None.
            comboBox.SelectedIndex = 0;
            pn.Children.Add(comboBox);
            stk1.Children.Add(pn);
            stk.Children.Add(stk1);
            var pn2 = new StackPanel { Orientation = Orientation.Horizontal };
            var tx2 = new TextBlock {
                FontSize = UILib.Size19,
                Height = 30,
                TextAlignment = TextAlignment.Right,
                Text = "Axis Name",
                FontFamily = UILib.BigFont,
                Margin = new Thickness(35, 7, 0, 0),
                VerticalAlignment = VerticalAlignment.Center,
            };
            pn2.Children.Add(tx2);
            var txtBox = new TextBox {
                FontSize = UILib.Size19,
                Height = 30,
                Width = 120,
                TextAlignment = TextAlignment.Left,
                FontFamily = UILib.BigFont,
                Margin = new Thickness(15, 7, 0, 0),
                VerticalAlignment = VerticalAlignment.Center,
            };
            pn2.Children.Add(txtBox);
            stk2.Children.Add(pn2);
            stk.Children.Add(stk2);
            var oKCancel = new OKCancel();
            oKCancel.Clicked += Yield;

            // Checks run in a fixed order: a blank name, a name already in UsedAxisNames, and for
            // UserDefined a typed name equal to the X() text of any built-in member. Each failure
            // shows a toast and returns before wnd.Close, so the dialog stays open for correction.
            void Yield(bool ok) {
                if (ok) {
                    var txt = "";
                    var isUserDefined = axisName == AxisSettings.EAxisName.UserDefined;
                    if (isUserDefined) {
                        txt = txtBox.Text;
                    }
                    else if (axisName != AxisSettings.EAxisName.None) {
                        txt = axisName.X();
                    }
                    if (LangUtils.IsBlank(txt)) {
                        Toast.Error("Axis name cannot be empty!", 5000);
                        return;
                    }
                    if (MLib.UsedAxisNames.Contains(txt)) {
                        Toast.Error("Axis name: " + txt + " already configured!", 5000);
                        return;
                    }
                    if (isUserDefined) {
                        if (Enum.GetValues(typeof(AxisSettings.EAxisName)).Cast<AxisSettings.EAxisName>().Any(x => x.X() == txt)) {
                            Toast.Error("Axis name: " + txt + " is not user defined axis!", 5000);
                            return;
                        }
                    }
                    var axisSettings = sItems[1] as List<AxisSettings>;
                    // LPC1 and LPC2 axes get the extra overrides applied after the defaults below.
                    var useUltralightPanto = txt == AxisSettings.EAxisName.LPC1.X() || txt == AxisSettings.EAxisName.LPC2.X();
                    // Every new axis starts as a virtual linear axis at address 0 with fixed
                    // motion, limit and homing defaults. AxisLetter is true only for built-in
                    // names other than Pallet1, Pallet2, Focus1 and Focus2, so user-defined axes
                    // never get it.
                    var ultraLightPantoInfo = new AxisSettings {
                        AxisAddress = 0,
                        AxisConnection = AxisSettings.EAxisAddress.VirtualAxis,
                        AxisName = txt,
                        AxisLetter = !isUserDefined && txt != AxisSettings.EAxisName.Pallet1.X() && txt != AxisSettings.EAxisName.Pallet2.X() && txt != AxisSettings.EAxisName.Focus1.X() && txt != AxisSettings.EAxisName.Focus2.X(),
                        AxisType = AxisSettings.EAxisType.LinearAxis,
                        SyncConnection = -1,
                        IncrementsPerDistance = 40000.0,
                        CountDirection = AxisSettings.EDirection.Positive,
                        Distance = 10.0,
                        EncoderMonitoringUA1UA2 = 1,
                        LagDistanceErrorLimit = 10,
                        LagCountErrorLimit = 1,
                        PositionControllerKP = 1.0,
                        HomingVelocity2 = 1,
                        HomingAcceleration2 = 0.5,
                        HandwheelFactor = 1,
                        ExactStopLagWindow = 0.001,
                        SynchronousPositionDeviation = 10,
                        SoftwareLimitNegative = -10000.0,
                        SoftwareLimitPositive = 10000.0,
                        PositionControllerMode = 2,
                        InterpolationFilterTime = 0.05,
                        HomingVelocity1 = 2.5,
                        HomingAcceleration1 = 1.0,
                        ModalVelocity = 10.0,
                        Velocity = 10.0,
                        Acceleration = 1.0,
                        Deceleration = 1.0,
                        SystemControlledAxisReference = false
                    };
                    // For LPC axes the AxisProperty value is overridden and the encoder fault and
                    // monitoring fields are set to 0.
                    if (useUltralightPanto) {
                        ultraLightPantoInfo.AxisProperty = 6151;
                        ultraLightPantoInfo.EncoderFaultDetectUS = 0;
                        ultraLightPantoInfo.EncoderMonitoringUA0 = 0;
                        ultraLightPantoInfo.EncoderMonitoringUA1UA2 = 0;
                    }
                    // The new axis goes to the end of the list. The container is then rebuilt on
                    // the axis list, replacing whatever page was showing, and the name is recorded
                    // as used so it drops out of later AddAxis lists.
                    axisSettings.Add(ultraLightPantoInfo);
                    sItems[1] = axisSettings;
                    It.mSettingsContainer.Child = new AllSettings(sItems[1]);
                    MLib.UsedAxisNames.Add(txt);
                }
                // Reached on Cancel and on a successful OK; the validation failures above return
                // before this line.
                wnd.Close();
            }
            oKCancel.SetDock(Dock.Bottom);
            stkMain.Children.Add(oKCancel);
            stkMain.Children.Add(stk);
            wnd.Loaded += (s, t) => { comboBox.Focus(); };

            // Unhooks the local handlers once the dialog closes, so the captured controls are
            // released.
            wnd.Closed += (s, t) => {
                comboBox.SelectionChanged -= YieldEvtName;
                oKCancel.Clicked -= Yield;
            };

            wnd.ShowDialog();
        }

        /// <summary>
        /// After a yes answer, the named axis is removed from sItems[1] and the view is rebuilt.
        /// First throws InvalidOperationException when no axis has that name.
        /// </summary>
        public static void DeleteAxis(string axisName) {
            var msg = string.Format(Vulcan.EMsg.ConfirmDelete.X(), axisName);
            if (!PromptBox.AskYesNo(msg)) {
                return;
            }
            var axisSettings = sItems[1] as List<AxisSettings>;
            var ax = axisSettings.First(x => x.AxisName == axisName);
            // Every axis after the removed one moves up by one position, so its AxisNameWithIdx
            // drops by one. For example, deleting the second of four axes lowers the third and
            // fourth axes' values by one each.
            for (int i = axisSettings.IndexOf(ax) + 1; i < axisSettings.Count; i++) {
                var ax1 = axisSettings[i];
                ax1.AxisNameWithIdx--;
            }
            axisSettings.Remove(ax);
            sItems[1] = axisSettings;
            It.mSettingsContainer.Child = new AllSettings(sItems[1]);
            MLib.UsedAxisNames.Remove(axisName);
            // Frees the addresses recorded for the deleted axis, matched by name.
            AxisAddressKeyboard.UsedAddresses.RemoveAll(x => x.Item1 == axisName);
        }

        /// <summary>
        /// Returns true at the first difference between the edited list and MLib's settings,
        /// checked in order: entry count when the machine id is blank, general settings, axis list,
        /// technology settings, database type, exhaust flag and loading type, PLC settings, and
        /// finally the listed display fields and machine id. General, axis, technology and PLC
        /// differences leave miMKDownload true. The database, exhaust and loading case, and any
        /// change that reaches the display check, set it false.
        /// </summary>
        private bool IsSettingsChanged() {
            if (miMacId && (sItems.Count != MLib.Settings.Count)) {
                return true;
            }
            var gs = sItems[0] as GenSettings;
            var ds = gs.Display;
            var mcds = MLib.General.Display;
            var gm = gs.MachineSettings;
            var gmm = MLib.General.MachineSettings;
            var isSameGenSettings = sItems[0].Equals(MLib.General);
            miMKDownload = true;
            if (!isSameGenSettings) {
                return true;
            }
            // IsListChanged returns true when the lists differ, so despite its name this variable
            // holds "changed".
            var isSameAxisSettings = IsListChanged<AxisSettings>(sItems[1] as List<AxisSettings>, MLib.AxisSettings);
            if (isSameAxisSettings) {
                return true;
            }
            var ts = (sItems[2] as List<object>)[0] as TechnologySettings;
            if (!ts.Equals(MLib.TechnologySettings)) {
                return true;
            }
            var conditionMKGenerateRequired = ts.MachineDatabase.DatabaseType != MLib.TechnologySettings.MachineDatabase.DatabaseType || MLib.IsExhaustSystemDirty || gm.LoadingType != gmm.LoadingType;
            if (conditionMKGenerateRequired) {
                miMKDownload = false;
                return true;
            }
            var isSamePLCSettings = (sItems[3] as List<object>)[0].Equals(MLib.PLCSettings);
            if (!isSamePLCSettings) {
                return true;
            }
            miMKDownload = false;
            var conditionGenSettingsSaveOnly = (
                ds.Height != mcds.Height ||
                ds.IncrementalStepSize != mcds.IncrementalStepSize ||
                ds.Orientation != mcds.Orientation ||
                ds.TurnOffCaptions != mcds.TurnOffCaptions ||
                ds.MiniPlayer != mcds.MiniPlayer ||
                ds.IsProductionPlan != mcds.IsProductionPlan ||
                ds.Width != mcds.Width ||
                ds.PLCMsgType != mcds.PLCMsgType ||
                ds.LangCode != mcds.LangCode ||
                ds.ThemeType != mcds.ThemeType ||
                ds.BackupMaximumDays != mcds.BackupMaximumDays ||
                ds.BackupMaximumStorage != mcds.BackupMaximumStorage ||
                gm.MachineId != gmm.MachineId
                );
            if (conditionGenSettingsSaveOnly) {
                return true;
            }

            // To reach this line the axis variable must have been false, so the method returns
            // false here.
            return isSameAxisSettings;
        }

        /// <summary>
        /// Reads the index from the button's Tag and builds a new AllSettings view for that entry
        /// on every check.
        /// </summary>
        private void OnHomeBtnClicked(object sender, RoutedEventArgs e) {
            var rb = sender as RadioButton;
            var n = rb.Tag.ToString();
            int i = Convert.ToInt32(n);
            var s = sItems[i];
            mSettingsContainer.Child = new AllSettings(s);
        }

        /// <summary>
        /// Normalizes the axis entries, writes the PLC misc parameter file and the exhaust section
        /// and splitter files, and saves the settings through MLib. It then sends PLC messages when
        /// needed, applies display and language settings, and regenerates MK output when
        /// miMKDownload is true. It returns false only when the parameter file is locked.
        /// </summary>
        private bool RegenerateAndSave() {
            var gen = sItems[0] as GenSettings;
            var ax = sItems[1] as List<AxisSettings>;
            for (int i = 0; i < ax.Count; i++) {
                var ax1 = ax[i];
                // The sign of IncrementsPerDistance follows CountDirection. For example, -40000
                // with Positive becomes 40000, and 40000 with a non-positive direction becomes
                // -40000.
                var val = Math.Abs(ax1.IncrementsPerDistance);
                if (ax1.CountDirection == AxisSettings.EDirection.Positive) {
                    ax1.IncrementsPerDistance = val;
                }
                else {
                    ax1.IncrementsPerDistance = val * -1;
                }
                // The absolute value of the enum's integer gives the base sequence member. If that
                // member is defined and is not NoHoming, it is replaced by the member named after
                // it, or by the member named "Minus" plus that name when HomingDirection is not
                // Positive.
                var hse = (AxisSettings.EHomingSequence)Math.Abs((int)ax1.HomingDirectionAndSequence);
                if (hse != AxisSettings.EHomingSequence.NoHoming && Enum.IsDefined(typeof(AxisSettings.EHomingSequence), hse)) {
                    var newName = (ax1.HomingDirection == AxisSettings.EDirection.Positive) ? hse.ToString() : ("Minus" + hse.ToString());
                    ax1.HomingDirectionAndSequence = (AxisSettings.EHomingSequence)Enum.Parse(typeof(AxisSettings.EHomingSequence), newName);
                    ax[i] = ax1;
                }

            }
            // Axes with blank names are left out of what gets saved.
            var ax2 = ax.Where(x => !LangUtils.IsBlank(x.AxisName)).ToList();

            var hasMac = mCutMac is not null;
            var mac = Vulcan.Settings.Machine;
            // With a cut machine the list includes sItems[4], but the SaveSettings call below
            // drops that last entry again.
            var list = hasMac ? new List<object> { sItems[0], ax2, sItems[2], sItems[3], sItems[4] } : new List<object> { sItems[0], ax2, sItems[2], sItems[3] };
            mac.Machine.Id = gen.MachineSettings.MachineId;

            var plcParamsFileName = Lib.PLCMiscParamsPath;
            // Creates an empty file when none exists, so the lock check and the later open have a
            // file to work with.
            if (!File.Exists(plcParamsFileName)) {
                File.Create(plcParamsFileName).Dispose();
            }
            var l = new List<Tuple<ushort, float>>();
            var p = sItems[3] as List<object>;
            var pls = p[0] as PLCSettings;
            var prms = pls.MiscControlParams;
            // These four properties are read as bool and written as 1 or 0. Every other public
            // property of MiscControlParams is converted to float, and each is paired with the id
            // that MLib.GetMiscParamId gives for its name.
            var toSkip = new string[] { "ED_HS_Calib_Active", "SheetOriginPtAck", "StopTheProgramIfDirty", "IsPilotDiodeInstalled" };
            foreach (var prp in prms.GetType().GetProperties()) {
                object val = null;
                if (toSkip.Contains(prp.Name)) {
                    val = ((bool)prp.GetValue(prms)) ? 1 : 0;
                }
                else {
                    val = prp.GetValue(prms);
                }
                l.Add(new Tuple<ushort, float>(MLib.GetMiscParamId(prp.Name), Convert.ToSingle(val)));
            }
            // Each record is a ushort id followed by a float, 6 bytes each. FileMode.Create
            // truncates the old contents. If the file is locked, the method says so and stops
            // here, and nothing after this point is saved or sent.
            if (!MLib.IsFileLocked(plcParamsFileName)) {
                var fs = File.Open(plcParamsFileName, FileMode.Create);
                using (var bw = new BinaryWriter(fs)) {
                    foreach (var sDelay in l) {
                        bw.Write(sDelay.Item1);
                        bw.Write(sDelay.Item2);
                    }
                }
            }
            else {
                PromptBox.Alert(Vulcan.EMsg.ErrorSaveSettings.X(), this, false, PromptBox.EType.Error);
                return false;
            }

            // The sections file is rewritten only if it already exists. Each section with at least
            // one non-blank coordinate becomes one line such as "10;20;5;15", and sections with
            // all four blank are dropped.
            var plcSectionsFileName = Lib.PLCSectionsParamsPath;
            if (File.Exists(plcSectionsFileName)) {
                var exSes = (sItems[2] as List<object>)[0] as TechnologySettings;
                var liSesStrLi = new List<string>();
                foreach (var exSec in exSes.ExhaustSystem.Sections) {
                    if (LangUtils.IsBlank(exSec.Xon) && LangUtils.IsBlank(exSec.Xoff) && LangUtils.IsBlank(exSec.Yon) && LangUtils.IsBlank(exSec.Yoff)) {
                        continue;
                    }
                    liSesStrLi.Add($"{exSec.Xon};{exSec.Xoff};{exSec.Yon};{exSec.Yoff}");
                }
                File.WriteAllLines(plcSectionsFileName, liSesStrLi);
            }

            // Same rule as the sections file, applied to the exhaust splitters.
            var plcSplittersFileName = Lib.PLCSplittersParamsPath;
            if (File.Exists(plcSplittersFileName)) {
                var exSpl = (sItems[2] as List<object>)[0] as TechnologySettings;
                var liSplStrLi = new List<string>();
                foreach (var exSpli in exSpl.ExhaustSystem.Splitters) {
                    if (LangUtils.IsBlank(exSpli.Xon) && LangUtils.IsBlank(exSpli.Xoff) && LangUtils.IsBlank(exSpli.Yon) && LangUtils.IsBlank(exSpli.Yoff)) {
                        continue;
                    }
                    liSplStrLi.Add($"{exSpli.Xon};{exSpli.Xoff};{exSpli.Yon};{exSpli.Yoff}");
                }
                File.WriteAllLines(plcSplittersFileName, liSplStrLi);
            }

            // The database and loading types are taken from the edited settings before saving.
            // They are compared with MLib's values read after the save to decide which PLC message
            // to send.
            var ostype = (sItems[2] as List<object>)[0] as TechnologySettings;
            var osDBType = ostype.MachineDatabase.DatabaseType;
            var loadingType = gen.MachineSettings.LoadingType;
            // sItems without its last entry; this is what GenerateMK receives when a cut machine
            // is present.
            var actualSaveListItemsCount = sItems.Count - 1;
            var actualSaveList = sItems.Take(actualSaveListItemsCount).ToList();
            // With a cut machine this saves entries 0 to 3; otherwise it saves all four entries,
            // with the blank-named axes removed.
            MLib.SaveSettings(hasMac ? list.Take(list.Count - 1).ToList() : list, true);
            ((sItems[3] as List<object>)[0] as PLCSettings).MiscControlParams = null;
            ((sItems[2] as List<object>)[0] as TechnologySettings).ExhaustSystem = null;
            var isSimMachine = mac is SimMachine;
            // On real hardware a dirty exhaust system sends one transfer message. Otherwise, a
            // change in database or loading type sends a 32-byte block.
            if (!isSimMachine) {
                if (MLib.IsExhaustSystemDirty) {
                    mac.SendPLCMsg(CAMLib.QUAROFEN.ESB0.RawDataTransfer, 0xFA, 0x89, 0x00, 0, null);
                }
                else if (osDBType != MLib.TechnologySettings.MachineDatabase.DatabaseType ||
                        loadingType != MLib.General.MachineSettings.LoadingType) {
                    Lib.IsTrumpfLTTDB = (osDBType == MachineDatabase.EDatabaseType.TrumpfLTT);
                    Lib.LoadingType = (byte)loadingType;
                    var cmd = new byte[32];
                    var idx = 0;
                    // The version text is copied as ASCII from byte 0 and must stay within 30
                    // bytes to leave bytes 30 and 31 for the database flag and the loading type.
                    foreach (var b in System.Text.Encoding.ASCII.GetBytes(Lib.SettingsVersion + ";" + Lib.DefinedPLCVersion)) {
                        cmd[idx] = b;
                        idx++;
                    }
                    cmd[30] = Convert.ToByte(Lib.IsTrumpfLTTDB);
                    cmd[31] = (byte)loadingType;
                    mac.SendPLCMsg(CAMLib.QUAROFEN.ESB0.RawDataTransfer, 0xFF, 0x80, 0, (short)32, cmd);
                }
            }
            // After the settings are cleared, the new display settings are pushed to the UI
            // libraries. The CAMLib language is parsed from the CUILib member's name, so the two
            // enums must share member names.
            MLib.ClearSettings();
            var disp = gen.Display;
            CUILib.Settings.TurnOffCaptions = disp.TurnOffCaptions;
            var langChanged = CUILib.LangUtils.Language != disp.LangCode;
            var lang = CUILib.LangUtils.Language = disp.LangCode;
            CAMLibLangUtils.Language = (CAMLib.ELangCode)Enum.Parse(typeof(CAMLib.ELangCode), lang.ToString());
            Lib.IsNanoJointNotSupported = !pls.PLCOptions.NanoJoints;
            // Only a language change reloads the PLC keys and messages and raises LangChanged.
            if (langChanged) {
                Lib.GetPLCKeysInfo();
                Lib.InitPLCMessages();
                LangChanged.Invoke(lang);
            }
            // Simulated machines, and saves that left miMKDownload false, return before MK
            // generation.
            if (isSimMachine) return true;
            if (!miMKDownload) return true;
            Lib.AvailableAxes = MLib.AvailableAxes;
            // AvailableAxes is copied first, before GenerateMK runs on the list without the
            // processing-defaults entry when a cut machine is present.
            MLib.GenerateMK(hasMac ? actualSaveList : sItems);
            return true;
        }

        /// <summary>
        /// Returns true when the counts differ or when any pair at the same index is unequal by
        /// Equals. Order matters, so lists holding the same items in a different order count as
        /// changed.
        /// </summary>
        internal static bool IsListChanged<T>(List<T> obj, List<T> obj2) {
            if (obj.Count != obj2.Count) {
                return true;
            }
            for (int i = 0; i < obj.Count; i++) {
                if (!obj[i].Equals(obj2[i])) {
                    return true;
                }
            }
            return false;
        }

    }
}

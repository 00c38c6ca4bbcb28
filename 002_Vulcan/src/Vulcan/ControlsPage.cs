/*
 * Provides a WPF controls page for a laser machine, with PLC key buttons grouped as system
 * programs, service programs, machine control and pallet control, and a row of Help, Save, Cancel,
 * Start and Stop buttons. Pressing and releasing a key button goes through HandleMouseEvents to
 * ProcessPLCKey, which sends the key to Settings.Machine only when the state stored in
 * CAMLib.Lib.PLCKeys changes. When the machine raises ActiveSysPrgInfo, AddInfoItems builds a
 * parameter panel from the reported tuples, and that panel replaces the program lists until
 * DeactivateSysPrg restores them. Its edits, checkboxes, combos, radio groups and tables write
 * P-fields back through WritePField. A 100 ms DispatcherTimer drives OnTimerTick, which refreshes
 * status texts, key acknowledgements, button states, table cells and monitor values. InitUI must
 * build the controls before the constructor attaches handlers and starts the timer, because those
 * handlers and the Unloaded cleanup use the stored button fields.
 */
using CAMLib;
using CUILib;
using PelbeRex;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Threading;
using static Vulcan.TrumpfLaserDBData;
using static CAMLib.Lib;

namespace Vulcan
{
    /// <summary>
    /// A UserControl that owns its layout in code. All machine access goes through the shared
    /// Settings.Machine object, so every handler reads and writes the same machine state.
    /// </summary>
    internal class ControlsPage : UserControl
    {
        // The program-control buttons in the order DrawStartStopBtns draws them; a button's Tag is its value.
        enum ECtrlPgmCmd { Help, Save, Cancel, Start, Stop }

        #region GUI Members

        /// <summary>
        /// Parameter panel shown above the controls grid; OnTimerTick calls its Update on every
        /// tick.
        /// </summary>
        private LaserParamsPanel? mPanel;
        /// <summary>
        /// The PLC key button most recently pressed or released through HandleMouseEvents. Error
        /// handling, a new info panel and DeactivateSysPrg reset its background.
        /// </summary>
        private Button? mPLCKey;
        private Button? mInfoBtn;
        /// <summary>
        /// Every PLC key button that AddItems creates. UpdatePLCKeys walks this list on each tick
        /// to read acknowledgements, and the Unloaded handler detaches the mouse handlers from each
        /// entry.
        /// </summary>
        private List<Button> mButtons = [];
        /// <summary>
        /// Lets a held Start send StartProgram(0, true) once. OnMouseDown clears it, and it is set
        /// again by a Stop mouse-up, by any PLC key event in HandleMouseEvents, or by a tick that
        /// finds no program running.
        /// </summary>
        private bool miStart = true;
        /// <summary>
        /// Shows machine.PLCMessage. Its colour is chosen from PLCMessageColor in OnTimerTick.
        /// </summary>
        private TextBlock? mPLCMsgPane;
        private TextBlock? mNCRStatus;
        private TextBlock? mOverride;
        /// <summary>
        /// Program-control key panel docked at the bottom right; its UpdateCtrlKeysState runs on
        /// each tick.
        /// </summary>
        private ProgramControlKeysPanel? mPrgCtrlPanel;
        private Button? mStart;
        private Button? mStop;
        private Button? mCancel;
        private Button? mHelp;
        private Button? mSave;
        /// <summary>
        /// The controls grid from GetControlsUI. The system-program info panel is added to and
        /// removed from its children, and it is found by the tag "SystemPgmInfo".
        /// </summary>
        private Grid? mGrid;
        /// <summary>
        /// Guard for ProcessPLCKey, which returns at once while this is false. HandleMouseEvents
        /// sets it on a press, and OnActiveSysPrgInfo clears it after releasing the pending key.
        /// </summary>
        private bool miPLCKeyDirty = false;
        /// <summary>
        /// Editable info-panel NumericEdits paired with an out-of-range flag. OnEditTextChanged
        /// updates the flag, and a single true flag makes UpdatePLCKeys disable Start and Stop.
        /// </summary>
        private List<Tuple<NumericEdit, bool>> mNumericEditFlags = [];

        /// <summary>
        /// Monitor rows as (P-field id, value TextBlock, unit, info type). OnTimerTick rereads each
        /// P-field and formats the text by the info type.
        /// </summary>
        private List<Tuple<ushort, TextBlock, string, int>> mReadOnlyCtrls = [];
        /// <summary>
        /// True while a PLC key button is held down. OnLostMouseCapture releases the key only when
        /// this is set.
        /// </summary>
        private bool miMouseDown = false;
        /// <summary>
        /// True from a Start mouse-down until a Start release is sent, either on mouse-up or by the
        /// tick once the program is running.
        /// </summary>
        private bool miStartMouseDown = false;
        /// <summary>
        /// Last value read for the type-9 monitor. NaN compares unequal to every value, so the
        /// first tick after a reset always sends the TT command.
        /// </summary>
        private double mTTValue = double.NaN;
        /// <summary>
        /// Entries of the type-9 combo, keyed by page id string, with a display name as the value.
        /// The tick looks up the monitored value here.
        /// </summary>
        private Dictionary<string, object?> mTTInfo = [];
        /// <summary>
        /// Fires every 100 ms on the UI dispatcher. The Unloaded handler stops it and sets it to
        /// null, so it is never restarted.
        /// </summary>
        private DispatcherTimer? mTimer = new()
        {
            Interval = TimeSpan.FromMilliseconds(100)
        };

        /// <summary>
        /// Table row headers and table NumericEdits whose event handlers DeactivateSysPrg detaches.
        /// </summary>
        private List<UIElement> mHandlers = [];
        /// <summary>
        /// Help text chosen by a control record with id of 1000 or more. OnMouseUp shows it when
        /// Help is released.
        /// </summary>
        private string? mHelpTxt;
        /// <summary>
        /// The highlighted table row: its header TextBlock and the NumericEdits in the same grid
        /// row.
        /// </summary>
        private Tuple<TextBlock, List<NumericEdit>>? mSelected;
        /// <summary>
        /// Pairs a table row header's grid row with its TextBlock, so the tick can find the row
        /// whose number a P-field holds.
        /// </summary>
        private List<Tuple<int, TextBlock>> mTableTBs = [];
        /// <summary>
        /// Table cells paired with the P-field each shows. OnTimerTick writes the current P-field
        /// value into every cell.
        /// </summary>
        private List<Tuple<NumericEdit, ushort>> mTableNumericEdits = [];
        /// <summary>
        /// Row header whose grid row equals the value at mActiveIdx when the table was built. It is
        /// selected right after the table is rendered.
        /// </summary>
        private TextBlock? mFirstRow;
        /// <summary>
        /// P-field address that SelectRow writes the chosen row into. While the controller is idle,
        /// the tick reads it to decide which row to highlight.
        /// </summary>
        private ushort mSelectedIdx = 0;
        /// <summary>
        /// P-field address that holds the running row. While the controller is in Run, the tick
        /// reads it to decide which row to highlight.
        /// </summary>
        private ushort mActiveIdx = 0;
        /// <summary>
        /// P-field shown by the type-19 inline readout, which is refreshed into mInlineLabel on
        /// each tick.
        /// </summary>
        private ushort mInlinePField = 0;
        private Label? mInlineLabel;

        #endregion GUI Members

        /// <summary>
        /// Builds the UI, hooks the timer and the machine events, and registers cleanup for
        /// Unloaded. The timer starts only after every handler is in place.
        /// </summary>
        public ControlsPage()
        {
            // Must run first, because the Unloaded lambda and the timer handler dereference
            // mStart, mStop, mInfoBtn and mGrid, which InitUI creates.
            InitUI();
            mTimer.Tick += OnTimerTick;
            var machine = Settings.Machine;
            machine.Error += OnMachineError;
            machine.ActiveSysPrgInfo += OnActiveSysPrgInfo;
            machine.AckSaveParams += OnAckSaveParams;
            // Undoes the subscriptions made here and in AddItems and DrawStartStopBtns, so the
            // machine events stop calling into a page that is gone.
            Unloaded += (s, e) =>
            {
                machine.Error -= OnMachineError;
                machine.ActiveSysPrgInfo -= OnActiveSysPrgInfo;
                mInfoBtn!.Click -= OnClick;
                machine.AckSaveParams -= OnAckSaveParams;
                foreach (var b in mButtons)
                {
                    b.PreviewMouseLeftButtonDown -= OnMouseClick;
                    b.PreviewMouseLeftButtonUp -= OnMouseClick;
                    b.LostMouseCapture -= OnLostMouseCapture;
                }
                mStart!.PreviewMouseDown -= OnMouseDown;
                mStart!.PreviewMouseUp -= OnMouseUp;
                mStop!.PreviewMouseDown -= OnMouseDown;
                mStop!.PreviewMouseUp -= OnMouseUp;
                // mTimer is set to null below, so a second Unloaded finds no timer and skips this
                // block.
                if (mTimer is not null)
                {
                    mTimer.Stop();
                    mTimer.Tick -= OnTimerTick;
                    mTimer = null;
                }
            };

            mTimer.Start();
        }

        /// <summary>
        /// Finds the display tuple for a key by TextId, in the table that matches the key's Type.
        /// It returns null for other key types or when no TextId matches. Item2 is the normal
        /// caption and Item3 the caption UpdatePLCKeys shows when the key is acknowledged and has
        /// Text2.
        /// </summary>
        private Tuple<int, string, string>? GetTuple(PLCKeyType plcKey)
        {
            Tuple<int, string, string>? t = null;
            if (plcKey.Type == PLCKeyType.EPLCKeyState.MachineControl)
            {
                t = MachineControlInfo.FirstOrDefault(x => x.Item1 == plcKey.TextId);
            }
            else if (plcKey.Type == PLCKeyType.EPLCKeyState.ProgramSelection)
            {
                t = ProgramSelectionInfo.FirstOrDefault(x => x.Item1 == plcKey.TextId);
            }
            else if (plcKey.Type == PLCKeyType.EPLCKeyState.ServiceProgram)
            {
                t = ServicePrgInfo.FirstOrDefault(x => x.Item1 == plcKey.TextId);
            }
            else if (plcKey.Type == PLCKeyType.EPLCKeyState.PalletControl)
            {
                t = PalletControlInfo.FirstOrDefault(x => x.Item1 == plcKey.TextId);
            }
            return t;
        }

        private void OnAckSaveParams(bool res)
        {
            // The machine event is handled by posting the alert to this page's dispatcher, so the
            // PromptBox is created on the UI thread.
            Dispatcher.BeginInvoke(() =>
            {
                                if (res)
                {
                    PromptBox.Alert(EMsg.SaveParamsDone.X());
                }
                else
                {
                    PromptBox.Alert(EMsg.SaveParamsError.X(), null, false, PromptBox.EType.Error);
                }
            });
        }

        /// <summary>
        /// Replaces the program lists with a parameter panel built from the machine's info tuples.
        /// An empty list means the system program ended, so the page is reset without sending a PLC
        /// message.
        /// </summary>
        private void OnActiveSysPrgInfo(List<Tuple<int, int, int, double, double, string>> infos)
        {
            // Posted to the dispatcher because the handler touches controls and UI-bound fields.
            Dispatcher.BeginInvoke(() =>
            {
                if (infos.Count == 0)
                {
                    DeactivateSysPrg(false);
                    return;
                }
                mCancel!.IsEnabled = true;
                // Clears table and inline state first, because AddInfoItems fills these fields
                // again for the new panel.
                mInlineLabel = null;
                mTableTBs = [];
                mFirstRow = null;
                mSelected = null;
                // Removes a previous info panel together with its lists, so the tick no longer
                // refreshes controls that are no longer shown.
                var p = mGrid!.Children.OfType<DockPanel>().
                             FirstOrDefault(x => x.Tag is not null && x.Tag.ToString() == "SystemPgmInfo");
                if (p is not null)
                {
                    mGrid!.Children.Remove(p);
                    mReadOnlyCtrls.Clear();
                    mTableNumericEdits.Clear();
                    mNumericEditFlags.Clear();
                }
                // Hides, rather than removes, everything tagged "SystemPgms", so DeactivateSysPrg
                // can show it again.
                foreach (FrameworkElement fe in mGrid!.Children)
                {
                    if (fe.Tag is not null && fe.Tag.ToString() == "SystemPgms")
                    {
                        fe.Visibility = Visibility.Hidden;
                    }
                }
                var dp = AddInfoItems(infos);
                dp.Tag = "SystemPgmInfo";
                // Spans the three rows that the system and service program lists occupy in column
                // 0.
                Grid.SetRowSpan(dp, 3);
                mGrid!.Children.Add(dp);
                // Nothing is pending when no key was used or the key already shows the normal
                // background.
                if (mPLCKey is null || mPLCKey.Background == UILib.CtrlsBtnsBgrd)
                {
                    return;
                }
                mPLCKey.Background = UILib.CtrlsBtnsBgrd;
                // Sends the release of the key that started the program. ProcessPLCKey acts only
                // while miPLCKeyDirty is still true and CAMLib.Lib.PLCKeys holds the pressed
                // state, after which the flag is cleared.
                ProcessPLCKey((mPLCKey.Tag as PLCKeyType)!, false);
                miPLCKeyDirty = false;
            });
        }

        /// <summary>
        /// Builds the scrollable info panel. Each tuple is (access id, PLC message id, info type,
        /// min, max, "pfield[:check[:active]]"). Access id 3 marks a read-only monitor, and 0, 1
        /// and 2 decide hit-testing by user role. Editable rows go into the stack in order, while
        /// monitors are collected and drawn last under a Monitor header.
        /// </summary>
        private DockPanel AddInfoItems(List<Tuple<int, int, int, double, double, string>> infos)
        {
            var dp = new DockPanel();

            var svr = new ScrollViewer()
            {
                VerticalScrollBarVisibility = ScrollBarVisibility.Auto
            };
            var sp = new StackPanel();
            svr.Content = sp;
            dp.Children.Add(svr);
            var machine = Settings.Machine;
            var plcMsgs = CAMLib.Lib.PLCMessages;
            List<Tuple<string, double, string, ushort, int>> monitors = [];
            // Column definitions collected from type-17 entries until a type-18 entry turns them
            // into a table: label, first P-field, check address, read-only flag, min and max.
            var readOnlyCtrls = new List<Tuple<string, ushort, ushort, bool, double, double>>();
            foreach (var t in infos)
            {
                var infoId = t.Item1;
                // Monitor entries are still built below, but their row is replaced by a monitor
                // line unless the type clears this flag.
                var read = infoId == 3;
                string unit = "";
                string exp = "";
                // A tuple with -1 in all four numeric fields and an empty string is a control
                // record rather than a row. Ids of 1000 or more choose the help text, and any
                // smaller id enables Save only when it is 1.
                if (t.Item2 == -1 && t.Item3 == -1 && t.Item4 == -1 && t.Item5 == -1 && t.Item6 == "")
                {
                    var _id = t.Item1;
                    if (_id >= 1000)
                    {
                        mHelpTxt = SPHelpTexts.FirstOrDefault(x => x.Item1 == _id)?.Item2;
                        mHelp!.IsEnabled = !string.IsNullOrWhiteSpace(mHelpTxt);
                    }
                    else
                    {
                        mSave!.IsEnabled = (_id == 1);
                    }
                    continue;
                }
                var grid = new Grid();
                for (var i = 0; i < 3; i++)
                {
                    grid.ColumnDefinitions.Add(new ColumnDefinition());
                }
                var plcMsgId = t.Item2;
                // Entries whose PLC message id is missing from PLCMessages produce no row at all.
                if (plcMsgs.ContainsKey(plcMsgId))
                {
                    // The message is comma-separated: part 0 is the label and part 1, if present,
                    // is the unit.
                    var messages = plcMsgs[plcMsgId].Split(',');
                    var infoType = t.Item3;
                    // These types draw their own header or none at all (group boxes, table parts,
                    // the inline readout), so they get no label column and span all three columns
                    // instead.
                    int[] nonContaining = [10, 11, 14, 15, 16, 17, 18, 19];
                    var isContaining = !nonContaining.Contains(infoType);
                    if (isContaining)
                    {
                        exp = messages[0].Trim();
                        var s = new TextBlock
                        {
                            Margin = new Thickness(5),
                            VerticalAlignment = VerticalAlignment.Center,
                            FontSize = 20,
                            Text = exp,
                            MaxWidth = 500,
                            TextWrapping = TextWrapping.WrapWithOverflow,
                            Foreground = UILib.MacSettingsInnerTxt
                        };
                        grid.Children.Add(s);
                    }

                    UIElement? uie = null;
                    // For example, "120:121:122" gives id 120, checkAddress 121 and
                    // activeCheckAddress 122. Missing parts leave 0, and Convert.ToUInt16 throws
                    // on text that is not a number in the 0 to 65535 range.
                    var temp = t.Item6.Split(':');
                    var id = Convert.ToUInt16(temp[0]);
                    // The value is read once here to set up the control. After that only monitors,
                    // table cells and the inline label are refreshed by the tick.
                    double idValue = machine.ReadPField(id);
                    ushort checkAddress = 0;
                    if (temp.Length > 1)
                    {
                        checkAddress = Convert.ToUInt16(temp[1]);
                    }
                    ushort activeCheckAddress = 0;
                    if (temp.Length > 2)
                    {
                        activeCheckAddress = Convert.ToUInt16(temp[2]);
                    }
                    // NaN becomes -1, so the comparisons below match no radio button or checkbox
                    // value, and the integer casts get a defined number.
                    if (double.IsNaN(idValue))
                    {
                        idValue = -1;
                    }
                    switch (infoType)
                    {
                        // Free numeric entry limited to Item4..Item5. The Tag "NoAlertMsg;{id};"
                        // carries the P-field id, which OnEditTextChanged takes from the second
                        // field.
                        case 0:
                        case 2:
                        {
                            var edit = new NumericEdit
                            {
                                Decimals = 5,
                                Min = t.Item4,
                                Max = t.Item5,
                                Margin = new Thickness(5),
                                MinWidth = 148,
                                MaxHeight = 30,
                                Tag = $"NoAlertMsg;{id};"
                            };
                            // Only editable entries are tracked for the out-of-range flag that
                            // blocks Start and Stop.
                            if (!read)
                            {
                                mNumericEditFlags.Add(new(edit, false));
                            }
                            edit.TextChanged += OnEditTextChanged;
                            edit.Value = idValue;
                            edit.Unloaded += (s, t) => { edit.TextChanged -= OnEditTextChanged; };
                            uie = edit;
                        }
                            break;
                        // Checked when the read value truncates to 1. OnCheckBoxClick writes 1 or
                        // 0 to the id kept in Tag.
                        case 1:
                        {
                            var cb = new CheckBox()
                            {
                                Margin = new Thickness(5),
                                IsChecked = (int)idValue == 1,
                                Tag = id
                            };
                            cb.Click += OnCheckBoxClick;
                            cb.Unloaded += (s, t) => { cb.Click -= OnCheckBoxClick; };
                            uie = cb;
                        }
                            break;
                        case 3:
                        case 4:
                        case 5:
                        case 6:
                        case 7:
                        case 8:
                        case 9:
                            // Combo types 3 to 9 show enum or database names. Display text is the
                            // dictionary key, and the Tag keeps the P-field id with the dictionary
                            // so OnSelectionChanged can map the index back to a value.
                            var dic = new Dictionary<string, object?>();
                            var combo = new ComboBox
                            {
                                Margin = new Thickness(5),
                                MinWidth = 148,
                                SelectedValuePath = "Value",
                                DisplayMemberPath = "Key",
                                MaxHeight = 30,
                                Tag = new Tuple<ushort, Dictionary<string, object?>>(id, dic),
                                Foreground = UILib.MacSettingsInnerTxt
                            };
                            if (infoType == 3)
                            {
                                foreach (EContourTypes v in Enum.GetValues(typeof(EContourTypes)))
                                {
                                    dic.Add(v.X(), v);
                                }
                            }
                            else if (infoType == 4)
                            {
                                foreach (EGasType v in Enum.GetValues(typeof(EGasType)))
                                {
                                    dic.Add(v.X(), v);
                                }
                            }
                            else if (infoType == 5)
                            {
                                foreach (EPowerControlMethods v in Enum.GetValues(typeof(EPowerControlMethods)))
                                {
                                    dic.Add(v.X(), v);
                                }
                            }
                            else if (infoType == 6)
                            {
                                foreach (EHeightControlMethods v in Enum.GetValues(typeof(EHeightControlMethods)))
                                {
                                    dic.Add(v.X(), v);
                                }
                            }
                            else if (infoType == 7)
                            {
                                foreach (EAxisTypes v in Enum.GetValues(typeof(EAxisTypes)))
                                {
                                    dic.Add(v.X(), v);
                                }
                            }
                            else if (infoType == 8)
                            {
                                // With this cut head type, the TwoHundred focus diameter is left
                                // out of the list.
                                var twoHundredFocusLens = PelbeRex.MLib.PLCOptions.LaserCutHeadType == PLCOptions.ELaserCutHeadType.TrumpfKL59;
                                foreach (EFocusDiameter v in Enum.GetValues(typeof(EFocusDiameter)))
                                {
                                    if (v == EFocusDiameter.TwoHundred & twoHundredFocusLens)
                                    {
                                        continue;
                                    }
                                    dic.Add(v.X(), v);
                                }
                            }
                            else if (infoType == 9)
                            {
                                // Type 9 lists laser database pages keyed by their id string.
                                // TryAdd keeps the first page when ids repeat.
                                if (IsTrumpfLTTDB)
                                {
                                    foreach (var v in Settings.LaserDBData.LTTDatum)
                                    {
                                        // The display name is the page name up to its first colon.
                                        dic.TryAdd(v.General.LDMId.ToString(), v.Name.Split(':')[0]);
                                    }
                                }
                                else
                                {
                                    foreach (var v in Settings.LaserBook.Pages)
                                    {
                                        dic.TryAdd(v.Id.ToString(), $"{v.Material}_{v.Thickness}mm_{v.GasType}_{v.SurfaceTreatment}_{v.Film}_{v.NozzleDiameter}mm");
                                    }
                                }
                                // The Tag is replaced with Tuple<bool, ushort>, which sends
                                // OnSelectionChanged down its TT command path, and the display
                                // switches to the page name.
                                combo.Tag = new Tuple<bool, ushort>(true, id);
                                combo.DisplayMemberPath = "Value";
                            }
                            combo.ItemsSource = dic;
                            // Gas and focus diameter are matched by numeric value, because their
                            // values are not list positions; EGasType value 100 is TraversalBlow
                            // at index 5. The other enums shown run 0, 1, 2 and so on, so the
                            // value is used directly as the index.
                            if (infoType == 4)
                            {
                                combo.SelectedItem = dic.FirstOrDefault(x => (int)(EGasType)x.Value! == (int)idValue);
                            }
                            else if (infoType == 8)
                            {
                                combo.SelectedItem = dic.FirstOrDefault(x => (int)(EFocusDiameter)x.Value! == (int)idValue);
                            }
                            else if (infoType != 9)
                            {
                                combo.SelectedIndex = (int)idValue;
                            }

                            // For types other than 9, the handler is attached after the initial
                            // selection, so building the panel does not write back to the machine.
                            combo.SelectionChanged += OnSelectionChanged;
                            // For type 9 the selection is set after the handler is attached.
                            // Setting SelectedItem raises SelectionChanged, which sends the TT
                            // command for the page found.
                            if (infoType == 9)
                            {
                                mTTInfo = dic;
                                // Keys are integer strings, so a read value of 12 matches key
                                // "12". When no key matches, the first entry is shown and DBPageId
                                // becomes 0.
                                var dv = dic.FirstOrDefault(x => double.Parse(x.Key) == idValue);
                                if (!string.IsNullOrWhiteSpace(dv.Key))
                                {
                                    combo.SelectedItem = dv;
                                    CAMLib.Lib.DBPageId = Convert.ToInt32(dv.Key);
                                }
                                else
                                {
                                    combo.SelectedIndex = 0;
                                    CAMLib.Lib.DBPageId = 0;
                                }
                            }
                            combo.Unloaded += (s, t) => { combo.SelectionChanged -= OnSelectionChanged; };
                            uie = combo;
                            break;
                        // One radio button per EPilotLaserMode value, checked where the enum value
                        // equals the read value. Checking one writes that value through OnChecked.
                        case 10:
                        {
                            var gb = new GroupBox()
                            {
                                Margin = new Thickness(5),
                                Header = messages[0].Trim(),
                                FontSize = 19
                            };
                            var sp1 = new StackPanel
                            {
                                Orientation = Orientation.Horizontal
                            };
                            var vals = Enum.GetValues(typeof(EPilotLaserMode)).Cast<EPilotLaserMode>();
                            foreach (var v in vals)
                            {
                                var r = new RadioButton()
                                {
                                    Content = v.X(),
                                    Margin = new Thickness(10),
                                    Tag = new Tuple<EPilotLaserMode, ushort>(v, id),
                                    FontSize = 19
                                };
                                r.IsChecked = (int)v == idValue;
                                r.Checked += OnChecked;
                                r.Unloaded += (s, t) => { r.Checked -= OnChecked; };
                                sp1.Children.Add(r);
                            }
                            gb.Content = sp1;
                            uie = gb;
                        }
                            break;
                        // Same radio layout for EMeasure, with writes going through
                        // OnMeasureChecked.
                        case 11:
                        {
                            var gb = new GroupBox()
                            {
                                Margin = new Thickness(5),
                                Header = messages[0].Trim(),
                                FontSize = 19
                            };
                            var spMeasure = new StackPanel
                            {
                                Orientation = Orientation.Horizontal
                            };
                            var vals = Enum.GetValues(typeof(EMeasure)).Cast<EMeasure>();
                            foreach (var v in vals)
                            {
                                var r = new RadioButton()
                                {
                                    Content = v.X(),
                                    Margin = new Thickness(10),
                                    Tag = new Tuple<EMeasure, ushort>(v, id),
                                    FontSize = 19,
                                    IsChecked = (int)v == idValue
                                };
                                r.Checked += OnMeasureChecked;
                                r.Unloaded += (s, t) => { r.Checked -= OnMeasureChecked; };
                                spMeasure.Children.Add(r);
                            }
                            gb.Content = spMeasure;
                            uie = gb; ;
                        }
                            break;
                        // Display-only text for the protective glass condition. As a monitor, the
                        // same info type is reformatted on each tick in OnTimerTick.
                        case 12:
                            var l = new Label
                            {
                                Content = ((EProtectiveGlassCond)(int)idValue).X(),
                                FontSize = 19
                            };
                            uie = l;
                            break;
                        // Display-only EThreeState text. As a monitor, state 2 is replaced on each
                        // tick by the value of the next P-field.
                        case 13:
                            var l2 = new Label
                            {
                                Content = ((EThreeState)(int)idValue).X(),
                                FontSize = 19
                            };
                            uie = l2;
                            break;
                        // Radio group for EOffsetMode, with writes going through
                        // OnOffsetModeChecked.
                        case 14:
                        {
                            var gb = new GroupBox()
                            {
                                Margin = new Thickness(5),
                                Header = messages[0].Trim(),
                                FontSize = 19
                            };
                            var sp1 = new StackPanel
                            {
                                Orientation = Orientation.Horizontal
                            };
                            var vals = Enum.GetValues(typeof(EOffsetMode)).Cast<EOffsetMode>();
                            foreach (var v in vals)
                            {
                                var r = new RadioButton()
                                {
                                    Content = v.X(),
                                    Margin = new Thickness(10),
                                    Tag = new Tuple<EOffsetMode, ushort>(v, id),
                                    FontSize = 19
                                };
                                r.IsChecked = (int)v == idValue;
                                r.Checked += OnOffsetModeChecked;
                                r.Unloaded += (s, t) => { r.Checked -= OnOffsetModeChecked; };
                                sp1.Children.Add(r);
                            }
                            gb.Content = sp1;
                            uie = gb;
                        }
                            break;
                        // Radio group for EFocusRefMode, with writes going through
                        // OnFocusRefModeChecked.
                        case 15:
                        {
                            var gb = new GroupBox()
                            {
                                Margin = new Thickness(5),
                                Header = messages[0].Trim(),
                                FontSize = 19
                            };
                            var sp1 = new StackPanel
                            {
                                Orientation = Orientation.Horizontal
                            };
                            var vals = Enum.GetValues(typeof(EFocusRefMode)).Cast<EFocusRefMode>();
                            foreach (var v in vals)
                            {
                                var r = new RadioButton()
                                {
                                    Content = v.X(),
                                    Margin = new Thickness(10),
                                    Tag = new Tuple<EFocusRefMode, ushort>(v, id),
                                    FontSize = 19
                                };
                                r.IsChecked = (int)v == idValue;
                                r.Checked += OnFocusRefModeChecked;
                                r.Unloaded += (s, t) => { r.Checked -= OnFocusRefModeChecked; };
                                sp1.Children.Add(r);
                            }
                            gb.Content = sp1;
                            uie = gb;
                        }
                            break;
                        // Radio group for ECalibrationMode, with writes going through
                        // OnCalibrationModeChecked.
                        case 16:
                        {
                            var gb = new GroupBox()
                            {
                                Margin = new Thickness(5),
                                Header = messages[0].Trim(),
                                FontSize = 19
                            };
                            var sp1 = new StackPanel
                            {
                                Orientation = Orientation.Horizontal
                            };
                            var vals = Enum.GetValues(typeof(ECalibrationMode)).Cast<ECalibrationMode>();
                            foreach (var v in vals)
                            {
                                var r = new RadioButton()
                                {
                                    Content = v.X(),
                                    Margin = new Thickness(10),
                                    Tag = new Tuple<ECalibrationMode, ushort>(v, id),
                                    FontSize = 19,
                                    IsChecked = (int)v == idValue
                                };
                                r.Checked += OnCalibrationModeChecked;
                                r.Unloaded += (s, t) => { r.Checked -= OnCalibrationModeChecked; };
                                sp1.Children.Add(r);
                            }
                            gb.Content = sp1;
                            uie = gb;
                        }
                            break;
                        case 17:
                            // The column's read-only flag is captured before read is cleared, so a
                            // monitor-access column becomes a read-only table column rather than a
                            // monitor line.
                            readOnlyCtrls.Add(new(messages[0].Trim(), id, checkAddress, read, t.Item4, t.Item5));
                            read = false;
                            break;
                        // Turns the collected columns into a table with as many rows as this
                        // entry's P-field value. Each column's P-field id goes up by one per row:
                        // with first ids 200 and 300 and a value of 3, the rows read 200/300,
                        // 201/301 and 202/302.
                        case 18:
                            List<Tuple<string, double, double>> vertHdr = [];
                            var range = idValue;
                            List<Tuple<double[], double[]>> values = [];
                            List<int> roCols = [];
                            List<ushort> ids = [];
                            var col = 1;
                            // Set before RenderTable, because its row headers compare the row
                            // number with the P-field at mActiveIdx.
                            mActiveIdx = activeCheckAddress;
                            mSelectedIdx = checkAddress;
                            foreach (var rc in readOnlyCtrls)
                            {
                                vertHdr.Add(new(rc.Item1, rc.Item5, rc.Item6));
                                ids.Add(rc.Item2);
                                if (rc.Item4)
                                {
                                    // Column numbers start at 1 because grid column 0 holds the
                                    // row numbers.
                                    roCols.Add(col);
                                }
                                col++;
                            }
                            // A value of -1 (from NaN) or 0 gives a table with only the header
                            // row.
                            for (var r = 0; r < idValue; r++)
                            {
                                List<double> d1 = [];
                                List<double> d2 = [];
                                foreach (var ri in ids)
                                {
                                    d1.Add(ri);
                                    d2.Add(machine.ReadPField(ri));
                                }
                                values.Add(new(d1.ToArray(), d2.ToArray()));
                                for (var i = 0; i < ids.Count; i++)
                                {
                                    ids[i]++;
                                }
                            }
                            var b = RenderTable(vertHdr, range, values, roCols);
                            // Highlights the active row found while rendering, and writes that row
                            // number to mSelectedIdx. Nothing happens when no row matched.
                            SelectRow(mFirstRow);
                            uie = b;
                            // Resets the collection so a later table starts with no columns.
                            readOnlyCtrls = [];
                            break;
                        // A compact readout of label, value and unit. Its negative top margin
                        // places it over the right end of the row above it, and the tick refreshes
                        // the value from mInlinePField.
                        case 19:
                            read = false;
                            var sp2 = new StackPanel
                            {
                                Orientation = Orientation.Horizontal,
                                Margin = new Thickness(0, -37, 30, 0),
                                Background = Brushes.LightGray,
                                Height = 25,
                                HorizontalAlignment = HorizontalAlignment.Right,
                                Width = 220
                            };
                            var l1 = new Label
                            {
                                Content = messages[0].Trim(),
                                FontSize = 12,
                            };
                            sp2.Children.Add(l1);
                            mInlinePField = id;
                            mInlineLabel = new Label
                            {
                                Content = $"{idValue}",
                                FontSize = 12,
                                Margin = new Thickness(-5, 0, 0, 0)
                            };
                            sp2.Children.Add(mInlineLabel);
                            var l3 = new Label
                            {
                                Content = (messages.Length > 1 ? messages[1].Trim() : ""),
                                FontSize = 12,
                                Margin = new Thickness(-10, 0, 0, 0)
                            };
                            sp2.Children.Add(l3);
                            uie = sp2;
                            break;
                    }
                    // Access id 0 is open to all roles, 1 only to Programmer, and 2 to Operator or
                    // Programmer. Other ids keep the control's default hit-testing.
                    if (uie is not null)
                    {
                        var userRole = CAMLib.Lib.UserRole;
                        if (t.Item1 == 0)
                        {
                            uie.IsHitTestVisible = true;
                        }
                        else if (t.Item1 == 1)
                        {
                            uie.IsHitTestVisible = (userRole == EUserRole.Programmer);
                        }
                        else if (t.Item1 == 2)
                        {
                            uie.IsHitTestVisible = userRole == EUserRole.Operator || userRole == EUserRole.Programmer;
                        }
                        // Labelled controls sit in the middle column, and the others span all
                        // three columns.
                        if (isContaining)
                        {
                            Grid.SetColumn(uie, 1);
                        }
                        else
                        {
                            Grid.SetColumnSpan(uie, 3);
                        }
                        grid.Children.Add(uie);
                    }
                    // The unit column is skipped for type 19, which already shows its unit inline.
                    if (messages.Length == 2 && infoType != 19)
                    {
                        unit = messages[1].Trim();
                        if (!string.IsNullOrWhiteSpace(unit))
                        {
                            var s = new TextBlock
                            {
                                Margin = new Thickness(5),
                                VerticalAlignment = VerticalAlignment.Center,
                                FontSize = 20,
                                Text = unit,
                                Foreground = UILib.MacSettingsUnitTxt
                            };
                            Grid.SetColumn(s, 2);
                            grid.Children.Add(s);
                        }
                    }
                    // Monitor entries get a label and value line in the monitor section, and the
                    // row grid built above is not shown.
                    if (read)
                    {
                        monitors.Add(new(exp, idValue, unit, id, infoType));
                    }
                    else
                    {
                        sp.Children.Add(grid);
                    }
                }
            }
            // The monitor section is a header followed by a grid of label, separator and value
            // columns. Only the value TextBlocks are kept, in mReadOnlyCtrls, for the tick to
            // refresh.
            var cnt = monitors.Count;
            if (cnt > 0)
            {
                var tb = new TextBlock()
                {
                    Text = EMsg.Monitor.X(),
                    FontSize = 24,
                    Foreground = UILib.TextBrush,
                    Margin = new Thickness(5)
                };
                var lbl = new Border()
                {
                    Child = tb,
                    Height = 40,
                    Background = UILib.SettingsHeader,
                    Width = double.NaN,
                    Margin = new Thickness(5)
                };
                sp.Children.Add(lbl);
                // A local grid; it shadows the page's mGrid field inside this block.
                var mGrid = new Grid();

                for (int i = 0; i < 3; i++)
                {
                    var colDef = new ColumnDefinition();
                    if (i <= 1)
                    {
                        colDef.Width = GridLength.Auto;
                    }
                    mGrid.ColumnDefinitions.Add(colDef);
                }
                var count = 0;
                foreach (var m in monitors)
                {
                    var rowDef = new RowDefinition();
                    mGrid.RowDefinitions.Add(rowDef);
                    var lMsg = new TextBlock
                    {
                        Margin = new Thickness(5),
                        VerticalAlignment = VerticalAlignment.Center,
                        FontSize = 20,
                        Text = m.Item1,
                        MaxWidth = 500,
                        TextWrapping = TextWrapping.WrapWithOverflow,
                        Foreground = UILib.MacSettingsInnerTxt
                    };
                    Grid.SetRow(lMsg, count);
                    mGrid.Children.Add(lMsg);
                    var monitorTb = new TextBlock
                    {
                        Margin = new Thickness(5),
                        VerticalAlignment = VerticalAlignment.Center,
                        FontSize = 20,
                        Text = (m.Item2).ToString("0.###") + " " + m.Item3,
                        Foreground = UILib.MacSettingsUnitTxt
                    };
                    // Registers the value TextBlock with its P-field, unit and info type, so
                    // OnTimerTick can reformat it.
                    mReadOnlyCtrls.Add(new(m.Item4, monitorTb, m.Item3, m.Item5));
                    Grid.SetRow(monitorTb, count);
                    Grid.SetColumn(monitorTb, 2);
                    mGrid.Children.Add(monitorTb);
                    rowDef = new RowDefinition { Height = GridLength.Auto };
                    mGrid.RowDefinitions.Add(rowDef);
                    var hLine = new Line { X1 = 0, X2 = 350, Stroke = UILib.MacSettingsInnerTxt, Margin = new Thickness(5, 0, 0, 0) };
                    Grid.SetRow(hLine, ++count);
                    Grid.SetColumnSpan(hLine, 3);
                    mGrid.Children.Add(hLine);
                }
                var vLine = new Line { Y1 = 0, Y2 = 37.5 * cnt, Stroke = UILib.MacSettingsInnerTxt };
                Grid.SetRowSpan(vLine, mGrid.RowDefinitions.Count);
                Grid.SetColumn(vLine, 1);
                mGrid.Children.Add(vLine);
                sp.Children.Add(mGrid);
            }
            return dp;
        }

        /// <summary>
        /// Handles the info-panel numeric edits. A value outside Min..Max gets a red border and
        /// sets the edit's flag, which blocks Start and Stop, and is not written. An in-range value
        /// clears the flag and is written to the P-field from the Tag; "NoAlertMsg;57;" gives id
        /// 57.
        /// </summary>
        private void OnEditTextChanged(object sender, TextChangedEventArgs e)
        {
            var edit = (sender as NumericEdit)!;
            var value = edit.Value;
            // Monitor edits are not in the flag list, so idx is -1 for them and only the border
            // and the write apply.
            var idx = mNumericEditFlags.FindIndex(x => x.Item1 == edit);
            if (value < edit.Min || value > edit.Max)
            {
                if (idx != -1)
                {
                    mNumericEditFlags[idx] = new(edit, true);
                }
                edit.BorderThickness = new Thickness(1);
                edit.BorderBrush = Brushes.Red;
                return;
            }
            edit.BorderThickness = new Thickness(1);
            edit.BorderBrush = UILib.CtrlBorder;
            if (idx != -1)
            {
                mNumericEditFlags[idx] = new(edit, false);
            }
            var id = Convert.ToUInt16(edit.Tag.ToString()!.Split(';')[1]);
            Settings.Machine.WritePField(id, edit.Value);
        }

        private void OnCheckBoxClick(object sender, RoutedEventArgs e)
        {
            var cb = (sender as CheckBox)!;
            // The Tag holds the boxed ushort P-field id set when the checkbox was built.
            var id = (ushort)cb.Tag;
            Settings.Machine.WritePField(id, cb.IsChecked == true ? 1 : 0);
        }

        /// <summary>
        /// Writes a combo change. A Tuple&lt;ushort, Dictionary&gt; tag means an enum combo: gas
        /// and focus diameter write the enum's numeric value (Air writes 3) and the other enums
        /// write the selected index. A Tuple&lt;bool, ushort&gt; tag means the type-9 page list,
        /// which sends a TT command.
        /// </summary>
        private void OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var combo = (sender as ComboBox)!;
            var machine = Settings.Machine;
            if (combo.Tag is not Tuple<bool, ushort>)
            {
                var info = (combo.Tag as Tuple<ushort, Dictionary<string, object?>>)!;
                var item = info.Item2.ElementAt(combo.SelectedIndex);
                // Enum.TryParse is given the enum member name, so it succeeds only for names that
                // EGasType defines.
                if (Enum.TryParse(typeof(EGasType), item.Value!.ToString(), out var gas))
                {
                    machine.WritePField(info.Item1, (int)gas!);
                    return;
                }
                if (Enum.TryParse(typeof(EFocusDiameter), item.Value!.ToString(), out var focus))
                {
                    machine.WritePField(info.Item1, (int)focus!);
                    return;
                }
                machine.WritePField(info.Item1, combo.SelectedIndex);
                return;
            }
            // The command is ASCII "TT:" or "TT2:" followed by the selected page name, which is
            // the dictionary value because SelectedValuePath is "Value".
            var ttKeyWord = IsTrumpfLTTDB ? "TT2" : "TT";
            var cmdBytes = Encoding.ASCII.GetBytes(ttKeyWord + ":" + combo.SelectedValue.ToString());
            CAMLib.Lib.DBPageId = Convert.ToInt32(((KeyValuePair<string, object?>)combo.SelectedItem).Key);
            // The length passes through byte, so it is taken modulo 256.
            machine.SendPLCMsg(CAMLib.QUAROFEN.ESB0.RawDataTransfer, 250, 145, 0, (short)(byte)cmdBytes.Length, cmdBytes);
        }

        /// <summary>
        /// Each radio handler writes the numeric value of its button's enum to the P-field in its
        /// Tag. Checked fires only for the button that becomes checked.
        /// </summary>
        private void OnChecked(object sender, RoutedEventArgs e)
        {
            var tag = ((sender as RadioButton)!.Tag as Tuple<EPilotLaserMode, ushort>)!;
            Settings.Machine.WritePField(tag.Item2, (int)tag.Item1);
        }

        private void OnMeasureChecked(object sender, RoutedEventArgs e)
        {
            var tag = ((sender as RadioButton)!.Tag as Tuple<EMeasure, ushort>)!;
            Settings.Machine.WritePField(tag.Item2, (int)tag.Item1);
        }

        private void OnOffsetModeChecked(object sender, RoutedEventArgs e)
        {
            var tag = ((sender as RadioButton)!.Tag as Tuple<EOffsetMode, ushort>)!;
            Settings.Machine.WritePField(tag.Item2, (int)tag.Item1);
        }

        private void OnFocusRefModeChecked(object sender, RoutedEventArgs e)
        {
            var tag = ((sender as RadioButton)!.Tag as Tuple<EFocusRefMode, ushort>)!;
            Settings.Machine.WritePField(tag.Item2, (int)tag.Item1);
        }

        private void OnCalibrationModeChecked(object sender, RoutedEventArgs e)
        {
            var tag = ((sender as RadioButton)!.Tag as Tuple<ECalibrationMode, ushort>)!;
            Settings.Machine.WritePField(tag.Item2, (int)tag.Item1);
        }

        /// <summary>
        /// Restores the normal colours of the highlighted row. mSelected is cleared only when t is
        /// that same row, so SelectRow can select it afresh.
        /// </summary>
        private void DeselectTB(TextBlock? t)
        {
            if (mSelected is not null)
            {
                mSelected.Item1.Background = Brushes.Transparent;
                mSelected.Item1.Foreground = UILib.MacSettingsInnerTxt;
                foreach (var ne in mSelected.Item2)
                {
                    ne.Background = UILib.InnerFrameBgrd;
                    ne.Foreground = UILib.MacSettingsInnerTxt;
                }
                if (mSelected.Item1 == t)
                {
                    mSelected = null;
                    return;
                }
            }
        }

        /// <summary>
        /// The sender is a NumericEdit, so when the TextBlock cast yields null the highlight is
        /// removed but mSelected is kept. The edit is a focus scope only while it has focus.
        /// </summary>
        private void OnGotFocus(object sender, RoutedEventArgs e)
        {
            DeselectTB(sender as TextBlock);
            FocusManager.SetIsFocusScope(sender as NumericEdit, true);
        }

        private void OnLostFocus(object sender, RoutedEventArgs e)
        {
            FocusManager.SetIsFocusScope(sender as NumericEdit, false);
        }

        private void OnHeaderMouseDown(object sender, RoutedEventArgs e)
        {
            SelectRow(sender as TextBlock);
        }

        /// <summary>
        /// Highlights a row header and the NumericEdits in the same grid row, then writes the grid
        /// row to the P-field at mSelectedIdx. The header showing "0" has Tag 1, so selecting it
        /// writes 1. A null row is ignored and leaves any highlight as it is.
        /// </summary>
        private void SelectRow(TextBlock? t)
        {
            if (t is null)
            {
                return;
            }
            DeselectTB(t);
            // The cells are found by matching their grid row with the header's Tag, which Add sets
            // to the grid row.
            mSelected = Tuple.Create(t, (t.Parent as Grid)!.Children.OfType<NumericEdit>().Where(c => Grid.GetRow(c) == (int)t.Tag).ToList());
            t.Background = UILib.ListViewItemHover;
            t.Foreground = UILib.TextBrush;
            foreach (var ne in mSelected.Item2)
            {
                ne.Background = UILib.ListViewItemHover;
                ne.Foreground = UILib.TextBrush;
            }
            var machine = Settings.Machine;
            machine.WritePField(mSelectedIdx, Convert.ToDouble(t.Tag));
        }

        /// <summary>
        /// Handles the table cells, whose Tag is the P-field id as text. Out-of-range values are
        /// ignored without a border change.
        /// </summary>
        private void OnTextChanged(object sender, TextChangedEventArgs e)
        {
            var edit = (sender as NumericEdit)!;
            ushort id = Convert.ToUInt16((edit.Tag).ToString());
            if (edit.Value < edit.Min || edit.Value > edit.Max)
            {
                return;
            }
            var machine = Settings.Machine;
            machine.WritePField(id, edit.Value);
        }

        /// <summary>
        /// Builds a titled panel with a three-column grid of PLC key buttons inside a scroller.
        /// Keys without a display tuple are left out, so each button in mButtons has a tuple for
        /// GetTuple to find later.
        /// </summary>
        private DockPanel? AddItems(string title, List<PLCKeyType> plcType)
        {
            var d = new DockPanel();

            var tb1 = new TextBlock
            {
                Text = title,
                FontFamily = UILib.BigFont,
                Foreground = UILib.CtrlsPageTitle,
                FontSize = 18,
                Margin = new Thickness(8, 8, 8, 0)
            };
            d.Children.Add(tb1);
            DockPanel.SetDock(tb1, Dock.Top);

            var up = new System.Windows.Controls.Primitives.UniformGrid
            {
                Columns = 3,
                VerticalAlignment = VerticalAlignment.Top
            };

            var s = new ScrollViewer
            {
                VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
                Padding = new Thickness(4),
                Content = up
            };
            for (var i = 0; i < plcType.Count; i++)
            {
                var item = plcType[i];
                var t = GetTuple(item);
                if (t is null) continue;
                var b = new Button()
                {
                    Content = t.Item2,
                    Tag = item,
                    Margin = new Thickness(5),
                    Height = 70,
                    Style = ResUtils.GetResource("PLCKeyBtnStyle") as Style,
                    Background = UILib.CtrlsBtnsBgrd
                };
                mButtons.Add(b);
                b.LostMouseCapture += OnLostMouseCapture;
                // Both press and release go to OnMouseClick, which tells them apart by
                // ButtonState. LostMouseCapture covers a release that never reaches the button.
                b.PreviewMouseLeftButtonDown += OnMouseClick;
                b.PreviewMouseLeftButtonUp += OnMouseClick;
                up.Children.Add(b);
            }
            d.Children.Add(s);
            return d;
        }

        /// <summary>
        /// Creates the five program-control buttons. Each Tag is its loop index, so the commands
        /// array must stay in ECtrlPgmCmd order for the mouse handlers' switches to match.
        /// </summary>
        private StackPanel DrawStartStopBtns()
        {
            var sp1 = new StackPanel { Orientation = Orientation.Horizontal, Margin = new Thickness(5) };
            string[] commands = [ECmd.Help.ToS(), ECmd.SaveParams.ToS(), ECmd.Cancel.ToS(), ECmd.Start.ToS(), ECmd.Stop.ToS()];
            for (int i = 0; i < commands.Length; i++)
            {
                var img = new Image()
                {
                    HorizontalAlignment = HorizontalAlignment.Left,
                    Stretch = Stretch.Uniform,
                    Height = 40,
                    Width = 40,
                    Source = ResUtils.GetImage(ResUtils.GetImageName(commands[i]))
                };
                var btn = new Button()
                {
                    Content = img,
                    Style = (ResUtils.GetResource("Res_ExpandOnClick") as Style)!,
                    Tag = i,
                    IsHitTestVisible = (Settings.Machine is not SimMachine)
                };
                btn.PreviewMouseDown += OnMouseDown;
                btn.PreviewMouseUp += OnMouseUp;
                if (i == (int)ECtrlPgmCmd.Start || i == (int)ECtrlPgmCmd.Stop)
                {
                    // When the machine options use external start and stop, these two buttons are
                    // collapsed.
                    btn.Visibility = (PelbeRex.MLib.PLCOptions.ExternalStartStop)? Visibility.Collapsed: Visibility.Visible;
                }
                btn.Margin = new Thickness(2, 0, 5, 0);
                switch (i)
                {
                    case (int)ECtrlPgmCmd.Help:
                        mHelp = btn;
                        // Help and Save start disabled; control records in AddInfoItems enable
                        // them.
                        mHelp!.IsEnabled = false;
                        break;
                    case (int)ECtrlPgmCmd.Save:
                        mSave = btn;
                        mSave!.IsEnabled = false;
                        break;
                    case (int)ECtrlPgmCmd.Start:
                        // The wide left margin sets Start and Stop apart from Help, Save and
                        // Cancel.
                        btn.Margin = new Thickness(110, 0, 5, 0);
                        mStart = btn;
                        break;
                    case (int)ECtrlPgmCmd.Cancel:
                        mCancel = btn;
                        break;
                    case (int)ECtrlPgmCmd.Stop:
                        mStop = btn;
                        break;
                }
                sp1.Children.Add(btn);
            }
            return sp1;
        }

        /// <summary>
        /// Builds the controls grid. Column 0 holds the system programs, plus the service programs
        /// for the Operator role, and column 2 holds machine control and pallet control. Row 3
        /// carries the program buttons, and column 1 carries a vertical divider.
        /// </summary>
        private Grid GetControlsUI()
        {
            var main = new Grid
            {
                Margin = new Thickness(-5, 25, 0, 0),
                Background = UILib.CtrlsPageBgrd
            };
            var pk = PelbeRex.MLib.PLCKeys;
            List<PLCKeyType> ctrlKeys = [];
            List<PLCKeyType> palletCtrlKeys = [];
            List<PLCKeyType> pgmSelectionKeys = [];
            List<PLCKeyType> serviceKeys = [];
            // Every public property of PLCKeys that holds a PLCKeyType is sorted by its Type.
            // Other properties and other key types are skipped, and buttons follow the order
            // GetProperties returns.
            var pis = pk.GetType().GetProperties();
            foreach (var pi in pis)
            {
                if (pi.GetValue(pk) is not PLCKeyType prop) continue;
                if (prop.Type == PLCKeyType.EPLCKeyState.MachineControl)
                {
                    ctrlKeys.Add(prop);
                }
                else if (prop.Type == PLCKeyType.EPLCKeyState.PalletControl)
                {
                    palletCtrlKeys.Add(prop);
                }
                else if (prop.Type == PLCKeyType.EPLCKeyState.ProgramSelection)
                {
                    pgmSelectionKeys.Add(prop);
                }
                else if (prop.Type == PLCKeyType.EPLCKeyState.ServiceProgram)
                {
                    serviceKeys.Add(prop);
                }
            }
            // Three star and auto rows and columns: row 0 is 1.4 star, row 1 and column 1 size to
            // their divider lines, and the rest share the remaining space.
            for (var i = 0; i < 3; i++)
            {
                var col = new ColumnDefinition();
                var row = new RowDefinition();
                if (i == 0)
                {
                    row.Height = new GridLength(1.4, GridUnitType.Star);
                }
                if (i == 1)
                {
                    row.Height = col.Width = GridLength.Auto;
                }
                main.ColumnDefinitions.Add(col);
                main.RowDefinitions.Add(row);
            }
            main.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            var d1 = AddItems(ECmd.SysPrograms.X(), pgmSelectionKeys)!;
            // "SystemPgms" tags mark what the info panel hides and DeactivateSysPrg shows again.
            d1.Tag = "SystemPgms";
            main.Children.Add(d1);
            // Only the Operator role gets the service programs list. For other roles the system
            // programs fill rows 0 to 2.
            if (CAMLib.Lib.UserRole == EUserRole.Operator)
            {
                var line = new RLine(UILib.CheckBoxTxt, 1, false)
                {
                    Tag = "SystemPgms"
                };
                main.Children.Add(line);
                Grid.SetRow(line, 1);
                var d2 = AddItems(EMsg.ServiceProgram.X(), serviceKeys)!;
                d2.Tag = "SystemPgms";
                main.Children.Add(d2);
                Grid.SetRow(d2, 2);
            }
            else
            {
                Grid.SetRowSpan(d1, 3);
            }
            var startStopBtnsPanel = DrawStartStopBtns();
            main.Children.Add(startStopBtnsPanel);
            Grid.SetRow(startStopBtnsPanel, 3);
            var vLine = new RLine(UILib.CheckBoxTxt, 1, true);
            main.Children.Add(vLine);
            Grid.SetColumn(vLine, 1);
            Grid.SetRowSpan(vLine, 4);
            var d = AddItems(EMsg.MachineControl.X(), ctrlKeys);
            main.Children.Add(d);
            Grid.SetColumn(d, 2);
            var hLine = new RLine(UILib.CheckBoxTxt, 1, false);
            main.Children.Add(hLine);
            Grid.SetColumn(hLine, 2);
            Grid.SetRow(hLine, 1);
            var d3 = AddItems(EMsg.PalletControl.X(), palletCtrlKeys);
            main.Children.Add(d3);
            Grid.SetColumn(d3, 2);
            Grid.SetRow(d3, 2);
            return main;
        }

        /// <summary>
        /// Draws a grid table: a 50-wide row-number column, a header row of column names, and one
        /// 35-high row per range step with a NumericEdit per column. Each cell tag is "id;min;max".
        /// values needs at least one entry per row, and the caller builds exactly that many.
        /// </summary>
        private Border RenderTable(List<Tuple<string, double, double>> header, double range, List<Tuple<double[], double[]>> values, List<int> readOnlyCols)
        {
            var border = new Border()
            {
                BorderThickness = new Thickness(1),
                BorderBrush = Brushes.Gray
            };
            var grid = new Grid();
            border.Child = grid;
            // Starts a fresh row list, so the tick only matches rows of this table.
            mTableTBs = [];

            void AddCol(bool auto = false)
            {
                var colDef = new ColumnDefinition();
                if (auto)
                {
                    colDef.Width = new GridLength(50);
                }
                grid.ColumnDefinitions.Add(colDef);
            }
            void AddRow() => grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(35) });

            AddCol(true);
            AddRow();
            for (var j = 0; j < header.Count; j++)
            {
                AddCol();
                Add(header[j].Item1, 0, j + 1);
            }
            // Grid rows start at 1, but the shown row numbers start at 0. The loop runs while i is
            // at most range, so a range of 2.5 gives two rows.
            for (int i = 1; i <= range; i++)
            {
                AddRow();
                Add($"{i - 1}", i, 0);
                var currentVals = values[i - 1].Item2;
                for (var j = 0; j < header.Count; j++)
                {
                    AddNumericEdit(currentVals[j], i, j + 1, $"{values[i - 1].Item1[j]};{header[j].Item2};{header[j].Item3}");
                }
            }
            DrawGridLines();
            return border;

            // Creates a cell limited to the column's Min..Max, read-only when its column is listed
            // in readOnlyCols. It is registered for refresh on each tick and for handler cleanup.
            void AddNumericEdit(double val, int row, int col, string tag)
            {
                var style = (ResUtils.GetResource("NumericEditStyle") as Style)!;
                var temp = tag.Split(';');
                var ctrl = new NumericEdit(val)
                {
                    HorizontalAlignment = HorizontalAlignment.Stretch,
                    VerticalAlignment = VerticalAlignment.Stretch,
                    FontSize = 15,
                    Tag = temp[0],
                    Style = style,
                    BorderThickness = new Thickness(0),
                    IsReadOnly = readOnlyCols.Contains(col),
                    Min = Convert.ToDouble(temp[1]),
                    Max = Convert.ToDouble(temp[2])
                };
                mTableNumericEdits.Add(new(ctrl, Convert.ToUInt16(temp[0])));
                ctrl.TextChanged += OnTextChanged;
                ctrl.GotFocus += OnGotFocus;
                ctrl.LostFocus += OnLostFocus;
                mHandlers.Add(ctrl);
                Grid.SetColumn(ctrl, col);
                Grid.SetRow(ctrl, row);
                grid.Children.Add(ctrl);
            }
            // Column titles get a minimum width and nothing else. Row numbers (column 0) are
            // tagged with their grid row, registered in mTableTBs, and become clickable to select
            // their row.
            void Add(string str, int row, int col)
            {
                var tb = new TextBlock
                {
                    Text = str + " ",
                    FontWeight = FontWeights.Bold,
                    FontSize = 15,
                    TextAlignment = TextAlignment.Center,
                    VerticalAlignment = VerticalAlignment.Stretch,
                    Padding = new Thickness(0, 5, 0, 0),
                    Foreground = UILib.MacSettingsInnerTxt
                };
                Grid.SetColumn(tb, col);
                Grid.SetRow(tb, row);
                grid.Children.Add(tb);
                if (col != 0)
                {
                    tb.MinWidth = 100;
                    return;
                }
                tb.Tag = row;
                mTableTBs.Add(new(row, tb));
                mHandlers.Add(tb);
                // The row whose grid row equals the value at mActiveIdx becomes the first selected
                // row.
                if (row == Settings.Machine.ReadPField(mActiveIdx))
                {
                    mFirstRow = tb;
                }
                tb.MouseDown += OnHeaderMouseDown;
            }
            // Draws one-pixel gray rectangles on the right edge of each column except the last,
            // and on the bottom edge of each row except the last.
            void DrawGridLines()
            {
                var colsLen = grid.ColumnDefinitions.Count;
                var rowsLen = grid.RowDefinitions.Count;
                for (var j = 0; j < colsLen - 1; j++)
                {
                    var rectangle = new Rectangle
                    {
                        Width = 1,
                        HorizontalAlignment = HorizontalAlignment.Right,
                        VerticalAlignment = VerticalAlignment.Stretch,
                        Fill = Brushes.Gray,
                        SnapsToDevicePixels = true
                    };
                    Grid.SetColumn(rectangle, j);
                    Grid.SetRow(rectangle, 0);
                    Grid.SetRowSpan(rectangle, rowsLen);
                    grid.Children.Add(rectangle);
                }
                for (var i = 0; i < rowsLen - 1; i++)
                {
                    var rectangle = new Rectangle
                    {
                        Height = 1,
                        HorizontalAlignment = HorizontalAlignment.Stretch,
                        VerticalAlignment = VerticalAlignment.Bottom,
                        Fill = Brushes.Gray,
                        SnapsToDevicePixels = true
                    };
                    Grid.SetColumn(rectangle, 0);
                    Grid.SetRow(rectangle, i);
                    Grid.SetColumnSpan(rectangle, colsLen);
                    grid.Children.Add(rectangle);
                }
            }
        }

        /// <summary>
        /// Lays out the page as a DockPanel: a header strip with the title, speed override and
        /// controller state, then the laser parameter panel, PLC message pane and info button, then
        /// the program control keys at the bottom. The controls grid is added last so it fills the
        /// remaining space.
        /// </summary>
        private void InitUI()
        {
            var main = new DockPanel();
            Content = main;

            var sp = new StackPanel { Orientation = Orientation.Horizontal };
            var tb = new TextBlock { Text = EMasterMode.Controls.X(), FontFamily = UILib.BigFont, FontSize = UILib.Size20, Margin = new Thickness(15, 0, 0, 0), Foreground = UILib.HeaderText };
            sp.Children.Add(tb);
            tb = new TextBlock { Text = "•  " + EMsg.SpeedOverride.X() + ": ", FontFamily = UILib.BigFont, FontSize = UILib.Size20, Margin = new Thickness(15, 0, 0, 0), Foreground = UILib.HeaderText };
            sp.Children.Add(tb);
            mOverride = new TextBlock { FontFamily = UILib.BigFont, FontSize = UILib.Size20, Foreground = UILib.MacSettingsUnitTxt };
            sp.Children.Add(mOverride);
            tb = new TextBlock { Text = "•  " + EMsg.NCRState.X() + ": ", FontFamily = UILib.BigFont, FontSize = UILib.Size20, Margin = new Thickness(15, 0, 0, 0), Foreground = UILib.HeaderText };
            sp.Children.Add(tb);
            mNCRStatus = new TextBlock { FontFamily = UILib.BigFont, FontSize = UILib.Size20, Foreground = UILib.MacSettingsUnitTxt };
            var machine = Settings.Machine;
            // Filled once here so the header shows values before the first timer tick.
            mNCRStatus.Text = machine.ControllerStatus.X();
            mOverride.Text = machine.GetSpeedOverride().ToString("#.##");
            sp.Children.Add(mNCRStatus);
            Grid.SetRow(sp, 0);
            main.Children.Add(sp);
            DockPanel.SetDock(sp, Dock.Top);
            var topPage = new StackPanel();
            mPanel = new LaserParamsPanel()
            {
                Margin = new Thickness(0, 20, 80, 10)
            };
            topPage.Children.Add(mPanel);
            mPLCMsgPane = new TextBlock
            {
                Foreground = UILib.MacSettingsUnitTxt,
                FontFamily = UILib.BigFont,
                FontSize = UILib.Size20,
                HorizontalAlignment = HorizontalAlignment.Left,
                Style = (FindResource("PLCMsgTB") as Style)!,
                TextWrapping = TextWrapping.Wrap,
                Margin = new Thickness(0, 0, 6, -20)
            };
            topPage.Children.Add(mPLCMsgPane);
            var imagename = ECmd.Info.ToS();
            var image = new Image()
            {
                HorizontalAlignment = HorizontalAlignment.Right,
                Width = 35,
                Height = 35,
                Stretch = Stretch.Uniform,
                Source = ResUtils.GetImage(ResUtils.GetImageName(imagename))
            };
            mInfoBtn = new Button()
            {
                Content = image,
                HorizontalAlignment = HorizontalAlignment.Right,
                Style = (ResUtils.GetResource("Res_ExpandOnClick") as Style)!,
                Margin = new Thickness(0, -20, 6, -20)
            };
            mInfoBtn.Click += OnClick;
            topPage.Children.Add(mInfoBtn);
            DockPanel.SetDock(topPage, Dock.Top);

            main.Children.Add(topPage);
            var dockBtnsPanel = new DockPanel
            {
                LastChildFill = false
            };

            mPrgCtrlPanel = new()
            {
                Margin = new Thickness(0, 0, 15, 0)
            };
            dockBtnsPanel.Children.Add(mPrgCtrlPanel);
            DockPanel.SetDock(mPrgCtrlPanel, Dock.Right);
            main.Children.Add(dockBtnsPanel);
            DockPanel.SetDock(dockBtnsPanel, Dock.Bottom);

            mGrid = GetControlsUI();
            main.Children.Add(mGrid);
        }

        /// <summary>
        /// Shows a Mask owned by the main window, then the modal MachineInfo dialog owned by the
        /// mask. The main window is activated before the mask closes, so focus returns to it.
        /// </summary>
        private void OnClick(object sender, RoutedEventArgs e)
        {
            var mw = Application.Current.MainWindow;
            var mask = new Mask
            {
                Owner = mw
            };
            mask.Show();
            var machInfo = new MachineInfo
            {
                Owner = mask
            };
            machInfo.ShowDialog();
            mw.Activate();
            mask.Close();
        }

        /// <summary>
        /// When capture is lost while a key is held, the key is released exactly as a mouse-up
        /// would.
        /// </summary>
        private void OnLostMouseCapture(object sender, MouseEventArgs e)
        {
            if (mPLCKey is null || !miMouseDown)
            {
                return;
            }
            HandleMouseEvents(mPLCKey, false);
        }

        /// <summary>
        /// On a machine error, Cancel is disabled and the last key's pressed background is cleared.
        /// No key release is sent from here.
        /// </summary>
        private void OnMachineError(string arg1, int arg2)
        {
            Dispatcher.BeginInvoke(() =>
            {
                mCancel!.IsEnabled = false;
                if (mPLCKey is null)
                {
                    return;
                }
                mPLCKey.Background = UILib.CtrlsBtnsBgrd;
            });        
        }

        private void OnMouseClick(object sender, MouseButtonEventArgs e)
        {
            var c = sender as Button;
            var state = (e.ButtonState == MouseButtonState.Pressed);
            HandleMouseEvents(c!, state);
        }

        /// <summary>
        /// On a Start press, StartProgram(0, true) is sent only while miStart allows it, and the
        /// held state is recorded. On a Stop press, StopProgram(true) is sent on every press.
        /// </summary>
        private void OnMouseDown(object sender, MouseButtonEventArgs e)
        {
            var machine = Settings.Machine;
            if (machine is SimMachine)
            {
                return;
            }
            var tag = ((sender as Button)!.Tag);
            if (tag is int)
            {
                switch ((int)tag)
                {
                    case (int)ECtrlPgmCmd.Start:
                        if (miStart)
                        {
                            machine.StartProgram(0, true);
                            miStartMouseDown = true;
                            miStart = false;
                        }
                        break;
                    case (int)ECtrlPgmCmd.Stop:
                        machine.StopProgram(true);
                        break;
                }
            }
        }

        /// <summary>
        /// Acts on release: Help shows the stored text, Save asks for confirmation before sending
        /// the save request, and Cancel ends the system program with a PLC message. Start sends its
        /// release, and Stop sends StopProgram() and re-arms Start.
        /// </summary>
        private void OnMouseUp(object sender, MouseButtonEventArgs e)
        {
            var machine = Settings.Machine;
            if (machine is SimMachine)
            {
                return;
            }
            var tag = ((sender as Button)!.Tag);
            if (tag is int)
            {
                switch ((int)tag)
                {
                    case (int)ECtrlPgmCmd.Help:
                        PromptBox.Alert(mHelpTxt!);
                        break;
                    case (int)ECtrlPgmCmd.Save:
                        if (PromptBox.AskYesNo(EMsg.SaveParams.X()))
                        {
                            int res = machine.SendPLCMsg(CAMLib.QUAROFEN.ESB0.RawDataTransfer, 244, 132, 0, 1, new byte[] { 1 });
                            // The console message is chosen by whether SendPLCMsg returned 1. The
                            // final result arrives later through AckSaveParams.
                            if(res == 1)
                            {
                                Console.ForegroundColor = ConsoleColor.Yellow;
                                Console.WriteLine("Save params request sent successfully!!");
                            }
                            else
                            {
                                Console.ForegroundColor = ConsoleColor.Red;
                                Console.WriteLine("Save params request sent failed!!");
                            }
                            Console.ResetColor();
                        }
                        break;
                    case (int)ECtrlPgmCmd.Cancel:
                        // Sends the cancel message to the PLC, unlike the resets caused by the
                        // machine itself.
                        DeactivateSysPrg(true);
                        mHelpTxt = "";
                        machine.G253MsgTxt = "";
                        break;
                    case (int)ECtrlPgmCmd.Start:
                        // A mouse-up on Start sends a second start with iPressed false, after the
                        // one sent on mouse-down.
                        machine.StartProgram(0, false);
                        miStartMouseDown = false;
                        break;
                    case (int)ECtrlPgmCmd.Stop:
                        machine.StopProgram();
                        miStart = true;
                        machine.G253MsgTxt = "";
                        break;
                }               
            }
        }

        /// <summary>
        /// Records the key, re-arms Start, and tracks the held state. The dirty flag is set only on
        /// a press, so a release with no earlier press is dropped by ProcessPLCKey.
        /// </summary>
        private void HandleMouseEvents(Button btn, bool iPressed)
        {
            mPLCKey = btn;
            miStart = true;
            if (iPressed)
            {
                miPLCKeyDirty = true;
                miMouseDown = true;
            }
            else
            {
                miMouseDown = false;
            }
            btn.Background = iPressed ? UILib.CtrlsBtnsPressedBgrd : UILib.CtrlsBtnsBgrd;
            ProcessPLCKey((btn.Tag as PLCKeyType)!, iPressed);
        }

        /// <summary>
        /// Returns the page to the program lists: it disables Help, Save and Cancel, optionally
        /// tells the PLC, removes the info panel and clears what the tick refreshes. It then shows
        /// the "SystemPgms" items again and detaches the table handlers. UpdatePLCKeys calls it on
        /// each tick while no system program is acknowledged.
        /// </summary>
        private void DeactivateSysPrg(bool iSendPLCMsg)
        {
            if(mPLCKey is not null)
            {
                mPLCKey.Background = UILib.CtrlsBtnsBgrd;
            }
            mCancel!.IsEnabled = false;
            mHelp!.IsEnabled = false;
            mSave!.IsEnabled = false;
            mNumericEditFlags.Clear();
            if (iSendPLCMsg)
            {
                Settings.Machine.SendPLCMsg(CAMLib.QUAROFEN.ESB0.RawDataTransfer, 244, 129, 0, 1, new byte[] { 1 });
            }
            // The buttons used above already exist after InitUI, and only the grid work below
            // needs mGrid.
            if (mGrid is null) return;
            var p = mGrid.Children.OfType<DockPanel>().
                         FirstOrDefault(x => x.Tag is not null && x.Tag.ToString() == "SystemPgmInfo");
            if (p is not null)
            {
                mGrid!.Children.Remove(p);
                mReadOnlyCtrls.Clear();
                mTableNumericEdits.Clear();
                // Resetting mTTValue to NaN makes the next type-9 monitor send its TT command
                // again.
                mTTInfo.Clear();
                mTTValue = double.NaN;
            }
            foreach (FrameworkElement fe in mGrid!.Children)
            {
                if (fe.Tag is not null && fe.Tag.ToString() == "SystemPgms")
                {
                    fe.Visibility = Visibility.Visible;
                }
            }
            mInlineLabel = null;
            mTableTBs = [];
            mFirstRow = null;
            mSelected = null;
            mHandlers.ForEach(a =>
            {
                if (a is TextBlock t1)
                {
                    t1.MouseDown -= OnHeaderMouseDown;
                }
                if (a is NumericEdit ne)
                {
                    ne.TextChanged -= OnTextChanged;
                    ne.GotFocus -= OnGotFocus;
                    ne.LostFocus -= OnLostFocus;
                }
            });
        }

        /// <summary>
        /// Polls the machine on each timer tick and refreshes the header texts, the PLC message and
        /// its colour, key states, Start handling, the inline readout, the row highlight, table
        /// cells and monitors.
        /// </summary>
        private void OnTimerTick(object? sender, EventArgs e)
        {
            var machine = Settings.Machine;
            mNCRStatus!.Text = machine.ControllerStatus.X();
            mOverride!.Text = machine.GetSpeedOverride().ToString("#.##");
            if (!string.IsNullOrWhiteSpace(machine.PLCMessage))
            {
                mPLCMsgPane!.Text = machine.PLCMessage;
                var plcMsgColor = machine.PLCMessageColor;
                // Colour codes 0 to 4 choose a brush; any other code keeps the previous colour.
                switch (plcMsgColor)
                {
                    case 0:
                        mPLCMsgPane!.Foreground = Brushes.Orange;
                        break;
                    case 1:
                        mPLCMsgPane!.Foreground = Brushes.Blue;
                        break;
                    case 2:
                        mPLCMsgPane!.Foreground = UILib.MacSettingsUnitTxt;
                        break;
                    case 3:
                        mPLCMsgPane!.Foreground = Brushes.Red;
                        break;
                    case 4:
                        mPLCMsgPane!.Foreground = Brushes.DarkSeaGreen;
                        break;
                }
            }
            else
            {
                mPLCMsgPane!.Text = "";
            }
            mPanel!.Update();
            UpdatePLCKeys();
            mPrgCtrlPanel!.UpdateCtrlKeysState();
            var pgmRunning = machine.IsProgramRunning;
            // If Start is still held once the program is running, a released start (iPressed false) is sent
            // once and the held flag is cleared.
            if (miStartMouseDown & pgmRunning)
            {
                machine.StartProgram(0, false);
                miStartMouseDown = false;
            }
            // Once no program is running, the next Start press may send a start again.
            if (!pgmRunning)
            {
                miStart = true;
            }
            if (mInlineLabel is not null)
            {

                mInlineLabel.Content = $"{machine.ReadPField(mInlinePField)}";
            }
            // When idle, the highlight follows the row stored at mSelectedIdx; when running, it
            // follows the row at mActiveIdx. Other controller states leave the highlight as it is,
            // and a row that is not found leaves it unchanged.
            if (machine.ControllerStatus == EControllerStatus.Idle)
            {
                var v = mTableTBs.FirstOrDefault(x => x.Item1 == machine.ReadPField(mSelectedIdx));
                if (v is not null)
                {
                    SelectRow(v.Item2);
                }
                else
                {
                    SelectRow(null);
                }
            }
            else if (machine.ControllerStatus == EControllerStatus.Run)
            {
                var v = mTableTBs.FirstOrDefault(x => x.Item1 == machine.ReadPField(mActiveIdx));
                if (v is not null)
                {
                    SelectRow(v.Item2);
                }
                else
                {
                    SelectRow(null);
                }
            }
            // Table cells are overwritten with the machine's values on each tick.
            foreach (var ne in mTableNumericEdits)
            {
                ne.Item1.Value = machine.ReadPField(ne.Item2);
            }
            foreach (var m in mReadOnlyCtrls)
            {
                var unit = m.Item3;
                var id = m.Item1;
                var value = machine.ReadPField(id);
                var label = m.Item2;
                switch (m.Item4)
                {
                    case 12:
                        label.Text = ((EProtectiveGlassCond)(int)value).X();
                        break;
                    // State 0 shows NoData and 1 shows Measuring. State 2 shows the value of the
                    // next P-field, so id 40 reads P-field 41. Other states leave the text as it
                    // was.
                    case 13:
                        {
                            var ret = value;
                            if (ret == 0)
                            {
                                label.Text = EThreeState.NoData.X();
                            }
                            else if (ret == 1)
                            {
                                label.Text = EThreeState.Measuring.X();
                            }
                            else if (ret == 2)
                            {
                                label.Text = machine.ReadPField((ushort)(id + 1)).ToString("0.###") + " " + unit;
                            }
                        }
                        break;
                    // The TT command is sent only when the monitored value changes. A value of 12
                    // looks up key "12"; when it is found, its name is sent and shown, and
                    // otherwise InvalidTT is shown.
                    case 9:
                        if (mTTValue != value)
                        {
                            var ttKeyWord = IsTrumpfLTTDB ? "TT2" : "TT";
                            var si = mTTInfo.FirstOrDefault(x => x.Key == value.ToString()).Value;
                            if (si is not null)
                            {
                                var cmdBytes = Encoding.ASCII.GetBytes($"{ttKeyWord}:{si}");
                                Settings.Machine.SendPLCMsg(CAMLib.QUAROFEN.ESB0.RawDataTransfer, 250, 145, 0, (short)(byte)cmdBytes.Length, cmdBytes);
                                label.Text = $"{si} {unit}";
                            }
                            else
                            {
                                label.Text = EMsg.InvalidTT.X();
                            }
                        }
                        mTTValue = value;
                        break;
                    // Plain monitors show up to three decimals, so 3.14159 appears as "3.142"
                    // followed by the unit.
                    default:
                        label.Text = (value).ToString("0.###") + " " + unit;
                        break;
                }
            }
        }

        /// <summary>
        /// Sends a key state only when it flips. With a press, the entry (dpr, ack, index, false)
        /// must exist in CAMLib.Lib.PLCKeys; it is replaced by the true form before SendPLCKey.
        /// Repeated presses or releases find no match and do nothing.
        /// </summary>
        private void ProcessPLCKey(PLCKeyType item, bool iPressed)
        {
            if (!miPLCKeyDirty)
            {
                return;
            }           
            var dprAddress = item.DPRAddress;
            var addrAddress = item.AckAddress;
            var index = item.Index;
            var newTupleItem = (dprAddress, addrAddress, index, !iPressed);
            var idx = CAMLib.Lib.PLCKeys.IndexOf(newTupleItem);
            if (idx == -1)
            {
                return;
            }
            CAMLib.Lib.PLCKeys[idx] = (dprAddress, addrAddress, index, iPressed);
            Settings.Machine.SendPLCKey(item.DPRAddress, item.Index, iPressed);
            Console.ForegroundColor= ConsoleColor.Yellow;
            Console.WriteLine($"Controls page: DPR: {item.DPRAddress}, index: {item.Index}, Pressed: {iPressed}");
            Console.ResetColor();
            // Pauses the calling thread for 100 ms after each sent key; callers here run on the UI
            // thread.
            Thread.Sleep(100);
        }

        /// <summary>
        /// Per-tick key refresh. It shows each key's acknowledged caption and colour, and treats
        /// any acknowledged program-selection or service key as an active system program. It then
        /// sets the operation mode and the enabled state and images of Start, Stop and Cancel.
        /// </summary>
        private void UpdatePLCKeys()
        {
            var machine = Settings.Machine;
            if (machine is SimMachine)
            {
                return;
            }
            bool sysPgmActive = false;
            foreach (var ctrl in mButtons)
            {
                var item = (ctrl.Tag as PLCKeyType)!;
                var state = Settings.Machine.GetPLCKeyAck(item.AckAddress, item.Index);
                var t = GetTuple(item);
                // GetTuple cannot return null here, because AddItems created buttons only for keys
                // that have a tuple.
                ctrl.Content = state && !string.IsNullOrEmpty(item.Text2) ? t!.Item3 : t!.Item2;
                ctrl.Foreground = state ? UILib.CtrlsBtnsPressedForegrd : UILib.TextBrush;
                if ((item.Type == PLCKeyType.EPLCKeyState.ProgramSelection || item.Type == PLCKeyType.EPLCKeyState.ServiceProgram) && state && !sysPgmActive)
                {
                    sysPgmActive = true;
                }
            }
            Settings.IsPLCPgmActive = sysPgmActive;
            var t1 = mGrid!.Children.OfType<DockPanel>().
                         FirstOrDefault(x => x.Tag is not null && x.Tag.ToString() == "SystemPgmInfo");
            bool plcSysInfoExist = t1 is not null;
            if (plcSysInfoExist)
            {
                // The info panel ignores input while the controller is in Run.
                t1!.IsHitTestVisible = !(machine.ControllerStatus == EControllerStatus.Run);
            }
            // The mode is set on every tick: Setup while a system program is acknowledged,
            // Automatic otherwise. Cancel is enabled only when an info panel exists.
            if (sysPgmActive)
            {
                machine.SetOperationMode(PelbeRex.MLib.OperationMode.Setup);
                mCancel!.IsEnabled = (mGrid is not null) && plcSysInfoExist;
            }
            else
            {
                DeactivateSysPrg(false);
                machine.SetOperationMode(PelbeRex.MLib.OperationMode.Automatic);
            }

            if (!machine.IsProgramRunning)
            {
                machine.SetDprByte(0xE80, 0);
            }
            mStart!.IsEnabled = true;
            mStop!.IsEnabled = true;
            // Any info edit flagged out of range blocks Start and Stop until its value is valid
            // again.
            if (mNumericEditFlags.FirstOrDefault(x => x.Item2) is not null)
            {
                mStart.IsEnabled = false;
                mStop.IsEnabled = false;
                return;
            }
            if (!sysPgmActive)
            {
                mStart.IsEnabled = false;
                mStop.IsEnabled = false;
                mCancel!.IsEnabled = false;
                return;
            }

            // Idle shows the plain Start and Stop images. In Run, a paused program shows Continue
            // on Start, and a running one disables Start and shows Pause on Stop. Other controller
            // states leave the images unchanged.
            if (machine.ControllerStatus == EControllerStatus.Idle)
            {
                (mStart.Content as Image)!.Source = ResUtils.GetImage(ResUtils.GetImageName(ECmd.Start.ToS()));
                (mStop.Content as Image)!.Source = ResUtils.GetImage(ResUtils.GetImageName(ECmd.Stop.ToS()));
            }
            else if (machine.ControllerStatus == EControllerStatus.Run)
            {
                mCancel!.IsEnabled = false;
                if (machine.IsPgmInPausedState)
                {
                    (mStart.Content as Image)!.Source = ResUtils.GetImage(ResUtils.GetImageName(ECmd.Continue.ToS()));
                    (mStop.Content as Image)!.Source = ResUtils.GetImage(ResUtils.GetImageName(ECmd.Stop.ToS()));
                }
                else
                {
                    mStart.IsEnabled = false;
                    (mStop.Content as Image)!.Source = ResUtils.GetImage(ResUtils.GetImageName(ECmd.Pause.ToS()));
                }
            }
        }

        /// <summary>
        /// Local enums written to P-fields as their numeric values and shown through X(). For
        /// combos selected by index, the declaration order must match the values 0, 1, 2 and so on.
        /// </summary>
        private enum EAxisTypes
        {
            X = 0,
            Y = 1,
        }

        private enum ECalibrationMode
        {
            Manual = 0,
            Auto = 1,
        }

        private enum EContourTypes
        {
            AllContours = 0,
            Large = 1,
            Medium = 2,
            Small = 3,
        }

        private enum EFocusRefMode
        {
            RefAdjust = 0,
            RefMeasure = 1,
            WriteOffset = 2,
        }

        /// <summary>
        /// The value 100 breaks the index order, which is why gas combos are matched and written by
        /// numeric value rather than by index.
        /// </summary>
        private enum EGasType
        {
            Undefined = 0,
            O2 = 1,
            N2 = 2,
            Air = 3,
            O2LowPressure = 4,
            TraversalBlow = 100,
        }

        private enum EHeightControlMethods
        {
            HeightCtrlOn = 0,
            HeightCtrlPosOnNegOff = 1,
            HeightCtrlOff = 2,
        }

        private enum EMeasure
        {
            Offline = 0,
            Reference = 1,
        }

        private enum EOffsetMode
        {
            NozzleCenter = 0,
            PilotDiode = 1,
        }

        /// <summary>
        /// Each value becomes one radio button of the type-10 group, in declaration order.
        /// </summary>
        private enum EPilotLaserMode
        {
            Cut = 0,
            Save = 1,
            Check = 2,
        }

        /// <summary>
        /// Listed in value order 0 to 7, so combo index and written value agree.
        /// </summary>
        private enum EPowerControlMethods
        {
            PowerFreqDutyConst = 0,
            PowerCtrlFreqDutyConst = 1,
            PowerFreqCtrlDutyConst = 2,
            PowerDutyCtrlFreqConst = 3,
            PowerFreqConstDutyCtrl = 4,
            PowerDutyConstFreqCTrl = 5,
            PowerConstFreqDutyCtrl = 6,
            PowerFreqDutyCtrl = 7,
        }

        /// <summary>
        /// Value 2 is the state in which the tick shows the measured value from the next P-field
        /// instead of a state name.
        /// </summary>
        private enum EThreeState
        {
            NoData = 0,
            Measuring = 1,
            Value = 2,
        }
    }
}

/*
 * Shows numbered machine P-field values in a topmost window as a 32-row table with an index column
 * and a value column, with two modes chosen by radio buttons. In Permanent mode the indices come
 * from the "PFields" line of the machine config file, the value cells are disabled, and a 300 ms
 * timer re-reads the values from Settings.Machine. In Consecutive mode, typing an index reloads 32
 * consecutive indices, and leaving an edited value cell writes that value to the machine; if a
 * matching machine error follows, the previous value is put back. Both tables are built once and
 * swapped inside one scroll viewer, and mPFields points at the list for the current mode. The save
 * button writes the permanent index list back to the config file. OnClosed detaches the handlers
 * recorded in mHandlers and stops the timer.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Threading;

using CAMLib;
using CUILib;

namespace Vulcan
{
    internal class PFieldDisplay : Window
    {
        public PFieldDisplay()
        {
            mConsecutivePFields = [];
            mHandlers = [];
            mPermanentPFields = [];

            Name = UILib.EVNames.PFieldDisplay.ToString();
            if (Experimental.IsSingleBorderActive) WindowStyle = WindowStyle.SingleBorderWindow;
            Style = ResUtils.GetResource("VulcanDialog") as Style;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;

            this.AllowDrag();

            // InitPFields must run before Init, because CreateTable reads pFields[i] for every row
            // and binds each cell to that object.
            InitPFields();
            Init();

            Topmost = true;
            Name = nameof(PFieldDisplay);
            // The timer is only created once the window has loaded, so values are not refreshed
            // before the window is shown.
            Loaded += InitTimer;
            Settings.Machine.Error += OnMachineError;
        }
        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);

            Loaded -= InitTimer;
            Settings.Machine.Error -= OnMachineError;

            // Returns focus to the owner; this assumes the window was given an Owner before it was
            // shown.
            Owner.Activate();
            this.DetachDrag();

            // Only the save button, the Consecutive-table cells and the radio buttons are
            // recorded. A cell's grid column tells which LostFocus handler it carries: column 0 is
            // the index and column 1 is the value.
            mHandlers?.ForEach((a) =>
            {
                if (a is Button b) b.Click -= OnSaveClick;
                else if (a is NumericEdit c)
                {
                    if (Grid.GetColumn(c) == 0) c.LostFocus -= OnPFieldIdxLostFocus;
                    else c.LostFocus -= OnPFieldValLostFocus;
                }
                else if (a is RadioButton d) d.Checked -= SetMode;
            });

            if (mTimer == null) return;
            mTimer.Stop();
            mTimer.Tick -= OnTick;
            mTimer = null;
        }

        private EPFieldDisplayMode Mode
        {
            get { return mMode; }
            set
            {
                // Setting the current mode again changes nothing; otherwise mPFields is switched
                // to the list the handlers should edit.
                if (mMode == value) return;

                mMode = value;
                mPFields = mMode == EPFieldDisplayMode.Permanent
                    ? mPermanentPFields : mConsecutivePFields;
            }
        }

        private DockPanel GetSaveButton()
        {
            Image image = new()
            {
                HorizontalAlignment = HorizontalAlignment.Center,
                Stretch = Stretch.Uniform,
                Height = 40,
                Width = 40,
                Source = ResUtils.GetImage(ResUtils.GetImageName(ECmd.Done.ToS()))
            };
            Button saveButton = new()
            {
                Name = UILib.EVNames.BtnSavePFields.ToString(),
                Content = image,
                Margin = new Thickness(2),
                VerticalAlignment = VerticalAlignment.Bottom,
                HorizontalAlignment = HorizontalAlignment.Right,
                Style = ResUtils.GetResource("Res_ExpandOnClick") as Style
            };
            saveButton.Click += OnSaveClick;
            mHandlers.Add(saveButton);

            DockPanel saveButtonPanel = new()
            {
                Background = UILib.PromptBoxFooter
            };
            saveButtonPanel.Children.Add(saveButton);

            return saveButtonPanel;
        }
        private FrameworkElement CreateTable(EPFieldDisplayMode mode)
        {
            Border border = new()
            {
                BorderThickness = new Thickness(1),
                BorderBrush = Brushes.Gray
            };

            Grid grid = new();

            void AddCells()
            {
                AddRow();

                bool isPermanent = mode == EPFieldDisplayMode.Permanent;
                List<PFieldsDatum> pFields = isPermanent ? mPermanentPFields : mConsecutivePFields;

                // Row 0 holds the headers, so data row i sits in grid row i + 1, which makes 33
                // rows in all for mRow = 32.
                for (int i = 0; i < mRow; ++i)
                {
                    AddRow();
                    PFieldsDatum field = pFields[i];

                    for (int j = 0; j < mColumn; ++j)
                    {
                        // The Name is looked up in UILib.EVNames by row and column, for example
                        // "NEditPField51" for row 5, column 1; Enum.Parse throws if that name is
                        // not defined. Only the value cells of the Permanent table are disabled,
                        // and its index cells stay editable through their binding.
                        NumericEdit edit = new()
                        {
                            Name = ((UILib.EVNames)Enum.Parse(typeof(UILib.EVNames), "NEditPField" + i.ToString() + j.ToString())).ToString(),
                            HorizontalAlignment = HorizontalAlignment.Stretch,
                            VerticalAlignment = VerticalAlignment.Stretch,
                            FontSize = UILib.Size17,
                            TextAlignment = TextAlignment.Center,
                            DataContext = field,
                            IsEnabled = !(j == 1 & isPermanent),
                            Tag = i,
                            BorderThickness = new Thickness(0)
                        };

                        // Permanent cells get no handlers: their indices change only through the
                        // binding and are saved by OnSaveClick, and their values come from the
                        // timer.
                        if (!isPermanent)
                        {
                            if (j == 0) edit.LostFocus += OnPFieldIdxLostFocus;
                            else edit.LostFocus += OnPFieldValLostFocus;
                            mHandlers.Add(edit);
                        }

                        Grid.SetColumn(edit, j);
                        Grid.SetRow(edit, i + 1);
                        grid.Children.Add(edit);
                        // Column 0 binds to PFieldIdx and column 1 to PFieldValue of the row's
                        // shared datum object, so handler and timer changes to the datum reach the
                        // cell through the binding.
                        edit.SetBinding(TextBox.TextProperty, j == 0 ? "PFieldIdx" : "PFieldValue");
                    }
                }
            }
            void AddHeader(int colId)
            {
                Label label = new()
                {
                    Content = colId == 0 ? EMsg.PFieldIndex.X() : EMsg.PFieldValue.X(),
                    FontWeight = FontWeights.Bold,
                    FontSize = UILib.Size20,
                    HorizontalContentAlignment = HorizontalAlignment.Center,
                    VerticalContentAlignment = VerticalAlignment.Center,
                    MinWidth = 100,
                    VerticalAlignment = VerticalAlignment.Stretch,
                    Background = UILib.SettingsHeader,
                    Foreground = UILib.TextBrush
                };

                Grid.SetColumn(label, colId);
                grid.Children.Add(label);
            }
            void AddColumn()
            {
                ColumnDefinition column = new() { Width = new GridLength(200) };
                grid.ColumnDefinitions.Add(column);
            }
            void AddRow()
            {
                grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(40) });
            }
            // With 2 columns and 33 rows, this draws one vertical line on the right edge of column
            // 0 and 32 horizontal lines at the bottom of each row except the last. The outer
            // Border draws the remaining edges.
            void AddSeparators()
            {
                int numberOfCols = grid.ColumnDefinitions.Count;
                int numberOfRows = grid.RowDefinitions.Count;

                //vertical
                for (int i = 0; i < numberOfCols - 1; ++i)
                {
                    Rectangle vRect = new()
                    {
                        Width = 1,
                        HorizontalAlignment = HorizontalAlignment.Right,
                        VerticalAlignment = VerticalAlignment.Stretch,
                        SnapsToDevicePixels = true,
                        Fill = Brushes.Gray
                    };

                    Grid.SetColumn(vRect, i);
                    Grid.SetRow(vRect, 0);
                    Grid.SetRowSpan(vRect, numberOfRows);
                    grid.Children.Add(vRect);
                }
                //horizontal
                for (int i = 0; i < numberOfRows - 1; ++i)
                {
                    Rectangle hRect = new()
                    {
                        Height = 1,
                        HorizontalAlignment = HorizontalAlignment.Stretch,
                        VerticalAlignment = VerticalAlignment.Bottom,
                        SnapsToDevicePixels = true,
                        Fill = Brushes.Gray
                    };

                    Grid.SetColumn(hRect, 0);
                    Grid.SetRow(hRect, i);
                    Grid.SetColumnSpan(hRect, numberOfCols);
                    grid.Children.Add(hRect);
                }
            }

            border.Child = grid;

            //add cells and header
            for (int i = 0; i < mColumn; ++i)
            {
                AddColumn();
                AddHeader(i);
            }
            AddCells();
            AddSeparators();

            return border;
        }
        private void Init()
        {
            // The root is 75% of the screen height, and the scroll viewer, added last and
            // undocked, fills whatever the radio buttons and save footer leave.
            DockPanel root = new()
            {
                Height = Settings.ScreenSize.Height * 0.75
            };
            Content = root;

            //create tables
            mPFields = mPermanentPFields;
            // mPFields is assigned directly just before this, because the Mode setter only updates
            // it when the mode actually changes.
            mPermanent = CreateTable(EPFieldDisplayMode.Permanent);
            mConsecutive = CreateTable(EPFieldDisplayMode.Consecutive);
            mScroll = new()
            {
                Margin = new Thickness(5),
                Content = mPermanent
            };

            //option to change mode
            StackPanel stk = new()
            {
                Orientation = Orientation.Horizontal,
                Margin = new Thickness(10)
            };
            // IsChecked is set before Checked is subscribed, so building the Permanent button does
            // not trigger SetMode.
            void AddRadioBtn(EPFieldDisplayMode mode)
            {
                RadioButton button = new()
                {
                    Content = mode.X(),
                    Margin = new Thickness(0, 0, 20, 5),
                    FontSize = 20,
                    Tag = mode,
                    IsChecked = mode == EPFieldDisplayMode.Permanent
                };
                stk.Children.Add(button);
                button.Checked += SetMode;
                mHandlers.Add(button);
            }
            AddRadioBtn(EPFieldDisplayMode.Permanent);
            AddRadioBtn(EPFieldDisplayMode.Consecutive);
            root.Children.Add(stk);
            DockPanel.SetDock(stk, Dock.Top);

            //save button when in permanent mode
            DockPanel saveButtonPanel = GetSaveButton();
            root.Children.Add(saveButtonPanel);
            DockPanel.SetDock(saveButtonPanel, Dock.Bottom);

            //add the scroll viewer
            root.Children.Add(mScroll);
        }
        private void InitPFields()
        {
            //init list
            for (int r = 0; r < mRow; ++r)
            {
                mConsecutivePFields.Add(new PFieldsDatum());
                mPermanentPFields.Add(new PFieldsDatum());
            }

            UpdatePermanentPFields();
        }
        private void InitTimer(object s, RoutedEventArgs e)
        {
            mTimer = new DispatcherTimer
            {
                Interval = TimeSpan.FromMilliseconds(300)
            };
            mTimer.Tick += OnTick;
            mTimer.Start();
        }
        private void OnMachineError(string s, int t)
        {
            //if in consecutive mode, then try to revert the old value
            Dispatcher.Invoke(() =>
            {
                // Only errors that contain "2.13.3" are handled, and only in Consecutive mode, the
                // only mode that writes values.
                if (!s.Contains("2.13.3") || Mode == EPFieldDisplayMode.Permanent) return;

                Regex regex = new(@"P[0-9]+");
                var searchResult = regex.Match(s);

                if (!searchResult.Success) return;

                // Takes the first "P" followed by digits, for example "P125" becomes 125. It then
                // restores mOldValue, which holds only the value saved before the most recent
                // write.
                ushort pIdx = Convert.ToUInt16(searchResult.Value.Trim('P'));
                PFieldsDatum field = mConsecutivePFields.FirstOrDefault(u => u.PFieldIdx == pIdx);

                if (field != null) field.PFieldValue = mOldValue;
            });
        }
        private void OnPFieldIdxLostFocus(object s, RoutedEventArgs e)
        {
            TextBox tb = s as TextBox;

            try
            {
                // Convert.ToUInt16 throws on text that is not a number in 0 to 65535, which lands
                // in the catch, shows an alert and resets the cell to "-1".
                ushort idx = Convert.ToUInt16(tb.Text);
                int id = (int)tb.Tag;

                // No reload happens if the typed index already matches this row's place in a run
                // starting at row 0's index; for example, if row 0 holds 100, typing 103 in row 3
                // returns at once.
                if (mPFields.First().PFieldIdx + id == idx)
                {
                    return;
                }

                // Otherwise the whole table restarts at the typed index, whichever row was edited:
                // typing 200 in row 5 sets row 0 to 200 and so on up to row 31 at 231.
                for (int i = 0; i < mRow; ++i)
                {
                    PFieldsDatum field = mPFields[i];
                    field.PFieldIdx = idx;
                    double v = Settings.Machine.ReadPField(idx++);
                    // A NaN reading is shown as -1, and other values are rounded to 4 places, for
                    // example 1.234567 becomes 1.2346.
                    field.PFieldValue = double.IsNaN(v) ? -1 : Math.Round(v, 4);
                }
            }
            catch
            {
                PromptBox.Alert(EMsg.InputError.X(), null, false, PromptBox.EType.Confirm);
                tb.Text = "-1";
            }
        }
        private void OnPFieldValLostFocus(object s, RoutedEventArgs e)
        {
            NumericEdit edit = s as NumericEdit;
            // Tag holds the row index set in CreateTable.
            PFieldsDatum field = mPFields[(int)edit.Tag];

            // The current value is kept so that OnMachineError can restore it if the machine
            // rejects the write. Nothing is written when EQ reports the old and new values equal.
            mOldValue = field.PFieldValue;
            double newValue = edit.Value;
            if (mOldValue.EQ(newValue)) return;

            Settings.Machine.WritePFields(new ushort[] { field.PFieldIdx }, new double[] { newValue });
        }
        private void OnSaveClick(object s, RoutedEventArgs e)
        {
            //in machine config, change PFields to current
            List<string> contents = File.ReadAllLines(Lib.MachineConfigPath).ToList();
            // The saved line has the form "PFields-" followed by all 32 permanent indices, comma
            // separated, for example "PFields-0,5,12,…". It replaces the first line that starts
            // with "PFields", or is appended if there is none.
            string line = contents.FirstOrDefault(x => x.StartsWith("PFields"));
            string x = "PFields-" + string.Join(',', mPermanentPFields.Select(x => x.PFieldIdx));

            //no PField line => add
            if (line == null)
            {
                contents.Add(x);
            }
            else
            {
                contents[contents.IndexOf(line)] = x;
            }
            File.WriteAllLines(Lib.MachineConfigPath, contents);

            Close();
        }
        private void OnTick(object sender, EventArgs e)
        {
            //do not update if not in permanent mode
            if (Mode == EPFieldDisplayMode.Consecutive) return;

            //refresh values in pfield list
            IMachine machine = Settings.Machine;
            // Each tick reads every permanent index from the machine, so 32 reads happen every 300
            // ms while Permanent mode is active.
            Dispatcher.Invoke(() =>
            {
                foreach (PFieldsDatum datum in mPermanentPFields)
                {
                    double v = machine.ReadPField(datum.PFieldIdx);
                    datum.PFieldValue = double.IsNaN(v) ? -1 : Math.Round(v, 4);
                }
            });
        }
        private void SetMode(object s, RoutedEventArgs e)
        {
            // Tag holds the mode stored by AddRadioBtn; SetMode is also raised for the button that
            // becomes checked.
            Mode = (EPFieldDisplayMode)(s as RadioButton).Tag;
            mScroll.Content = Mode == EPFieldDisplayMode.Permanent ? mPermanent : mConsecutive;
        }
        private void UpdatePermanentPFields()
        {
            string[] lines = File.ReadAllLines(Lib.MachineConfigPath);
            string line = lines.FirstOrDefault(x => x.StartsWith("PFields"));
            if (line == null) return;

            // Splitting only at the first dash keeps any "-1" entries whole inside the index list.
            string[] segments = line.Trim().Split('-', 2);
            if (segments.Length != 2 || string.IsNullOrEmpty(segments[1])) return;

            string[] idx = segments[1].Split(',');

            //sanitise the values => avoid -1
            for (int i = 0; i < idx.Length; ++i)
            {
                // A -1 entry is turned into index 0 before parsing, because Convert.ToUInt16
                // cannot parse a negative value.
                if (idx[i] == "-1") idx[i] = "0";
            }

            // Duplicates are dropped after that substitution, for example "5,-1,5,0" gives 5, 0.
            // With fewer than 32 indices, the remaining rows keep their default index.
            List<ushort> pIdx = idx.Select(a => Convert.ToUInt16(a)).Distinct().ToList();
            for (int i = 0; i < pIdx.Count; ++i)
            {
                mPermanentPFields[i].PFieldIdx = pIdx[i];
            }
        }

        private EPFieldDisplayMode mMode;
        /// <summary>
        /// The table has two columns: the index and the value.
        /// </summary>
        private readonly int mColumn = 2;
        /// <summary>
        /// The number of table rows, and the size of each P-field list.
        /// </summary>
        private int mRow = 32;

        private List<PFieldsDatum> mConsecutivePFields;
        private List<UIElement> mHandlers;
        /// <summary>
        /// The value a Consecutive cell held before its last write, used to revert it after a
        /// machine error.
        /// </summary>
        private double mOldValue;

        private List<PFieldsDatum> mPermanentPFields;
        /// <summary>
        /// Points at mPermanentPFields or mConsecutivePFields, depending on Mode; the lost-focus
        /// handlers edit through it.
        /// </summary>
        private List<PFieldsDatum> mPFields;
        /// <summary>
        /// The two prebuilt tables; SetMode swaps which one the scroll viewer shows.
        /// </summary>
        private FrameworkElement mPermanent;
        private FrameworkElement mConsecutive;
        private ScrollViewer mScroll;
        private DispatcherTimer mTimer;
    }
}

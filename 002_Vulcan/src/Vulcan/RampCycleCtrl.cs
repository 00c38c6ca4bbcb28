/*
 * Shows a list of laser ramp cycles and lets the user add, delete and edit them. A combo box picks
 * a cycle, and its gating frequency, pulse power and ramp view are shown beside and below it. Each
 * change goes through a dialog, is written through Save, and then the page is rebuilt by calling
 * Init again. A 100 ms timer keeps the three buttons in step with the list, and when the host
 * window closes every cycle is written as binary records to Lib.PLCRampCycleDataPath.
 */
using CAMLib;
using CUILib;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;

namespace Vulcan {
    internal class RampCycleCtrl : UserControl {
        public RampCycleCtrl() {
            Init();
            Content = mContent;
            // The button states are polled every 100 ms instead of being updated on each change,
            // so they follow both the list and the current selection.
            mTimer = new() { Interval = TimeSpan.FromMilliseconds(100.0) };
            mTimer.Tick += OnTick;
            mTimer.Start();
            Loaded += (object s, RoutedEventArgs t) => {
                // Loaded can fire again if the control is reattached, so the guard makes Closed
                // get subscribed only once.
                if (mWnd != null) return;
                mWnd = Window.GetWindow(this);
                mWnd.Closed += OnClosed;
            };
        }

        private readonly DockPanel mContent = new();

        /// <summary>
        /// Runs from the constructor and again after each change, once mContent has been cleared.
        /// Column 0 holds the selector and buttons, and columns 1 and 2 hold the two value
        /// read-outs.
        /// </summary>
        void Init() {
            Grid grid = new() { Background = UILib.CtrlsPageBgrd };
            for (int i = 0; i < 3; i++) {
                grid.ColumnDefinitions.Add(new ColumnDefinition());
            }
            StackPanel sp = new() { Margin = new Thickness(10, 10, 10, 20), Orientation = Orientation.Horizontal };
            sp.Children.Add(new TextBlock() { Text = EMsg.Cycle.X() + " :", Margin = new Thickness(1, 0, 0, 5), FontSize = 17 });
            // The items are the cycle numbers projected from RampCycleDatum in list order, so a
            // combo index is also a list index for every handler below.
            mCycleData = new ComboBox() { MinWidth = 150, FontSize = 17, HorizontalAlignment = HorizontalAlignment.Left, ItemsSource = mTrumpfLaserDBData.RampCycleDatum.Select(x => x.CycleNumber) };
            mCycleData.SelectionChanged += OnCycleDataSelectionChanged;
            sp.Children.Add(mCycleData);
            ECmd[] array = [ECmd.Plus, ECmd.Minus, ECmd.Edit];
            for (int i = 0; i < array.Length; i++) {
                ECmd cmd = array[i];
                System.Windows.Controls.Image image = new() { HorizontalAlignment = HorizontalAlignment.Right, Height = 40, Width = 40, Stretch = Stretch.Fill, Source = ResUtils.GetImage(ResUtils.GetImageName(cmd.ToS())) };
                // Tag carries the array position, so OnClick reads 0 as add, 1 as delete and 2 as
                // edit.
                Button btn = new() { Content = image, Margin = new Thickness(3), Style = ResUtils.GetResource("Res_ExpandOnClick") as Style, Tag = i };
                btn.Click += OnClick;
                switch (i) {
                    case 0: mAddBtn = btn; break;
                    case 1: mDeleteBtn = btn; break;
                    case 2: mEditBtn = btn; break;
                }
                sp.Children.Add(btn);
            }
            grid.Children.Add(sp);
            int index = 1;
            string[] array1 = [EMsg.GatingFrequency.X(), EMsg.PulsePower.X()];
            foreach (string text in array1) {
                StackPanel sp1 = new() { Margin = new Thickness(10, 10, 10, 20) };
                sp = sp1;
                sp.Children.Add(new TextBlock() { Text = text + " :", Margin = new Thickness(1, 0, 0, 5), FontSize = 17 });
                TextBlock textBlock = new() { MinWidth = 150, FontSize = 17, HorizontalAlignment = HorizontalAlignment.Left };
                sp.Children.Add(textBlock);
                Grid.SetColumn(sp, index);
                grid.Children.Add(sp);
                switch (index) {
                    case 1: mGatingFrequency = textBlock; break;
                    case 2: mPulsePower = textBlock; break;
                }
                index++;
            }
            mContent.Children.Add(grid);
            DockPanel.SetDock(grid, Dock.Top);
            mRampCycleView = new Border() { BorderThickness = new Thickness(0, 0, 0, 2), BorderBrush = UILib.MacSettingsOuterBgrd };
            // This must come after mGatingFrequency, mPulsePower and mRampCycleView are assigned,
            // because setting the index fires OnCycleDataSelectionChanged, which writes to all
            // three.
            mCycleData.SelectedIndex = 0;
            mContent.Children.Add(mRampCycleView);
        }

        ComboBox mCycleData;

        /// <summary>
        /// Field initializers run before the constructor body, so this is already set when Init
        /// reads it.
        /// </summary>
        TrumpfLaserDBData mTrumpfLaserDBData = Settings.LaserDBData;
        Border mRampCycleView;
        TextBlock mGatingFrequency, mPulsePower;
        Button mAddBtn, mDeleteBtn, mEditBtn;
        private void OnClick(object sender, RoutedEventArgs e) {
            Button btn = sender as Button;
            int index = (int)btn.Tag;
            int selIdx = mCycleData.SelectedIndex;
            switch (index) {
                case 0: {
                    // The new number follows the highest cycle, which is the last one, and starts
                    // at 181. For example, a last cycle of 150 gives 181 and a last of 185 gives
                    // 186. OnTick disables this button once the last cycle reaches 199.
                    ushort num1 = mTrumpfLaserDBData.RampCycleDatum.Last().CycleNumber;
                    if (num1 >= 181) {
                        num1++;
                    }
                    else {
                        num1 = 181;
                    }
                    AddOrEditRampCycleWnd wnd = new(num1, true, null) { Owner = CUILib.Settings.WindowOwner };
                    if (wnd.ShowDialog() == true) {
                        // The new number is above the last one, so appending keeps the list in
                        // ascending order.
                        mTrumpfLaserDBData.RampCycleDatum.Add(wnd.RampCycleData);
                        Toast.Show(EMsg.SaveSettings.X());
                        Save();
                        Toast.Kill();
                    }
                    else return;
                    break;
                }
                case 1: {
                    // Only cycles 181 to 199 are offered. The dialog's SelectedIndex holds the
                    // chosen cycle number, not a list position, so it is matched against
                    // CycleNumber.
                    DeleteIndexWnd wnd = new(EMsg.DeleteCycle.X(), EMsg.CycleNumber.X(), mTrumpfLaserDBData.RampCycleDatum.Where(x => (x.CycleNumber >= 181) && (x.CycleNumber <= 199)).Select(x => (int)x.CycleNumber)) { Owner = CUILib.Settings.WindowOwner };
                    if (wnd.ShowDialog() == true) {
                        RampCycleData d = mTrumpfLaserDBData.RampCycleDatum.First(x => x.CycleNumber == wnd.SelectedIndex);
                        mTrumpfLaserDBData.RampCycleDatum.Remove(d);
                        Toast.Show(EMsg.SaveSettings.X());
                        Save();
                        Toast.Kill();
                    }
                    // Unlike add and edit, a cancelled delete still falls through to the rebuild,
                    // and the selection then moves to the last cycle.
                    break;
                }
                case 2: {
                    RampCycleData d = mTrumpfLaserDBData.RampCycleDatum[selIdx];
                    AddOrEditRampCycleWnd wnd = new(d.CycleNumber, false, d) { Owner = CUILib.Settings.WindowOwner };
                    if (wnd.ShowDialog() == true) {
                        // The edited cycle is replaced in place, so the list stays in ascending
                        // order and Last() keeps the highest number.
                        mTrumpfLaserDBData.RampCycleDatum[selIdx] = wnd.RampCycleData;
                        Toast.Show(EMsg.SaveSettings.X());
                        Save();
                        Toast.Kill();
                    }
                    else return;
                    break;
                }
            }
            // The whole page is rebuilt so the combo box picks up the changed cycle list, then the
            // edited cycle, or else the last entry (the cycle just added), is selected.
            mContent.Children.Clear();
            Init();
            // After an add to a list of 12 cycles, index 11, the new cycle, is selected. After an
            // edit of position 4, position 4 is selected again. The preceding Init selects 0
            // first, so the selection handler runs twice.
            mCycleData.SelectedIndex = index == 2 ? selIdx : mTrumpfLaserDBData.RampCycleDatum.Count - 1;
        }

        Window mWnd;
        DispatcherTimer mTimer;
        private void OnClosed(object sender, EventArgs e) {
            mTimer.Tick -= OnTick;
            mTimer.Stop();
            mAddBtn.Click -= OnClick;
            mDeleteBtn.Click -= OnClick;
            mCycleData.SelectionChanged -= OnCycleDataSelectionChanged;
            // FileMode.Create truncates any existing file. The records have no header or count,
            // only the fields of each cycle in this fixed order. Disposing the writer also closes
            // fs.
            FileStream fs = File.Open(Lib.PLCRampCycleDataPath, FileMode.Create);
            using (BinaryWriter writer = new(fs)) {
                foreach (RampCycleData ramp in mTrumpfLaserDBData.RampCycleDatum) {
                    writer.Write(ramp.CycleNumber);
                    writer.Write(ramp.Power1);
                    writer.Write(ramp.Power2);
                    writer.Write(ramp.Power3);
                    writer.Write(ramp.Power4);
                    writer.Write(ramp.Power5);
                    writer.Write(ramp.Power6);
                    writer.Write(ramp.Time12);
                    writer.Write(ramp.Time23);
                    writer.Write(ramp.Time34);
                    writer.Write(ramp.Time45);
                    writer.Write(ramp.Time56);
                    writer.Write(ramp.GatingFrequency);
                    writer.Write(ramp.Frequency2);
                    writer.Write(ramp.Frequency3);
                    writer.Write(ramp.Frequency4);
                    writer.Write(ramp.Frequency5);
                    writer.Write(ramp.Frequency6);
                    writer.Write(ramp.PulsePower);
                }
            }
        }

        private void OnCycleDataSelectionChanged(object sender, SelectionChangedEventArgs e) {
            // The list is indexed by the combo position, which relies on both having the same
            // order.
            RampCycleData ramp = mTrumpfLaserDBData.RampCycleDatum[mCycleData.SelectedIndex];
            mGatingFrequency.Text = ramp.GatingFrequency.ToString() + " Hz";
            mPulsePower.Text = ramp.PulsePower.ToString() + " W";
            // A new view is built for each selection rather than updated.
            mRampCycleView.Child = new TrumpfRampCycleViewSettings(ramp);
        }

        void OnTick(object sender, EventArgs e) {
            // Adding stays possible while the highest cycle, the last one, is below 199.
            mAddBtn.IsEnabled = mTrumpfLaserDBData.RampCycleDatum.Last().CycleNumber < 199;
            // Deleting needs at least one cycle in the 181 to 199 range offered by the delete
            // dialog.
            mDeleteBtn.IsEnabled = mTrumpfLaserDBData.RampCycleDatum.Count(x => (x.CycleNumber >= 181) && (x.CycleNumber <= 199)) > 0;
            RampCycleData ramp = mTrumpfLaserDBData.RampCycleDatum[mCycleData.SelectedIndex];
            // Editing follows the selected cycle's own IsEditable flag.
            mEditBtn.IsEnabled = ramp.IsEditable;
        }

        /// <summary>
        /// Saves the cycles into the tables file, whose tables stay as last saved, then stores the
        /// data back into Settings.LaserDBData.
        /// </summary>
        void Save() {
            new TrumpfLaserDBData(Lib.LTTDataPath) { RampCycleDatum = mTrumpfLaserDBData.RampCycleDatum }.Save(0);
            // The local list object is stored back, so later readers of Settings.LaserDBData see
            // the saved cycles.
            Settings.LaserDBData = mTrumpfLaserDBData;
        }
    }
}

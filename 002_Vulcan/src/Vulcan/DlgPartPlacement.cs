/*
 * Provides two touch controls that toggle machine program-control keys on the PLC and show their
 * acknowledged state. Both build image buttons tagged with an ECmd. Each turns a press and a
 * release into PLC key messages through ProcessPLCKey and reads the key's acknowledgement back
 * through Settings.Machine.GetPLCKeyAck. The pop-up window picks its buttons from
 * Settings.ProgramControls according to DIN mode and machine settings, and it polls
 * acknowledgements every 100 ms on its own timer. The toolbar panel relies on its owner to call
 * UpdateCtrlKeysState. Both keep Lib.HMIKeys in step with each key change.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Threading;
using System.Threading;
using System.Windows.Input;
using CAMLib;
using CUILib;
using PelbeRex;

namespace Vulcan
{
    // Window for Program control button.
    public class ProgramControlsDialog : Window
    {
        /// <summary>
        /// Holds one button per entry of mPgmCtrls, in the same order; UpdateCtrlKeysState finds a
        /// button again by its ECmd Tag.
        /// </summary>
        List<Button> mButtons = new List<Button>();
        DispatcherTimer mTimer;
        bool miSingleBoder, miDIN, miDFC, miSecondRow;
        /// <summary>
        /// Holds the subset of Settings.ProgramControls shown in this window, keyed by command; the
        /// tuple holds the values passed on to the PLC key calls.
        /// </summary>
        Dictionary<ECmd, (short   DPR, short izInv, int iIndx)> mPgmCtrls = new Dictionary<ECmd, (short   DPR, short izInv, int iIndx)>();

        public ProgramControlsDialog(bool iDIN)
        {
            miSingleBoder = Experimental.IsSingleBorderActive;
            miDIN = iDIN;
            if (miSingleBoder)
                WindowStyle = WindowStyle.None;
            WindowStartupLocation = WindowStartupLocation.Manual;
            Topmost = true;
            Style = ResUtils.GetResource("VulcanDialog") as Style;
            Background = UILib.MacInfoTabBgrd;
            Foreground = UILib.MacSettingsOuterTxt;
            Name = nameof(UILib.EVNames.ProgramControlsDlg);
            Loaded += SetMargin;

            // A non-DIN window shows only the commands in this list, and MarkingOn and EmissionOn
            // are always in it.
            var pgmPanelList = new List<ECmd>(){ ECmd.MarkingOn, ECmd.EmissionOn };
            if (Settings.IsProductionPlanActive)
            {
                miSecondRow = true;
                pgmPanelList.Add(ECmd.StopOnSheet);
            }

            // BlockStopOn gets a button only when block search is not active; in DIN mode the same
            // flag removes it from the full list.
            var isBlockStopActive = Settings.Machine.IsBlockSearchActive;
            if (!isBlockStopActive)
                pgmPanelList.Add(ECmd.BlockStopOn);

            // For DFC
            var iAS = MLib.AxisSettings.FirstOrDefault(x => x.AxisName == nameof(AxisSettings.EAxisName.LPC1));
            // DFC is offered only when an LPC1 axis exists with a MaxLaserPower of at least 6000.
            // For example, a value of 4000 leaves miDFC false and gives no DFCOn button.
            if (iAS != null)
                miDFC = iAS.MaxLaserPower >= 6000;
            if (miDFC)
                pgmPanelList.Add(ECmd.DFCOn);

            // Remove Btns from DIN PP Dlg.
            ECmd[] keysToExclude = new ECmd[] { ECmd.DFCOn };
            // DIN mode takes every configured program control except DFCOn and, with block search
            // active, BlockStopOn. Otherwise a control is kept only if pgmPanelList names it. Both
            // sides are keyed dictionaries, so Add never meets a duplicate key here.
            foreach (var entry in Settings.ProgramControls)
            {
                var key = entry.Key;
                if (miDIN)
                {
                    if (!keysToExclude.Contains(key) && !(key == ECmd.BlockStopOn && isBlockStopActive))
                        mPgmCtrls.Add(key, entry.Value);
                }
                else if (pgmPanelList.Contains(key))
                    mPgmCtrls.Add(key, entry.Value);
            }

            // SetContent must run after mPgmCtrls is filled, because it creates one button per
            // entry. It must also run before the timer starts, because each tick looks up those
            // buttons.
            SetContent();
            mTimer = new DispatcherTimer() { Interval = TimeSpan.FromMilliseconds(100) };
            mTimer.Tick += UpdateCtrlKeysState;
            mTimer.Start();
            MouseManager.CloseOnClickOutside(this);
        }

        /// <summary>
        /// Stops the polling timer and detaches the mouse handlers, so the closed window no longer
        /// reacts to ticks or clicks, and hands activation back to the owner window.
        /// </summary>
        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);
            Owner?.Activate();
            Loaded -= SetMargin;
            mButtons?.ForEach(a =>  {   a.PreviewMouseLeftButtonDown -= OnMouseClick; a.PreviewMouseLeftButtonUp -= OnMouseClick;    });
            if (mTimer == null) return;
            mTimer.Tick -= UpdateCtrlKeysState;
            mTimer.Stop();
            mTimer = null;
        }

        public void UpdateCtrlKeysState(object s, EventArgs e)
        {
            // Runs on every 100 ms tick. Each control's acknowledged state from the PLC colours
            // its button: the checked background when set and transparent otherwise. This also
            // overwrites the colour set by OnMouseClick.
            foreach (var entry in mPgmCtrls)
            {
                var keyState = Settings.Machine.GetPLCKeyAck(entry.Value.izInv, entry.Value.iIndx);
                var cmd = entry.Key;
                var btn = mButtons.FirstOrDefault(a => (ECmd)a.Tag == cmd);
                btn.Background = keyState ? UILib.ToggleBtnCheckedBgrd: Brushes.Transparent;
            }
        }

        void SetContent()
        {
            UniformGrid panel = new UniformGrid() { Columns = 3};
            // The grid has three columns. DIN mode reserves five rows; otherwise there is one row,
            // or two when DFC or the production-plan button adds items. Example: a non-DIN window
            // with MarkingOn, EmissionOn, StopOnSheet and BlockStopOn has four buttons and uses
            // two rows.
            panel.Rows = miDIN ? 5: (miDFC || miSecondRow ? 2 : 1);
            panel.VerticalAlignment = VerticalAlignment.Top;
            foreach (var kv in mPgmCtrls)
            {
                var cmd = kv.Key;
                var resName = cmd.ToS();
                Border border = new Border() { CornerRadius = new CornerRadius(5) };
                Image img = new Image() { HorizontalAlignment = HorizontalAlignment.Center, Width = 40, Height = 40, Stretch = Stretch.Uniform, Source = ResUtils.GetImage(ResUtils.GetImageName(resName)) };
                var txt = resName.X();
                // The caption comes from the command's resource text, and every command except
                // DFCOn is shown in lower case.
                TextBlock tb = new TextBlock() { Text = cmd == ECmd.DFCOn ? txt : txt.ToLower(), TextWrapping = TextWrapping.Wrap, TextAlignment = TextAlignment.Center, FontSize = 13, HorizontalAlignment = HorizontalAlignment.Center, Foreground = UILib.TextBrush };
                StackPanel spContent = new StackPanel() { Margin = new Thickness(5) };
                spContent.Children.Add(img);
                spContent.Children.Add(tb);
                var btn = new Button() { Padding = new Thickness(0), Style = ResUtils.GetResource("Res_ExpandOnClick") as Style, Content = spContent, Tag = cmd ,
                    Margin = new Thickness(5) };
                mButtons.Add(btn);
                // The same handler serves both press and release, and OnMouseClick tells them
                // apart by ButtonState.
                btn.PreviewMouseLeftButtonDown += OnMouseClick;
                btn.PreviewMouseLeftButtonUp += OnMouseClick;
                panel.Children.Add(btn);
            }
            Content = panel;
        }

        void OnMouseClick(object sender, MouseButtonEventArgs e)
        {
            var btn = sender as Button;
            // A press gives the pressed border colour and sends the key down. A release restores
            // the normal background and sends the key up, until the next timer tick recolours the
            // button from the PLC acknowledgement.
            var bPressed = e.ButtonState == MouseButtonState.Pressed;
            btn.Background = bPressed ? UILib.BtnStylePressedBorder : UILib.BtnStyleBgrd;
            ProcessPLCKey((ECmd)btn.Tag, bPressed);
        }

        public void ProcessPLCKey(ECmd cmd, bool iPressed)
        {
            (short izInv, short iDPR, int iIndx) = mPgmCtrls[cmd];
            // Lib.HMIKeys is searched for this key in the opposite state: a press looks for the
            // released entry and a release for the pressed one. If none is found, for example on a
            // second press with no release in between, nothing is sent. Otherwise the entry is
            // flipped and the change is sent to the PLC as an HMI key.
            var pKey1 = (izInv, iDPR, iIndx, !iPressed);
            var index = Lib.HMIKeys.IndexOf(pKey1);
            if (index == -1) return;
            Lib.HMIKeys[index] = (izInv, iDPR, iIndx, iPressed);
            Settings.Machine.SendPLCKey(izInv, iIndx, iPressed, iHMIKey: true);
            // Blocks the calling thread, here the UI thread, for 30 ms after each send.
            Thread.Sleep(30);
            Console.ForegroundColor = ConsoleColor.Yellow;
            var msg = $"ProgramControlsDialog: DPR: {izInv}, index: {iIndx}, Pressed: {iPressed}";
            Console.WriteLine(msg);
            Console.ResetColor();
        }

        private void SetMargin(object sender, RoutedEventArgs e)
        {
            // Moves the window up and left from the position it was given, by its full width (less
            // 10 in single-border mode) and by its height less 40. Example: a 400 by 300 window at
            // Left 900, Top 700 in single-border mode ends at Left 510, Top 440.
            Left = Left - (ActualWidth - (miSingleBoder ? 10 : 0));
            Top = Top - (ActualHeight - 40);
        }
    }

    // Stackpanel with buttons for Program control keys such as Marking, Laser, Evaporating etc.
    public class ProgramControlKeysPanel : StackPanel
    {
        /// <summary>
        /// Holds the five toolbar buttons; both the lookups by ECmd Tag and the Unloaded cleanup go
        /// through this list.
        /// </summary>
        List<Button> mButtons = new List<Button>();
        public ProgramControlKeysPanel()
        {
            Orientation = Orientation.Horizontal;
            HorizontalAlignment = HorizontalAlignment.Right;
            // Only EmissionOn starts visible; the other buttons stay collapsed until
            // UpdateCtrlKeysState sees their keys acknowledged.
            var arrProgramControls = new ECmd[] {ECmd.EmissionOn, ECmd.MarkingOn, ECmd.EvaporatingOn, ECmd.BlockStopOn, ECmd.StopAfterPierce};
            foreach (var ctrlKey in arrProgramControls)
            {
                var btn = GetButton(ctrlKey, ctrlKey == ECmd.EmissionOn);
                Children.Add(btn);
                mButtons.Add(btn);
            }

            // Cleanup
            Unloaded += (s, e) =>
            {
                mButtons?.ForEach(a => { a.PreviewMouseDown -= OnMouseDown; a.PreviewMouseUp -= OnMouseUp; });
            };
        }

        /// <summary>
        /// The owner must call this to refresh the panel. For each configured control that has a
        /// button here, EmissionOn always stays visible, while every other button is shown only
        /// while the PLC acknowledges its key. An acknowledged key also gets the highlight
        /// background. Controls without a button here are skipped.
        /// </summary>
        public void UpdateCtrlKeysState()
        {
            var pgmCtrls = Settings.ProgramControls;
            if (pgmCtrls == null) return;
            foreach (var entry in pgmCtrls)
            {
                var keyState = Settings.Machine.GetPLCKeyAck(entry.Value.Item2, entry.Value.Item3);
                var cmd = entry.Key;
                var cmdStr = cmd.ToS();
                var btn = mButtons.FirstOrDefault(a => (ECmd)a.Tag == cmd);
                if (btn != null)
                {
                    if (cmd != ECmd.EmissionOn)
                        btn.Visibility = keyState ? Visibility.Visible : Visibility.Collapsed;
                    btn.Background = keyState ? UILib.MacSettingsUnitTxt : Brushes.Transparent;
                }
            }
        }
        
        Button GetButton(ECmd c, bool iVisible = false)
        {
            var sCmd = c.ToS();
            var fn = ResUtils.GetImageName(sCmd);
            var img = new Image() { HorizontalAlignment = HorizontalAlignment.Right, Width = 32, Height = 32, Stretch = Stretch.Uniform,
                            Source = ResUtils.GetImage(fn) };
            var btn = new Button() { Content = img, Margin = new Thickness(5, 2, 0, 0), Tag=c, Style = ResUtils.GetResource("Res_ExpandOnClick") as Style,
                            Visibility = iVisible? Visibility.Visible: Visibility.Collapsed };
            btn.PreviewMouseDown += OnMouseDown;
            btn.PreviewMouseUp += OnMouseUp;
            return btn;
        }

        /// <summary>
        /// Button-down and button-up send the key as pressed and released. PreviewMouseDown and
        /// PreviewMouseUp are not limited to the left button, so any mouse button triggers them.
        /// </summary>
        void OnMouseDown(object s, MouseEventArgs e)
        {
            ProcessPLCKey((ECmd)(s as Button).Tag, true);
        }

        void OnMouseUp(object s, MouseEventArgs e)
        {
            ProcessPLCKey((ECmd)(s as Button).Tag, false);
        }
        
        /// <summary>
        /// Follows the same toggle rule as the dialog version: the key is sent only if Lib.HMIKeys
        /// holds it in the opposite state, and the entry is flipped first. Unlike the dialog, there
        /// is no pause after sending.
        /// </summary>
        public void ProcessPLCKey(ECmd cmd, bool iPressed)
        {
            (short izInv, short iDPR, int iIndx) = Settings.ProgramControls[cmd];
            var pKey1 = (izInv, iDPR, iIndx, !iPressed);
            var index = Lib.HMIKeys.IndexOf(pKey1);
            if (index == -1) return;
            Lib.HMIKeys[index] = (izInv, iDPR, iIndx, iPressed);
            Settings.Machine.SendPLCKey(izInv, iIndx, iPressed, iHMIKey: true);
            Console.ForegroundColor = ConsoleColor.Yellow;
            var msg = $"ProgramControlKeysPanel: DPR: {izInv}, Pressed: {iPressed}";
            Console.WriteLine(msg);
            Console.ResetColor();
        }
    }
}

/*
 * Shows a window that animates a laser head along the segments of an NC drawing. Playback is
 * driven by a 60 ms dispatcher timer and by a slider whose range is the total segment length.
 * Position is held in two forms that must stay in step: the editor's fractional Progress (segment
 * index plus fraction into that segment) and the distance pair mDistCovered plus mDistInSeg, which
 * feeds the slider. OnTick advances that distance by mProgressDist, and OnValueChanged maps a
 * dragged slider distance back to index and fraction. Closing the window detaches the handlers
 * recorded in mHandlers and stops the timer.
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
using UIE = CUILib.UILib.EVNames;

namespace Vulcan
{
    internal class SimulatePage : Window
    {
        /// <summary>
        /// Distance advanced per tick at 1x speed; it is also reused as a layout margin.
        /// </summary>
        const double DefaultDist = 10;
        string[] mCmds;
        ContextMenu mContextMenu;
        /// <summary>
        /// mDistInSeg is how far into the current segment the head is, and mDistCovered is the
        /// summed length of all earlier segments, so their sum is the slider value.
        /// </summary>
        double mDistInSeg, mDistCovered;
        NCDwgEditor mDwgEditor;
        NCDrawing.NCSegment[] mSegs;
        NCCodeFile mNCCode;
        /// <summary>
        /// Every control given a click handler, kept so OnClosed can detach them all.
        /// </summary>
        List<UIElement> mHandlers;
        DockPanel mPanel, mNCDwgPanel, mAxisPanel;
        PanAndZoomCtrl mPanZoomCtrl;
        /// <summary>
        /// Step added on each tick: DefaultDist times the chosen speed factor.
        /// </summary>
        double mProgressDist;
        Slider mSlider;
        Button mSpeed;
        DispatcherTimer mTimer;

        public SimulatePage(NCCodeFile ncCodeFile)
        {
            // Only the fourth toolbar entry, Done, is a real command here; OnVerticalToolBarClick
            // acts only on id 3.
            mCmds = new[] { ECmd._unused_.ToS(), ECmd._unused_.ToS(), ECmd._unused_.ToS(), ECmd.Done.ToS() };
            mHandlers = new();
            Left = Top = 0;
            Background = UILib.MacInfoTabBgrd;
            Foreground = UILib.OuterFrameTxt;
            Style = ResUtils.GetResource("VulcanDialog") as Style;
            Name = UIE.SimulateWnd.ToString();
            mNCCode = ncCodeFile;
            mSegs = mNCCode.Drawing.Segs;
            var size = Settings.ScreenSize;

            var panel = new DockPanel() { Width = size.Width, Height = size.Height };
            // mPanel must exist before the builders below add to it. DockPanel docks in add order,
            // so the drawing panel, added last by SetContent, fills the remaining space.
            Content = mPanel = panel;
            SetTitle();
            MakeActionBar();
            MakeActionBar2();
            SetContent();

            mProgressDist = DefaultDist;

            DataContext = this;

            Loaded += OnLoaded;
            // Detaches the drawing editor and hides the panel that OnLoaded loaded.
            Unloaded += (s, t) =>
            {
                mDwgEditor?.Unplug();
                Settings.HideLuxPanel();
            };
        }

        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);
            // Undoes every subscription made in the constructor, the builders and OnLoaded.
            Loaded -= OnLoaded;
            mSlider.ValueChanged -= OnValueChanged;
            mHandlers.ForEach(a =>
            {
                if (a is Button button) button.Click -= OnClick;
                if (a is MenuItem menuItem) menuItem.Click -= OnMenuItemClick;
                if (a is VerticalToolbar toolbar) toolbar.Click -= OnVerticalToolBarClick;
            });

            if (mTimer is null) return;
            mTimer.Stop();
            mTimer.Tick -= OnTick;
            mTimer = null;
        }
        #region Handlers

        const double mCmdImageSize = 40;

        private void OnClick(object sender, RoutedEventArgs e)
        {
            // Restarts from zero when the slider sits at its end, and clears the distance pair at
            // zero so OnTick's bookkeeping matches Progress. An existing timer is restarted rather
            // than replaced, so Tick is never subscribed twice. The slider is disabled while
            // playing.
            void InitTimer()
            {
                mSlider.IsEnabled = false;
                if (mSlider.Value == mSlider.Maximum) mSlider.Value = mDwgEditor.Progress = 0;
                if (mSlider.Value == 0) mDistCovered = mDistInSeg = 0;
                if (!(mTimer is null)) { mTimer.Start(); return; }
                mTimer = new DispatcherTimer()
                {
                    Interval = TimeSpan.FromMilliseconds(60d)
                };
                mTimer.Tick += OnTick;
                mTimer.Start();
            }

            var btn = sender as Button;
            // Tag holds the ECmd.ToS() string, and the part after the first dot is parsed back
            // into ECmd.
            var cmd = btn.Tag.ToString().Split('.')[1];
            if (Enum.TryParse(cmd, out ECmd ecmd))
            {
                if (ecmd == ECmd.Play) { InitTimer(); return; }
                if (ecmd == ECmd.Pause && !(mTimer is null))
                {
                    mTimer.Stop();
                    mSlider.IsEnabled = true;
                    return;
                }
                // Rewind moves slider and editor to the start and stops any running timer.
                if (ecmd == ECmd.Rewind)
                {
                    mSlider.Value = mDwgEditor.Progress = 0;
                    if (!(mTimer is null)) { mTimer.Stop(); mSlider.IsEnabled = true; return; }
                }
                if (ecmd == ECmd.SpeedControl)
                {
                    // Opens the speed menu built in OnLoaded, anchored above the speed button.
                    mContextMenu.IsOpen = true;
                    btn.ContextMenu = mContextMenu;
                }
            }
        }

        private void OnMenuItemClick(object s, RoutedEventArgs e)
        {
            var str = (s as MenuItem).Header.ToString();
            mSpeed.Content = str;
            // For example, "1.5x" trims to "1.5", which is parsed with the invariant culture so
            // the decimal point reads the same everywhere, giving a step of 15.
            mProgressDist = DefaultDist * double.Parse(str.TrimEnd('x'), System.Globalization.CultureInfo.InvariantCulture);
        }

        private void OnTick(object sender, EventArgs e)
        {
            // Progress equal to the segment count means the end was reached on an earlier tick;
            // this tick rewinds and stops.
            if (mDwgEditor.Progress == mSegs.Length)
            {
                mSlider.Value = mDwgEditor.Progress = 0;
                mTimer.Stop();
                mSlider.IsEnabled = true;
                return;
            }

            var i = (int)mDwgEditor.Progress;
            var currSeg = mSegs[i].Seg;
            double ratio;
            // Adds one step; once the fraction reaches 1, the leftover is dropped, the segment
            // length is banked in mDistCovered and the next segment starts with a fresh step. With
            // lengths 25 and 100 and step 10: ratios 0.4, then 0.8, then 30/25 moves to segment 1
            // with mDistInSeg 10, Progress 1.1 and slider 35. A zero-length segment gives an
            // infinite ratio and is skipped.
            while ((ratio = (mDistInSeg += mProgressDist) / currSeg.Length) >= 1)
            {
                mDistInSeg = 0;
                ratio = 0;
                mDistCovered += currSeg.Length;
                // Running past the last segment pins the slider at its maximum and Progress at the
                // count, so the next tick takes the reset branch.
                if (++i == mSegs.Length)
                {
                    mSlider.Value = mSlider.Maximum;
                    mDwgEditor.Progress = mSegs.Length;
                    return;
                }
                currSeg = mSegs[i].Seg;
            }
            mSlider.Value = mDistInSeg + mDistCovered;
            mDwgEditor.Progress = i + ratio;
        }

        void MakeActionBar()
        {
            // Right-hand column holding the vertical toolbar at its bottom.
            var pnl = new DockPanel();
            VerticalToolbar toolbar = new()
            {
                Width = 70,
                VerticalAlignment = VerticalAlignment.Bottom
            };
            toolbar.Click += OnVerticalToolBarClick;
            mHandlers.Add(toolbar);
            DockPanel.SetDock(toolbar, Dock.Bottom);
            toolbar.Cmds = mCmds;
            pnl.Children.Add(toolbar);
            DockPanel.SetDock(pnl, Dock.Right);
            mPanel.Children.Add(pnl);
        }

        void MakeActionBar2()
        {
            DockPanel pnl = new()
            {
                Margin = new(DefaultDist)
            };
            DockPanel.SetDock(pnl, Dock.Bottom);

            // Four command buttons docked left, then the slider, which as last child takes the
            // remaining width.
            string[] cmds = { ECmd.Play.ToS(), ECmd.Pause.ToS(), ECmd.Rewind.ToS(), ECmd.SpeedControl.ToS() };
            var style = ResUtils.GetResource("Res_ExpandOnClick") as Style;
            foreach (var cmd in cmds)
            {
                var image = new Image
                {
                    HorizontalAlignment = HorizontalAlignment.Center,
                    Width = mCmdImageSize,
                    Height = mCmdImageSize,
                    Stretch = Stretch.Uniform,
                    Source = ResUtils.GetImage(ResUtils.GetImageName(cmd))
                };
                var btn = new Button()
                {
                    Tag = cmd,
                    Name = ((UIE)Enum.Parse(typeof(UIE), "Btn" + cmd.Split('.')[1])).ToString()
                };
                if (cmd == ECmd.Rewind.ToS())
                    btn.Margin = new(7, 0, 0, 0);
                // The speed button shows the current speed as text instead of an icon, and is kept
                // in mSpeed for OnMenuItemClick and OnLoaded.
                if (cmd == ECmd.SpeedControl.ToS())
                {
                    mSpeed = btn;
                    btn.Content = "1x";
                    btn.Style = ResUtils.GetResource("TxtBtnStyle") as Style;
                }
                else { btn.Content = image; btn.Style = style; }
                btn.Click += OnClick;
                mHandlers.Add(btn);
                pnl.Children.Add(btn);
                DockPanel.SetDock(btn, Dock.Left);
            }

            mSlider = new Slider()
            {
                Minimum = 0,
                Maximum = mSegs.Sum(a => a.Seg.Length),
                Margin = new(DefaultDist, DefaultDist, 0, DefaultDist),
                IsMoveToPointEnabled = true,
                Focusable = false
            };
            mSlider.ValueChanged += OnValueChanged;
            pnl.Children.Add(mSlider);

            mPanel.Children.Add(pnl);
        }

        private void OnValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // Ignores changes made while the pointer is elsewhere, such as OnTick's updates during
            // playback.
            if (!mSlider.IsMouseOver) return;
            var dist = 0.0;
            var currX = mSlider.Value;
            var i = 0;
            // Finds the first segment whose cumulative end reaches the value. With lengths 25 and
            // 100 and value 35: 25 < 35, then 125 ≥ 35 stops at i = 1. segPastDist is 100 - 90 =
            // 10, giving Progress 1.1, mDistCovered 25 and mDistInSeg 10, the same state OnTick
            // would hold.
            for (; i < mSegs.Length; i++)
                if (currX <= (dist += mSegs[i].Seg.Length)) break;

            var curr = mSegs[i].Seg;
            var seglen = curr.Length;
            var segPastDist = seglen - (dist - currX);
            var currP = i + segPastDist / seglen;
            mDwgEditor.Progress = currP;
            mDistCovered = mSegs.Take(i).Sum(a => a.Seg.Length);
            // currP % 1 is the fraction into segment i.
            mDistInSeg = curr.Length * (currP % 1);
        }


        void OnVerticalToolBarClick(int id)
        {
            // Only the Done entry, id 3, is handled; it closes the window and stops a running
            // timer.
            if (id != 3) return;
            Close();
            if (!(mTimer is null) && mTimer.IsEnabled)
            {
                mTimer.Stop();
                mTimer.Tick -= OnTick;
            }
        }

        void SetContent()
        {
            // Drawing area: axis panel at the bottom and pan-zoom control on the right, with an
            // editor that shows the laser head.
            mNCDwgPanel = new DockPanel() { Margin = new(10), Background = UILib.RunPageBgrd };
            mAxisPanel = Settings.GetAxisPanel(false);
            mNCDwgPanel.Children.Add(mAxisPanel);
            DockPanel.SetDock(mAxisPanel, Dock.Bottom);
            mDwgEditor = new NCDwgEditor(mNCCode, true, true) { ShowLaserHead = true };
            mDwgEditor.Plugin();
            mPanZoomCtrl = new PanAndZoomCtrl(true) { HorizontalAlignment = HorizontalAlignment.Right };
            DockPanel.SetDock(mPanZoomCtrl, Dock.Right);
            mNCDwgPanel.Children.Add(mPanZoomCtrl);
            mPanel.Children.Add(mNCDwgPanel);
        }

        void SetTitle()
        {
            // Title is the simulate label and the file name, plus the drawing size rounded to two
            // places when both bound dimensions are finite.
            var str = $"{ECmd.Simulate.X()}  •  {System.IO.Path.GetFileNameWithoutExtension(mNCCode.FilePath)}";
            var bound = mNCCode.Drawing.Bound;
            if (!float.IsInfinity(bound.Height) && !float.IsInfinity(bound.Width))
                str += $"  •  {Math.Round(bound.Width, 2)}  x  {Math.Round(bound.Height, 2)}";

            var txt = new TextBlock()
            {
                Text = str,
                FontFamily = UILib.BigFont,
                FontSize = UILib.Size24,
                Margin = new(22, 22, 0, 0),
                Foreground = UILib.TextBrush
            };
            DockPanel.SetDock(txt, Dock.Top);
            mPanel.Children.Add(txt);
        }

        private void OnLoaded(object s, RoutedEventArgs e)
        {
            // Built on Loaded because the offsets use mSpeed's ActualWidth and ActualHeight, which
            // WPF sets only after layout.
            mContextMenu = new();
            string[] speeds = { "5x", "2x", "1.5x", "1x", "0.5x", "0.1x" };
            foreach (var spd in speeds)
            {
                var menuItem = new MenuItem()
                {
                    Header = spd,
                    FontSize = 17,
                    FontFamily = UILib.BigFont,
                    Height = 50,
                    Width = 100
                };
                menuItem.Click += OnMenuItemClick;
                mHandlers.Add(menuItem);
                mContextMenu.Items.Add(menuItem);
            }
            mContextMenu.HorizontalOffset = mSpeed.ActualWidth - 5;
            mContextMenu.VerticalOffset = mSpeed.ActualHeight - 50;
            mContextMenu.PlacementTarget = mSpeed;
            mContextMenu.Placement = System.Windows.Controls.Primitives.PlacementMode.Top;

            Settings.LoadLuxPanel(mNCDwgPanel, mPanZoomCtrl, mAxisPanel, false);
        }
        #endregion
    }
}

/*
 * Builds and runs a WPF jog panel for a three-axis machine. It draws slanted axis lines with three
 * speed arrows per direction, current-position readouts, and target edits with start and stop
 * buttons, next to a toolbar that opens the homing, work offset, speed override and jog settings
 * dialogs. Arrow handlers, edit focus, the homing dialog and OnTick pass state through the shared
 * fields SelectedAxis, IsAxisInPositiveDir and Speed, and through the Mode property, whose return
 * to None resets the button images and pushes defaults. The constructor only builds controls, so
 * InitEvents and UpdateUI must be called for limit-switch handling and for the 60 ms timer that
 * refreshes positions and ends finished moves.
 */
using CAMLib;
using CUILib;
using Flux.API;
using PelbeRex;
using System;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using System.Windows.Threading;
using TextBox = System.Windows.Controls.TextBox;

namespace Vulcan
{
    using EVNames = UILib.EVNames;
    using EThemeType = PelbeRex.DisplaySettings.EThemeType;

    /////////////////////////////////////////////////////////////////
    internal class AxisJogPanel : System.Windows.Controls.UserControl, System.ComponentModel.INotifyPropertyChanged
    {
        /////////////////////////////////////////////////////////////////
        public AxisJogPanel()
        {
            // Init builds the whole visual tree. Event subscriptions and the position timer are
            // left to InitEvents and UpdateUI.
            Init();
        }

        #region Fields
        /// <summary>
        /// Changed only through the Mode property, whose setter runs the reset side effects when a
        /// mode ends.
        /// </summary>
        private EJogMode mMode = EJogMode.None;

        /// <summary>
        /// Each image array is indexed Fast, Medium, Slow, the order GatherButtons returns the
        /// buttons in, so imgs[i] lands on btns[i]. These speed sets give all three buttons of a
        /// direction the suffix of the chosen speed: 1 for Fast, 2 for Medium, 3 for Slow.
        /// </summary>
        private string[] mFastDownImgs = new string[3] { "JogDownFast1.png", "JogMedium1.png", "JogDownSlow1.png" };
        private string[] mMediumDownImgs = new string[3] { "JogDownFast2.png", "JogMedium2.png", "JogDownSlow2.png" };
        private string[] mSlowDownImgs = new string[3] { "JogDownFast3.png", "JogMedium3.png", "JogDownSlow3.png" };

        private string[] mFastUpImgs = new string[3] { "JogUpFast1.png", "JogMedium1.png", "JogUpSlow1.png" };
        private string[] mMediumUpImgs = new string[3] { "JogUpFast2.png", "JogMedium2.png", "JogUpSlow2.png" };
        private string[] mSlowUpImgs = new string[3] { "JogUpFast3.png", "JogMedium3.png", "JogUpSlow3.png" };

        /// <summary>
        /// The default sets give each button its own suffix (Fast 1, Medium 2, Slow 3), matching
        /// the images the Draw*AxisCtrls methods load when they create the arrows.
        /// </summary>
        private string[] mDownImgs = new string[3] { "JogDownFast1.png", "JogMedium2.png", "JogDownSlow3.png" };
        private string[] mUpImgs = new string[3] { "JogUpFast1.png", "JogMedium2.png", "JogUpSlow3.png" };

        /// <summary>
        /// The suffix 4 sets are the highlight images UpdateBtns uses when iBlink is set and
        /// iRestore is not.
        /// </summary>
        private string[] mSelectedDownImgs = new string[3] { "JogDownFast4.png", "JogMedium4.png", "JogDownSlow4.png" };
        private string[] mSelectedUpImgs = new string[3] { "JogUpFast4.png", "JogMedium4.png", "JogUpSlow4.png" };
        #endregion

        /////////////////////////////////////////////////////////////////
        public event PropertyChangedEventHandler PropertyChanged;

        /////////////////////////////////////////////////////////////////
        public void InitEvents()
        {
            // The Unloaded lambda uses this captured reference, so it unsubscribes from the same
            // machine object it subscribed to.
            var ctx = Settings.Machine;

            ctx.LimitSwitchError += OnLimitSwitchError;
            // Unload cleanup unhooks the limit-switch handler, leaves jog mode on the machine, and
            // stops and drops the timer so OnTick no longer reads the machine.
            Unloaded += (s, t) =>
            {
                ctx.LimitSwitchError -= OnLimitSwitchError;

                // Any non-simulated machine is stopped. A SimMachine is stopped unless a program
                // is running and it is not idle, so unloading the panel does not halt a simulated
                // run in progress.
                if ((ctx is SimMachine) == false || ((ctx.IsProgramRunning && ctx.IsIdle == false) == false))
                {
                    ctx.StopAxis();
                }

                ctx.IsInJogMode = false;
                // The null check covers an unload before UpdateUI has created a timer, and a
                // second unload after the timer was dropped.
                if (mTimer is not null)
                {
                    mTimer.Stop();
                    mTimer.Tick -= OnTick;
                    mTimer = null;
                }
            };
        }

        /////////////////////////////////////////////////////////////////
        public void StopJog()
        {
            // Motion is stopped first, whatever the current mode.
            Settings.Machine.StopAxis();

            // When the mode is already None, the Mode setter would return early without any reset,
            // so the default images are restored here directly for all three axes.
            if (Mode is EJogMode.None)
            {
                HighlightAll(true);
                return;
            }

            // Leaving a mode through the setter runs Reset and SetDefaults.
            Mode = EJogMode.None;
        }

        /////////////////////////////////////////////////////////////////
        public void UpdateUI()
        {
            // Returns before touching anything when no machine is set.
            var ctx = Settings.Machine;
            if (ctx is null)
            {
                return;
            }

            // Raised on every refresh and cleared by the Unloaded handler from InitEvents.
            ctx.IsInJogMode = true;

            // With external keys, the start and stop buttons, which bind to this property, are
            // hidden. Target values then reach the machine through the edits' TextChanged handler
            // instead.
            TargetVisibility = Settings.UseExternalKeys ? System.Windows.Visibility.Collapsed : System.Windows.Visibility.Visible;
            SetDefaults();

            // The array index is the toolbar button id that OnToolBarClick looks up. With an
            // external override the third slot holds _unused_ rather than being dropped, so
            // JogSettings stays at index 3.
            mCmds = new ECmd[]
            {
                ECmd.Homing,
                ECmd.WorkOffset,
                Settings.UseExternalOverride ? ECmd._unused_ : ECmd.SpeedOverride,
                ECmd.JogSettings
            };

            mToolBar.Cmds = mCmds.Select(a => a.ToS()).ToArray();
            // On the simulator, the drawing accepts input only while the machine is idle.
            if (ctx is SimMachine)
            {
                mCanvas.IsEnabled = ctx.IsIdle;
            }

            // Each call creates and starts a new 60 ms timer.
            InitTimer();
        }

        private EJogMode Mode
        {
            get { return mMode; }
            set
            {
                // The early return means setting the same mode twice does not repeat the reset.
                if (mMode == value)
                {
                    return;
                }
                // Reset runs before mMode is updated, so it still sees the mode being left. The
                // homing path is taken only when leaving Homing, and iForce false keeps the
                // highlight while a HomingDialog is open.
                if (value is EJogMode.None)
                {
                    Reset(mMode == EJogMode.Homing, false);
                    SetDefaults();
                }

                mMode = value;
            }
        }

        public Visibility TargetVisibility
        {
            get { return mTargetVisibility; }
            set
            {
                // Raising PropertyChanged updates the Visibility binding of every start and stop
                // button that DrawTargetTravelBtns created.
                mTargetVisibility = value;
                Changed("TargetVisibility");
            }
        }

        /////////////////////////////////////////////////////////////////
        private void AttachHomingDlgEvents()
        {
            // Called just before a new dialog is shown in OnToolBarClick. DetachHomingDlgEvents
            // removes the same four handlers when that dialog unloads.
            mHomingDlg.AxisChanged += OnAxisChanged;
            mHomingDlg.Pressed += OnPressed;
            mHomingDlg.Released += OnReleased;
            mHomingDlg.Closing += OnClosing;
        }

        /////////////////////////////////////////////////////////////////
        private void Changed(string name)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        /////////////////////////////////////////////////////////////////
        private void DetachHomingDlgEvents()
        {
            mHomingDlg.AxisChanged -= OnAxisChanged;
            mHomingDlg.Pressed -= OnPressed;
            mHomingDlg.Released -= OnReleased;
            mHomingDlg.Closing -= OnClosing;
        }

        /////////////////////////////////////////////////////////////////
        private Button DrawArrow(string img, CAMLib.EAxis axis, double x, double y, Tuple<bool, ESpeed> tuple)
        {
            // The axis parameter is the drawing direction, not the machine axis. Arrows drawn
            // along the Z line belong to machine X, those along the X line to Y, and any other
            // direction to Z. Example: ("JogUpFast1.png", Z, …, (true, Fast)) gives the name
            // "XPosJogUpFast1".
            var s = axis == CAMLib.EAxis.Z ? "X" : axis == CAMLib.EAxis.X ? "Y" : "Z";
            var name = s + (tuple.Item1 ? "Pos" : "Neg") + img.Split('.')[0];

            // Enum.Parse throws when the built name is not an EVNames member, so every direction,
            // sign and image combination used needs a matching enum entry.
            var btn = new Button
            {
                Name = ((EVNames)Enum.Parse(typeof(EVNames), name)).ToString(),
                Content = new Image { Source = ResUtils.GetImage(img) },
                RenderTransformOrigin = new System.Windows.Point(0.0, 0.0),
                Style = ResUtils.GetResource("JogArrowBtnStyle") as Style
            };

            // Z index 3 puts the arrows above the axis lines and head image at 2 and the theme
            // background at 1.
            Panel.SetZIndex(btn, 3);
            // The tag holds the machine axis, direction and speed that UpdateUI(Button) reads back
            // on each press.
            var a = axis == CAMLib.EAxis.Z ? CAMLib.EAxis.X : axis == CAMLib.EAxis.X ? CAMLib.EAxis.Y : CAMLib.EAxis.Z;
            btn.Tag = Tuple.Create(a, tuple.Item1, tuple.Item2);

            btn.RenderTransform = new MatrixTransform(GetTransform(axis, x, y));

            // MODAL & STEP
            var timer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(300) };
            // The dispatcher timer ticks on the UI thread, so a release handled before the tick
            // stops it and the tick never starts a modal jog after a step.
            timer.Tick += (s, e) =>
            {
                // Stopping on the first tick makes the timer one-shot per press.
                timer.Stop();

                // A hold becomes modal only if no other mode started during the 300 ms and
                // external keys are still off.
                if (Mode is not EJogMode.None || Settings.UseExternalKeys)
                {
                    return;
                }

                // The current override is saved so the release handler can restore it after the
                // modal jog.
                mOverride = Settings.Machine.GetSpeedOverride();

                var speed = Speed is ESpeed.Fast ? JogSettingsDialog.FastSpeed :
                                Speed is ESpeed.Medium ? JogSettingsDialog.MediumSpeed : JogSettingsDialog.SlowSpeed;
                // Worked example: with the override at 80 and a configured speed of 50, the
                // machine receives (80 * 50) / 100 = 40 as the new override.
                var override1 = (mOverride * speed) / 100.0;

                Settings.Machine.SetSpeedOverride(override1);
                Log.Info(Log.EModule.Jog, $"Jog mode set to Modal. Axis:{SelectedAxis} Dir:{IsAxisInPositiveDir}");
                Log.Info(Log.EModule.Jog, $"Speed: {speed}, Speed override: {override1}%");

                // Mode is set before Jog so that the release handler takes the Modal branch. The
                // step argument is 0 and iModal is true.
                Mode = EJogMode.Modal;
                Settings.Machine.Jog(SelectedAxis, step: 0, IsAxisInPositiveDir, iModal: true, iTarget: false, iHome: false);
            };

            // Presses are ignored while any mode is active or while external keys are used.
            btn.PreviewMouseDown += (s, e) =>
            {
                if (Mode is not EJogMode.None || Settings.UseExternalKeys)
                {
                    return;
                }

                // mReset marks this press as accepted. The release handler does nothing without
                // it, so releasing after an ignored press changes nothing.
                mReset = true;
                // Capturing the mouse keeps PreviewMouseUp coming to this button even if the
                // pointer leaves it, so the release still stops the timer.
                Mouse.Capture(s as Button);

                // Sets SelectedAxis, direction and Speed from the tag and shows the speed images
                // on that row.
                UpdateUI(s as Button, iRestore: false);
                timer.Start();
            };

            btn.PreviewMouseUp += (s, e) =>
            {
                // Stopping first prevents a pending tick from starting a modal jog after the
                // release.
                timer.Stop();
                Mouse.Capture(null);

                if (Settings.UseExternalKeys || mReset is false)
                {
                    return;
                }

                mReset = false;

                // Modal means the hold outlasted 300 ms. None means the button was released
                // earlier, and the press becomes a single step.
                switch (Mode)
                {
                    case EJogMode.Modal:
                        {
                            // Mode goes to None first, so the setter's Reset and SetDefaults run
                            // before the saved override is restored and the axis is stopped.
                            Mode = EJogMode.None;
                            Settings.Machine.SetSpeedOverride(mOverride);
                            Settings.Machine.StopAxis();

                            Log.Info(Log.EModule.Jog, $"Jog mode set to None");
                            break;
                        }
                    case EJogMode.None:
                        {
                            // The step size follows the speed of the pressed button, read from the
                            // static values of JogSettingsDialog.
                            var step = Speed is ESpeed.Fast ? JogSettingsDialog.FastStep :
                                Speed is ESpeed.Medium ? JogSettingsDialog.MediumStep : JogSettingsDialog.SlowStep;
                            Log.Info(Log.EModule.Jog, $"Jog mode set to step. Axis:{SelectedAxis} Dir:{IsAxisInPositiveDir}");
                            Log.Info(Log.EModule.Jog, $"Step value: {step}");

                            // The row goes back to its default images before the step is sent,
                            // since a step leaves nothing held.
                            UpdateBtns(iBlink: false, iRestore: true);
                            Settings.Machine.Jog(SelectedAxis, step, IsAxisInPositiveDir, iModal: false, iTarget: false, iHome: false);
                            Log.Info(Log.EModule.Jog, $"Jog mode set to None");

                            break;
                        }
                    default:
                        {
                            // Any other mode, such as target travel or homing, ends the release
                            // here without calling ResetJogMode.
                            return;
                        }
                }

                // Reached after both the modal release and the step.
                ResetJogMode();
            };

            mCanvas.Children.Add(btn);
            return btn;
        }

        /////////////////////////////////////////////////////////////////
        private void DrawAxisLetter(CAMLib.EAxis axis, double x, double y, string text)
        {
            // The axis letter uses the same slant transform as the controls along its direction.
            var btn = new TextBlock
            {
                Text = text,
                TextAlignment = TextAlignment.Center,
                FontFamily = UILib.BigFont,
                Foreground = UILib.AxisLetterTxt,
                RenderTransformOrigin = new System.Windows.Point(0.0, 0.0),
                MinWidth = 75,
                FontSize = 25,
                RenderTransform = new MatrixTransform(GetTransform(axis, x, y)),
                FontWeight = FontWeights.ExtraBlack
            };

            Panel.SetZIndex(btn, 3);
            mCanvas.Children.Add(btn);
        }

        /////////////////////////////////////////////////////////////////
        private Canvas DrawLaserHead()
        {
            // The canvas is the screen size minus 380 in each dimension. The centre (x, y)
            // computed below is the origin that every control offset in the Draw*AxisCtrls methods
            // is measured from.
            var width = Settings.ScreenSize.Width - 380;
            var height = Settings.ScreenSize.Height - 380;

            mCanvas = new Canvas
            {
                Background = miOBVIBEXTheme ? UILib.JogPanelBgrd : Brushes.Transparent,
                Width = width,
                Height = height
            };

            // Targeting is the vertical line. Z and X are the two slanted lines.
            CAMLib.EAxis[] axes = new CAMLib.EAxis[3] { CAMLib.EAxis.Z, CAMLib.EAxis.X, CAMLib.EAxis.Targeting };
            double x = width / 2.0, y = height / 2.0;

            foreach (var axis in axes)
            {
                var angle = HalfPI;

                if (axis is CAMLib.EAxis.Z)
                {
                    // atan(-0.5) is about -26.57 degrees, close to the 26.5 degrees GetTransform
                    // rotates controls on this line by. The X line mirrors it.
                    angle = Math.Atan(-0.5);
                }

                if (axis is CAMLib.EAxis.X)
                {
                    angle = Math.Atan(0.5);
                }

                // (halfHeight, halfWidth) is the unit direction (cos a, -sin a). p0 and p1 sit
                // offset away from the centre on either side along it.
                var halfWidth = -Math.Sin(angle);
                var halfHeight = Math.Cos(angle);

                // Worked example: on a canvas 1000 wide, a slanted line ends 1000 / 1.8 ≈ 555.6
                // from the centre, about 496.9 across and 248.5 vertically. The vertical line
                // reaches height / 1.494 above and below the centre.
                var offset = (axis is CAMLib.EAxis.Targeting ? height / 1.494 : width / 1.8);

                var p0 = new System.Windows.Point(x - offset * halfHeight, y - offset * halfWidth);
                var p1 = new System.Windows.Point(x + offset * halfHeight, y + offset * halfWidth);

                var l = new Line
                {
                    X1 = p0.X,
                    Y1 = p0.Y,
                    X2 = p1.X,
                    Y2 = p1.Y,
                    Stroke = UILib.AxisLineBrush,
                    StrokeThickness = miOBVIBEXTheme ? 1.5 : 3.0
                };

                Panel.SetZIndex(l, 2);
                mCanvas.Children.Add(l);
            }

            if (miOBVIBEXTheme)
            {
                // The head image is shown only when the theme flag is set. For the other themes,
                // Init adds a background picture behind the canvas instead.
                var img = new Image
                {
                    Source = new BitmapImage(new Uri("pack://application:,,,/Vulcan;component/LaserHead.png"))
                };
                var view = new Viewbox { Child = img, Width = 145, Height = 250, HorizontalAlignment = HorizontalAlignment.Right, Margin = new Thickness(x - 50 - 22, y - 130, 0, 0) };
                Panel.SetZIndex(view, 2);
                mCanvas.Children.Add(view);
            }

            // These calls create every arrow, edit and travel button field. GatherButtons, OnTick
            // and SetDefaults rely on those fields.
            DrawYAxisCtrls(x, y);
            DrawXAxisCtrls(x, y);
            DrawZAxisCtrls(x, y);

            return mCanvas;
        }

        /////////////////////////////////////////////////////////////////
        private void DrawTargetTravelBtns(string img, CAMLib.EAxis axis, double x, double y, bool iStart)
        {
            // Built like DrawArrow's name, for example "BtnZStart" for Targeting. Enum.Parse
            // throws if the name is not an EVNames member.
            var s = "Btn";
            s += axis == CAMLib.EAxis.Z ? "X" : axis == CAMLib.EAxis.X ? "Y" : "Z";
            s += (iStart ? "Start" : "Stop");

            var btn = new Button
            {
                Name = ((EVNames)Enum.Parse(typeof(EVNames), s)).ToString(),
                Content = new Image { Source = ResUtils.GetImage(img) },
                RenderTransformOrigin = new System.Windows.Point(0.0, 0.0),
                Style = ResUtils.GetResource("Res_ExpandOnClick") as Style,
                Width = 40,
                Height = 40
            };

            Panel.SetZIndex(btn, 3);

            // The binding has no source, so it resolves against DataContext, which Init sets to
            // the panel itself. The button shows or hides with TargetVisibility.
            var b = new System.Windows.Data.Binding("TargetVisibility")
            {
                Mode = System.Windows.Data.BindingMode.TwoWay,
                UpdateSourceTrigger = System.Windows.Data.UpdateSourceTrigger.PropertyChanged
            };

            btn.SetBinding(VisibilityProperty, b);

            // Maps the drawing direction to the machine axis (Targeting to Z, Z to Y, otherwise
            // X). The bool records whether this is the start button.
            var a = axis == CAMLib.EAxis.Targeting ? CAMLib.EAxis.Z : axis == CAMLib.EAxis.Z ? CAMLib.EAxis.Y : CAMLib.EAxis.X;
            btn.Tag = Tuple.Create(a, iStart);
            btn.RenderTransform = new MatrixTransform(GetTransform(axis, x, y));

            btn.PreviewMouseDown += (s, e) =>
            {
                var ctx = Settings.Machine;
                var btn1 = s as Button;
                var tuple = btn1.Tag as Tuple<CAMLib.EAxis, bool>;
                Mouse.Capture(btn1);

                // A stop press acts only while a target move on this same axis is running. It sets
                // mReset so the release can complete the stop.
                if (tuple.Item2 is false)
                {
                    if (Mode is EJogMode.TargetPoint && SelectedAxis == tuple.Item1)
                    {
                        ctx.StopProgram(true);
                        Log.Info(Log.EModule.Jog, $"Target point travel stopped. Axis:{SelectedAxis} Dir:{IsAxisInPositiveDir}");
                        mReset = true;
                    }

                    return;
                }

                // A start press is refused while any mode is active, or when ctx.Override passes
                // the EQ(0) check.
                if (Mode is not EJogMode.None || ctx.Override.EQ(0))
                {
                    return;
                }

                // mReset is set before validation, so the release calls ResetJogMode even when the
                // value is rejected below.
                mReset = true;
                SelectedAxis = tuple.Item1;

                var edit = SelectedAxis == CAMLib.EAxis.X ? mXTargetPos : SelectedAxis == CAMLib.EAxis.Y ? mYTargetPos : mZTargetPos;
                var value = Convert.ToDouble(edit.Text);
                var err = "";

                // The value must lie strictly between the axis limits, so a value equal to a limit
                // is rejected. Example: with XLimitNeg -10 and XLimitPos 500, 500 fails and 499.9
                // passes. If both tests fail, the later positive-limit message replaces the
                // negative one.
                if (SelectedAxis == CAMLib.EAxis.X)
                {
                    if (value <= Settings.XLimitNeg)
                    {
                        err = $"{EMsg.LesserThanXNegLimit.X(Settings.XLimitNeg)}";
                    }
                    if (value >= Settings.XLimitPos)
                    {
                        err = $"{EMsg.GreaterThanXPosLimit.X(Settings.XLimitPos)}";
                    }
                }
                else if (SelectedAxis == CAMLib.EAxis.Y)
                {
                    if (value <= Settings.YLimitNeg)
                    {
                        err = $"{EMsg.LesserThanYNegLimit.X(Settings.YLimitNeg)}";
                    }
                    if (value >= Settings.YLimitPos)
                    {
                        err = $"{EMsg.GreaterThanYPosLimit.X(Settings.YLimitPos)}";
                    }
                }
                else if (SelectedAxis == CAMLib.EAxis.Z)
                {
                    if (value <= Settings.ZLimitNeg)
                    {
                        err = $"{EMsg.LesserThanZNegLimit.X(Settings.ZLimitNeg)}";
                    }
                    if (value >= Settings.ZLimitPos)
                    {
                        err = $"{EMsg.GreaterThanZPosLimit.X(Settings.ZLimitPos)}";
                    }
                }

                // Any message means an alert is shown and no motion is started.
                if (string.IsNullOrWhiteSpace(err) is false)
                {
                    PromptBox.Alert(err, null, false, PromptBox.EType.Error);
                    return;
                }

                // The value is stored on the machine and passed to Jog with iTarget set. The
                // direction argument is fixed at true, whatever the sign of the move.
                ctx.TargetPoint = value;
                Log.Info(Log.EModule.Jog, $"Jog mode set to Target. Axis:{SelectedAxis} Dir:{IsAxisInPositiveDir}");
                Log.Info(Log.EModule.Jog, $"Target point: {value}");
                ctx.Jog(SelectedAxis, value, true, iModal: false, iTarget: true, iHome: false);
                // The pause blocks the UI thread, so no OnTick runs before Mode becomes
                // TargetPoint.
                System.Threading.Thread.Sleep(100);

                Mode = EJogMode.TargetPoint;
            };

            btn.PreviewMouseUp += (s, t) =>
            {
                var ctx = Settings.Machine;
                var tuple = (s as Button).Tag as Tuple<CAMLib.EAxis, bool>;
                Mouse.Capture(null);

                // Only a press that set mReset gets release handling: either an accepted start or
                // an actual stop.
                if (mReset is false)
                {
                    return;
                }

                mReset = false;

                // Releasing a start button clears the jog byte through ResetJogMode.
                if (tuple.Item2)
                {
                    ResetJogMode();
                    return;
                }

                // Releasing a stop button on the same axis waits 30 ms, then calls
                // StopProgram(false) after the StopProgram(true) issued on press.
                if (SelectedAxis == tuple.Item1)
                {
                    Thread.Sleep(30);
                    ctx.StopProgram(false);
                }
            };

            mCanvas.Children.Add(btn);
        }

        /////////////////////////////////////////////////////////////////
        private NumericEdit DrawText(CAMLib.EAxis axis, double x, double y, bool iEnabled)
        {
            // With iEnabled false this builds a read-only current-position display that OnTick
            // rewrites. With true it builds an editable target-position field.
            var style = ResUtils.GetResource("JogAxesNumericEdit") as Style;

            var edit = new NumericEdit(0)
            {
                FontSize = 25,
                Style = style,
                Foreground = miOBVIBEXTheme ? Brushes.LightGray : Brushes.Black,
                RenderTransformOrigin = new System.Windows.Point(0.0, 0.0),
                FontFamily = UILib.JogAxesTextFont,
                IsEnabled = iEnabled,
                MinWidth = 125
            };

            Panel.SetZIndex(edit, 3);

            // The tag gets the machine axis using the same mapping as the buttons: Z to Y,
            // Targeting to Z, X unchanged.
            var a = axis;
            if (axis is CAMLib.EAxis.Z)
            {
                a = CAMLib.EAxis.Y;
            }
            else if (axis is CAMLib.EAxis.Targeting)
            {
                a = CAMLib.EAxis.Z;
            }

            edit.Tag = a;

            if (iEnabled is false)
            {
                edit.BorderThickness = new Thickness(0);
                edit.Foreground = UILib.AxisTargetPtTxt;
                if (miOBVIBEXTheme is false)
                {
                    edit.FontWeight = FontWeights.Bold;
                }
            }
            else
            {
                // The name becomes "NEdit" plus the machine axis, for example "NEditX". Enum.Parse
                // throws if that entry is missing.
                edit.Name = ((EVNames)Enum.Parse(typeof(EVNames), "NEdit" + edit.Tag?.ToString())).ToString();
                edit.BorderThickness = new Thickness(1);

                // Focusing a target edit while no mode is active selects its axis and highlights
                // both of its direction rows.
                edit.GotFocus += (i, l) =>
                {
                    if (Mode is not EJogMode.None)
                    {
                        return;
                    }

                    SelectedAxis = (CAMLib.EAxis)(i as NumericEdit).Tag;
                    HighlightSelectedAxis();
                };

                // Leaving the edit restores the default images unless a step, modal or homing move
                // is in progress.
                edit.LostFocus += (m, n) =>
                {
                    if (Mode is EJogMode.TargetPoint || Mode is EJogMode.None)
                    {
                        HighlightSelectedAxis(iRestore: true);
                    }
                };
            }

            edit.RenderTransform = new MatrixTransform(GetTransform(axis, x, y));

            // Only with external keys does the edited text reach the machine at once. Otherwise
            // the target is read when the start button is pressed.
            edit.TextChanged += (s, e) =>
            {
                if (Settings.UseExternalKeys is false)
                {
                    return;
                }

                var edit = s as NumericEdit;
                var axis = (CAMLib.EAxis)edit.Tag;
                Settings.Machine.SetTargetValue(axis, Convert.ToDouble(edit.Text));
            };

            mCanvas.Children.Add(edit);
            return edit;
        }

        /////////////////////////////////////////////////////////////////
        private void DrawXAxisCtrls(double x, double y)
        {
            // Machine X draws its arrows and letter along the Z direction, and its edits and
            // travel buttons along the X direction, whose tags all map to X. Offsets are pixels
            // from the canvas centre.
            mXCurrPos = DrawText(CAMLib.EAxis.X, x - 180, y + 71, false);

            // In both directions the Slow arrow sits nearest the centre and the Fast arrow
            // farthest away.
            mXBtnPosFast = DrawArrow("JogUpFast1.png", CAMLib.EAxis.Z, x + 222, y - 166, Tuple.Create(true, ESpeed.Fast));
            mXBtnPosMedium = DrawArrow("JogMedium2.png", CAMLib.EAxis.Z, x + 165, y - 139, Tuple.Create(true, ESpeed.Medium));
            mXBtnPosSlow = DrawArrow("JogUpSlow3.png", CAMLib.EAxis.Z, x + 120, y - 116, Tuple.Create(true, ESpeed.Slow));

            mXBtnNegFast = DrawArrow("JogDownFast1.png", CAMLib.EAxis.Z, x - 312, y + 100, Tuple.Create(false, ESpeed.Fast));
            mXBtnNegMedium = DrawArrow("JogMedium2.png", CAMLib.EAxis.Z, x - 256, y + 74, Tuple.Create(false, ESpeed.Medium));
            mXBtnNegSlow = DrawArrow("JogDownSlow3.png", CAMLib.EAxis.Z, x - 206, y + 49, Tuple.Create(false, ESpeed.Slow));

            mXTargetPos = DrawText(CAMLib.EAxis.X, x - 440, y + 205, true);

            DrawTargetTravelBtns("start.png", CAMLib.EAxis.X, x - 385, y + 220, true);
            DrawTargetTravelBtns("stop.png", CAMLib.EAxis.X, x - 335, y + 195, false);

            DrawAxisLetter(CAMLib.EAxis.Z, x + 300, y - 188, "+X");
        }

        /////////////////////////////////////////////////////////////////
        private void DrawYAxisCtrls(double x, double y)
        {
            // Machine Y draws its edits and travel buttons along the Z direction (tagged Y) and
            // its arrows along the X direction.
            mYCurrPos = DrawText(CAMLib.EAxis.Z, x + 73, y + 21, false);

            mYBtnPosFast = DrawArrow("JogUpFast1.png", CAMLib.EAxis.X, x - 340, y - 115, Tuple.Create(true, ESpeed.Fast));
            mYBtnPosMedium = DrawArrow("JogMedium2.png", CAMLib.EAxis.X, x - 288, y - 87, Tuple.Create(true, ESpeed.Medium));
            mYBtnPosSlow = DrawArrow("JogUpSlow3.png", CAMLib.EAxis.X, x - 240, y - 64, Tuple.Create(true, ESpeed.Slow));

            mYBtnNegFast = DrawArrow("JogDownFast1.png", CAMLib.EAxis.X, x + 195, y + 153, Tuple.Create(false, ESpeed.Fast));
            mYBtnNegMedium = DrawArrow("JogMedium2.png", CAMLib.EAxis.X, x + 140, y + 125, Tuple.Create(false, ESpeed.Medium));
            mYBtnNegSlow = DrawArrow("JogDownSlow3.png", CAMLib.EAxis.X, x + 99, y + 105, Tuple.Create(false, ESpeed.Slow));

            mYTargetPos = DrawText(CAMLib.EAxis.Z, x + 320, y + 144, true);

            DrawTargetTravelBtns("start.png", CAMLib.EAxis.Z, x + 300, y + 175, true);
            DrawTargetTravelBtns("stop.png", CAMLib.EAxis.Z, x + 350, y + 200, false);

            DrawAxisLetter(CAMLib.EAxis.X, x - 370, y - 145, "+Y");
        }

        /////////////////////////////////////////////////////////////////
        private void DrawZAxisCtrls(double x, double y)
        {
            // Machine Z uses the Targeting direction throughout, which GetTransform shears but
            // does not rotate.
            mZCurrPos = DrawText(CAMLib.EAxis.Targeting, x - 62, y + 125, false);

            mZBtnPosFast = DrawArrow("JogUpFast1.png", CAMLib.EAxis.Targeting, x - 60, y - 368, Tuple.Create(true, ESpeed.Fast));
            mZBtnPosMedium = DrawArrow("JogMedium2.png", CAMLib.EAxis.Targeting, x - 60, y - 320, Tuple.Create(true, ESpeed.Medium));
            mZBtnPosSlow = DrawArrow("JogUpSlow3.png", CAMLib.EAxis.Targeting, x - 59, y - 272, Tuple.Create(true, ESpeed.Slow));

            mZBtnNegFast = DrawArrow("JogDownFast1.png", CAMLib.EAxis.Targeting, x - 61, y + 257, Tuple.Create(false, ESpeed.Fast));
            mZBtnNegMedium = DrawArrow("JogMedium2.png", CAMLib.EAxis.Targeting, x - 60, y + 210, Tuple.Create(false, ESpeed.Medium));
            mZBtnNegSlow = DrawArrow("JogDownSlow3.png", CAMLib.EAxis.Targeting, x - 60, y + 165, Tuple.Create(false, ESpeed.Slow));

            mZTargetPos = DrawText(CAMLib.EAxis.Targeting, x - 65, y + 320, true);

            DrawTargetTravelBtns("start.png", CAMLib.EAxis.Targeting, x - 45, y + 375, true);
            DrawTargetTravelBtns("stop.png", CAMLib.EAxis.Targeting, x, y + 390, false);

            DrawAxisLetter(CAMLib.EAxis.Targeting, x - 25, y - 420, "  +Z");
        }

        /////////////////////////////////////////////////////////////////
        private Button[] GatherButtons()
        {
            // Returns the selected axis's row for the current direction, in Fast, Medium, Slow
            // order. Any axis other than X, Y or Z leaves the result null.
            Button[] buttons = null;

            switch (SelectedAxis)
            {
                case CAMLib.EAxis.X:
                    {
                        buttons = IsAxisInPositiveDir ? new Button[3] { mXBtnPosFast, mXBtnPosMedium, mXBtnPosSlow } :
                                                       new Button[3] { mXBtnNegFast, mXBtnNegMedium, mXBtnNegSlow };
                        break;
                    }
                case CAMLib.EAxis.Y:
                    {
                        buttons = IsAxisInPositiveDir ? new Button[3] { mYBtnPosFast, mYBtnPosMedium, mYBtnPosSlow } :
                                                       new Button[3] { mYBtnNegFast, mYBtnNegMedium, mYBtnNegSlow };
                        break;
                    }
                case CAMLib.EAxis.Z:
                    {
                        buttons = IsAxisInPositiveDir ? new Button[3] { mZBtnPosFast, mZBtnPosMedium, mZBtnPosSlow } :
                                                       new Button[3] { mZBtnNegFast, mZBtnNegMedium, mZBtnNegSlow };
                        break;
                    }
            }

            return buttons;
        }

        /////////////////////////////////////////////////////////////////
        private string[] GetBlinkImgs()
        {
            return IsAxisInPositiveDir ? mSelectedUpImgs : mSelectedDownImgs;
        }

        /////////////////////////////////////////////////////////////////
        private string[] GetDefaultImgs()
        {
            return IsAxisInPositiveDir ? mUpImgs : mDownImgs;
        }

        /////////////////////////////////////////////////////////////////
        private string[] GetSpeedImgs()
        {
            // Chosen by Speed and direction. The result stays null if Speed is none of the three
            // values.
            string[] imgs = null;

            switch (Speed)
            {
                case ESpeed.Fast: imgs = IsAxisInPositiveDir ? mFastUpImgs : mFastDownImgs; break;
                case ESpeed.Medium: imgs = IsAxisInPositiveDir ? mMediumUpImgs : mMediumDownImgs; break;
                case ESpeed.Slow: imgs = IsAxisInPositiveDir ? mSlowUpImgs : mSlowDownImgs; break;
            }

            return imgs;
        }

        /////////////////////////////////////////////////////////////////
        private Matrix GetTransform(CAMLib.EAxis axis, double x, double y)
        {
            // The default case is the Z direction: a 26.5 degree rotation plus a horizontal shear
            // of -0.75.
            var angleInDeg = 26.5;
            double x1 = -0.75, y1 = 0;

            // The vertical directions get no rotation, only a vertical shear of 0.5.
            if (axis is CAMLib.EAxis.Targeting or CAMLib.EAxis.Y)
            {
                angleInDeg = 0;
                x1 = 0;
                y1 = 0.5;
            }

            // X mirrors Z with a -26.5 degree rotation and a +0.75 shear.
            if (axis is CAMLib.EAxis.X)
            {
                angleInDeg = -angleInDeg;
                x1 = -x1;
            }

            // m1 rotates about the local origin, then moves it to (x, y). m2 shears, and m2 * m1
            // applies the shear first.
            var m1 = new System.Windows.Media.Matrix(1, 0, 0, 1, x, y);
            m1.RotatePrepend(angleInDeg);

            // Worked example: on the vertical line, local point (10, 0) shears to (10, 5) and then
            // shifts by (x, y). On the Z line, (0, 10) shears to (-7.5, 10) before the rotation.
            var m2 = new System.Windows.Media.Matrix(1, y1, x1, 1, 0, 0);
            return m2 * m1;
        }

        /////////////////////////////////////////////////////////////////
        private void HighlightAll(bool iRestore = false)
        {
            // SelectedAxis ends as Z. The simulated automatic homing in OnPressed starts on
            // whatever axis is selected.
            foreach (var axis in new CAMLib.EAxis[3] { CAMLib.EAxis.X, CAMLib.EAxis.Y, CAMLib.EAxis.Z })
            {
                SelectedAxis = axis;
                HighlightSelectedAxis(iRestore);
            }
        }

        /////////////////////////////////////////////////////////////////
        private void HighlightSelectedAxis(bool iRestore = false)
        {
            // Updates both direction rows of SelectedAxis by flipping IsAxisInPositiveDir twice,
            // so the direction is unchanged afterwards.
            UpdateBtns(iBlink: true, iRestore);
            IsAxisInPositiveDir = !IsAxisInPositiveDir;
            UpdateBtns(iBlink: true, iRestore);
            IsAxisInPositiveDir = !IsAxisInPositiveDir;
        }

        /////////////////////////////////////////////////////////////////
        private void Init()
        {
            mDockPanel = new DockPanel { Background = UILib.JogPanelBgrd, Margin = new Thickness(50, 0, 0, 10) };

            // The theme flag is read here, before any Draw method runs, and every control builder
            // uses it.
            miOBVIBEXTheme = Settings.ThemeType is EThemeType.OBVIBEX;

            mToolBar = new VerticalToolbar
            {
                Name = EVNames.VTJogPage.ToString(),
                Width = 80,
                VerticalAlignment = VerticalAlignment.Stretch,
                VerticalContentAlignment = VerticalAlignment.Center,
                HorizontalAlignment = HorizontalAlignment.Right,
                Background = UILib.OuterFrameBgrd
            };

            // The toolbar is added before the grid so that the grid, as the last DockPanel child,
            // fills the remaining space.
            DockPanel.SetDock(mToolBar, Dock.Right);
            mToolBar.Click += OnToolBarClick;
            mDockPanel.Children.Add(mToolBar);

            // Besides the lines, DrawLaserHead creates every button and edit field used later.
            var lh = DrawLaserHead();
            Panel.SetZIndex(lh, 2);

            var grid = new Grid();
            grid.Children.Add(lh);

            if (miOBVIBEXTheme is false)
            {
                var view = new Viewbox() { Stretch = Stretch.Uniform };
                var img = new Image { Opacity = 0.8, Margin = new Thickness(50, 0, 50, 0) };

                // Only these two themes get a picture. For any other theme the image has no
                // source.
                switch (Settings.ThemeType)
                {
                    case EThemeType.FENVATOR: img.Source = new BitmapImage(new Uri("pack://application:,,,/Vulcan;component/BelleZo.jpg")); break;
                    case EThemeType.LORMETOR: img.Source = new BitmapImage(new Uri("pack://application:,,,/Vulcan;component/LORMETOR.jpg")); break;
                }

                view.Child = img;
                Panel.SetZIndex(view, 1);
                grid.Children.Add(view);
            }

            mDockPanel.Children.Add(grid);
            Content = mDockPanel;
            // Setting DataContext to the panel lets the start and stop Visibility bindings find
            // TargetVisibility.
            DataContext = this;
        }

        /////////////////////////////////////////////////////////////////
        private void OnAxisChanged(ECmd s)
        {
            // Called with the defaults, Reset forces its homing path and restores the default
            // images before the new selection is highlighted.
            Reset();

            // The Automatic command homes every axis, so all rows are highlighted, SelectedAxis
            // ends at Z, and jog state 6 is sent instead of the 5 used for a single axis.
            if (s is ECmd.Automatic)
            {
                mAutoHoming = true;
                HighlightAll();
                Settings.Machine.SetJogState(6);
                return;
            }

            switch (s)
            {
                case ECmd.X: SelectedAxis = CAMLib.EAxis.X; break;
                case ECmd.Y: SelectedAxis = CAMLib.EAxis.Y; break;
                case ECmd.Z: SelectedAxis = CAMLib.EAxis.Z; break;
            }

            Settings.Machine.SetJogState(5);
            mAutoHoming = false;

            // With external keys, a single-axis selection is not highlighted.
            if (Settings.UseExternalKeys is false)
            {
                HighlightSelectedAxis();
            }
        }

        /////////////////////////////////////////////////////////////////
        private void OnClosing(object sender, CancelEventArgs e)
        {
            // A close during motion leaves the highlights and the homing flag in place. The Mode
            // setter resets them once the move ends.
            if (Mode is not EJogMode.None) return;

            Reset();
            mAutoHoming = false;
        }

        /////////////////////////////////////////////////////////////////
        private void OnLimitSwitchError(bool iNegative)
        {
            Log.Error(Log.EModule.Jog, $"Limit switch active. Axis:{SelectedAxis} Dir:{IsAxisInPositiveDir}");
            Log.Info(Log.EModule.Jog, $"Axis stopped");

            // The axis is stopped before the mode is reset, so the motion ends even if the reset
            // throws. The reset touches the panel's controls, so it runs on the dispatcher.
            Settings.Machine.StopAxis();

            // Invoke waits until Mode is None, so the following log line comes after the reset.
            // The alert is queued with BeginInvoke, so this handler does not wait for the prompt.
            Dispatcher.Invoke(() => Mode = EJogMode.None);
            Log.Info(Log.EModule.Jog, $"Jog mode set to None");

            var err = iNegative ? EMachineErr.JogMinLimitError.X() : EMachineErr.JogMaxLimitError.X();
            Dispatcher.BeginInvoke(new Action(() =>
            {
                PromptBox.Alert(err, null, false, PromptBox.EType.Error);
            }));
        }

        /////////////////////////////////////////////////////////////////
        private void OnPressed(int s)
        {
            // s equal to 1 starts homing and any other value stops it. Both paths do nothing when
            // the override passes the EQ(0) check.
            var isSim = Settings.Machine is SimMachine;
            var ov = Settings.Machine.GetSpeedOverride();
            if (ov.EQ(0) is true) return;

            if (s is 1)
            {
                if (mAutoHoming)
                {
                    Log.Info(Log.EModule.Jog, $"Automatic homing started");

                    // On the simulator, automatic homing sets operation mode 6 and homes the
                    // selected axis, which is Z after HighlightAll. A real machine starts program
                    // 0 instead, unless a program is already running.
                    if (isSim)
                    {
                        Settings.Machine.SetOperationMode(6);
                        StartHoming();
                    }
                    else
                    {
                        if (Settings.Machine.IsProgramRunning)
                        {
                            return;
                        }

                        Settings.Machine.StartProgram(0, true);
                    }
                }
                else
                {
                    Log.Info(Log.EModule.Jog, $"Manual homing started. Axis:{SelectedAxis}");
                    StartHoming();
                }

                // Freezes the dialog's mode choice while homing. It is cleared on stop and in
                // Reset.
                mHomingDlg.IsModesFreeze = true;
                System.Threading.Thread.Sleep(100);

                // The early returns above skip this line and leave Mode unchanged.
                Mode = EJogMode.Homing;
            }
            else
            {
                mHomingDlg.IsModesFreeze = false;
                if (mAutoHoming)
                {
                    // On a real machine during automatic homing, StopProgram(true) is called only
                    // when IsProgramRunning is false.
                    if (isSim is false)
                    {
                        if (Settings.Machine.IsProgramRunning)
                        {
                            return;
                        }
                        Log.Info(Log.EModule.Jog, $"Automatic homing stopped");
                        Settings.Machine.StopProgram(true);
                    }
                    else
                    {
                        Settings.Machine.SetOperationMode(0);
                        Settings.Machine.StopAxis();
                    }
                }
                else
                {
                    Settings.Machine.StopAxis();
                    Log.Info(Log.EModule.Jog, $"Manual homing stopped. Axis:{SelectedAxis}");
                }
            }
        }

        /////////////////////////////////////////////////////////////////
        private void OnReleased(int s)
        {
            var ov1 = Settings.Machine.GetSpeedOverride();
            if (ov1.EQ(0) is true) return;

            // This parses as (s is 1) is false, so the branch handles every value except 1.
            if (s is 1 is false)
            {
                if (mAutoHoming)
                {
                    Settings.Machine.StopProgram(false);
                }
                return;
            }

            // On a real machine, releasing start during automatic homing calls StartProgram(0,
            // false) instead of clearing the jog byte.
            if (mAutoHoming && ((Settings.Machine is SimMachine) == false))
            {
                Settings.Machine.StartProgram(0, false);
                return;
            }

            // Manual homing and simulated automatic homing end the press by clearing the jog byte.
            ResetJogMode();
        }

        /////////////////////////////////////////////////////////////////
        private void OnTick(object sender, EventArgs e)
        {
            var ctx = Settings.Machine;

            // sObject is static, so ticks from every panel instance take the same lock.
            lock (sObject)
            {
                // Positions use the "0.##" format, so 7.126 shows as "7.13" and 3.0 as "3".
                var where = ctx.GetCurrentPosition();
                var x = where.X.ToString("0.##");
                var y = where.Y.ToString("0.##");
                var z = where.Z.ToString("0.##");

                mXCurrPos.Text = x;
                mYCurrPos.Text = y;
                mZCurrPos.Text = z;

                // Automatic homing handles Z first. After Z's velocity passes the EQ(0) check,
                // this branch tracks X and Y, and each of them that is still moving blinks its
                // direction row on alternate ticks.
                if (Mode is EJogMode.Homing && mAutoHoming && SelectedAxis is CAMLib.EAxis.Z && ctx.GetCurrentVelocity(CAMLib.EAxis.Z).EQ(0))
                {
                    Log.Info(Log.EModule.Jog, $"Automatic homing: Z axis homing done");
                    Dispatcher.Invoke(new Action(() =>
                    {
                        HighlightAll();
                    }));

                    mBlink = !mBlink;

                    var velocityY = ctx.GetCurrentVelocity(CAMLib.EAxis.Y);
                    var velocityX = ctx.GetCurrentVelocity(CAMLib.EAxis.X);

                    var atXZero = velocityX.EQ(0);
                    var atYZero = velocityY.EQ(0);

                    // SelectedAxis is set to Y and then X only so UpdateBtns picks their rows. It
                    // is set back to Z so the next tick enters this branch again.
                    if (atYZero is false)
                    {
                        SelectedAxis = CAMLib.EAxis.Y;
                        IsAxisInPositiveDir = velocityY > 0;
                        Dispatcher.Invoke(new Action(() =>
                        {
                            UpdateBtns(mBlink, !mBlink);
                        }));
                    }

                    if (atXZero is false)
                    {
                        SelectedAxis = CAMLib.EAxis.X;
                        IsAxisInPositiveDir = velocityX > 0;
                        Dispatcher.Invoke(new Action(() =>
                        {
                            UpdateBtns(mBlink, !mBlink);
                        }));
                    }

                    SelectedAxis = CAMLib.EAxis.Z;
                    // Homing ends when both X and Y pass the check. Otherwise the return skips the
                    // rest of the tick, including the completion check below.
                    if (atXZero && atYZero)
                    {
                        Mode = EJogMode.None;
                        Log.Info(Log.EModule.Jog, $"Automatic homing completed");
                    }
                    else
                    {
                        return;
                    }
                }

                // With external keys and no panel mode, while no program runs or it is paused,
                // every row is restored and then each axis whose velocity falls outside
                // IsWithinRange(-10, 10) blinks in its direction.
                if (Settings.UseExternalKeys && Mode is EJogMode.None)
                {
                    if (ctx.IsProgramRunning == false || (ctx.IsProgramRunning && ctx.IsPgmInPausedState))
                    {
                        mBlink = !mBlink;
                        Dispatcher.Invoke(new Action(() =>
                        {
                            foreach (var axis in new CAMLib.EAxis[3] { CAMLib.EAxis.X, CAMLib.EAxis.Y, CAMLib.EAxis.Z })
                            {
                                var velocity = ctx.GetCurrentVelocity(axis);
                                SelectedAxis = axis;

                                HighlightSelectedAxis(true);

                                if (velocity.IsWithinRange(-10, 10) is false)
                                {
                                    IsAxisInPositiveDir = velocity > 0;
                                    UpdateBtns(mBlink, !mBlink);
                                }
                            }
                        }));
                    }
                }

                // For target travel and manual homing, the mode ends once the selected axis's
                // velocity passes the EQ(0) check. During automatic homing, completion is left to
                // the branch above.
                if (Mode is EJogMode.TargetPoint or EJogMode.Homing)
                {
                    var velocity = ctx.GetCurrentVelocity(SelectedAxis);
                    if (velocity.EQ(0))
                    {
                        if (Mode is EJogMode.TargetPoint || mAutoHoming is false)
                        {
                            // Captured because the setter changes Mode before the log line runs.
                            var completedMode = Mode;
                            Mode = EJogMode.None;
                            Log.Info(Log.EModule.Jog, $"{completedMode} completed");
                        }
                    }
                    else
                    {
                        IsAxisInPositiveDir = velocity > 0;
                        // The assignment runs first, so the second argument is the negation of the
                        // new mBlink. (true, false) shows the highlight images, and the next
                        // tick's (false, true) restores the defaults.
                        UpdateBtns(iBlink: (mBlink = !mBlink), !mBlink);
                    }
                }
            }
        }

        /////////////////////////////////////////////////////////////////
        private void OnToolBarClick(int id)
        {
            // Every dialog opens at the toolbar's position.
            var loc = mToolBar.Position;
            var mainWnd = Application.Current.MainWindow;

            // id indexes the command array built in UpdateUI.
            var cmd = mCmds[id];
            switch (cmd)
            {
                case ECmd.Homing:
                    {
                        if (Settings.Machine.IsProgramRunning)
                        {
                            return;
                        }

                        if (Settings.UseExternalKeys)
                        {
                            HighlightAll();
                            JogSettingsDialog.Mode = EJogMode.None;
                        }

                        // Mode is set to Homing before OnAxisChanged, so the switch below takes
                        // the Homing branch and shows the dialog with modes frozen. OnAxisChanged
                        // has already sent jog state 6.
                        if (Lib.IsAutoHomingNeeded)
                        {
                            Mode = EJogMode.Homing;
                            OnAxisChanged(ECmd.Automatic);
                        }

                        // All is given to the dialog during automatic homing because no single
                        // axis is selected.
                        var axis = Mode is EJogMode.Homing && mAutoHoming ? CAMLib.EAxis.All : SelectedAxis;
                        mHomingDlg = new HomingDialog(axis)
                        {
                            Left = loc.X,
                            Top = loc.Y
                        };

                        // The dialog's handlers are removed when it unloads, so a closed dialog no
                        // longer drives homing.
                        mHomingDlg.Unloaded += (s, t) =>
                        {
                            DetachHomingDlgEvents();
                        };

                        AttachHomingDlgEvents();

                        // With no mode active, the selected axis rows are highlighted. While a
                        // step, modal or target move is active, the dialog opens disabled.
                        switch (Mode)
                        {
                            case EJogMode.Homing:
                                {
                                    mHomingDlg.IsModesFreeze = true;
                                    if (mAutoHoming)
                                    {
                                        mHomingDlg.Show();
                                        return;
                                    }
                                    break;
                                }
                            case EJogMode.None:
                                {
                                    HighlightSelectedAxis();
                                    break;
                                }
                            default:
                                {
                                    mHomingDlg.IsEnabled = false;
                                    break;
                                }
                        }

                        // On the manual path, jog state 6 is sent with external keys and 5
                        // otherwise. mAutoHoming follows external keys, so OnPressed then takes
                        // its automatic branch.
                        var isUseKeys = Settings.UseExternalKeys;
                        Settings.Machine.SetJogState(isUseKeys ? 6 : 5);
                        mAutoHoming = isUseKeys;
                        // Show is non-modal, so this returns while the dialog stays open and its
                        // events drive homing.
                        mHomingDlg.Show();
                        break;
                    }
                case ECmd.WorkOffset:
                    {
                        if (Settings.Machine.IsProgramRunning)
                        {
                            return;
                        }
                        // ShowDialog blocks until the dialog closes. OK routes to
                        // OnWorkOffsetOKClicked.
                        var dlg = new WorkOffsetDialog
                        {
                            Owner = mainWnd,
                            Left = loc.X,
                            Top = loc.Y,
                        };

                        dlg.Unloaded += (s, t) =>
                        {
                            dlg.OKClicked -= OnWorkOffsetOKClicked;
                        };

                        dlg.OKClicked += OnWorkOffsetOKClicked;
                        dlg.ShowDialog();
                        break;
                    }
                case ECmd.SpeedOverride:
                    {
                        var dlg = new SpeedOverrideDialog
                        {
                            Left = loc.X,
                            Top = loc.Y + 30,
                        };

                        dlg.Show();
                        // mOverride is refreshed from the machine when the non-modal dialog
                        // closes.
                        dlg.Closing += (s, e) =>
                        {
                            mOverride = Settings.Machine.GetSpeedOverride();
                        };

                        break;
                    }
                case ECmd.JogSettings:
                    {
                        // The dialog is kept in mJogSettings. The arrow handlers and SetDefaults
                        // read JogSettingsDialog's static speeds, steps, Mode and StepSize.
                        mJogSettings = new JogSettingsDialog(Settings.UseExternalKeys)
                        {
                            Owner = mainWnd,
                            Left = loc.X,
                            Top = loc.Y + 50
                        };

                        mJogSettings.Show();
                        break;
                    }
            }
        }

        /////////////////////////////////////////////////////////////////
        private void OnWorkOffsetOKClicked(double x, double y)
        {
            // The offsets are stored first. Then, on a real machine only, LoadSOffsets is called
            // with Lib.SOffsetPath.
            Lib.WorkOffset = Tuple.Create(x, y);

            var mainWnd = Application.Current.MainWindow;
            // The simulator gets a success alert without any load.
            if (Settings.Machine is SimMachine)
            {
                PromptBox.Alert(EMsg.WorkOffsetDownloadDone.X(), mainWnd, false, PromptBox.EType.Success);
                return;
            }

            var s = Settings.Machine.LoadSOffsets(Lib.SOffsetPath);
            // The result's Failed flag picks both the message and the alert type.
            var msg = s.Failed ? EMsg.WorkOffsetDownloadErr : EMsg.WorkOffsetDownloadDone;

            PromptBox.Alert(msg.X(), mainWnd, false, s.Failed ? PromptBox.EType.Error : PromptBox.EType.Success);
            Log.Info(Log.EModule.Jog, $"Work offset downloaded. S1:{x},{y}");
        }

        /////////////////////////////////////////////////////////////////
        private void Reset(bool iHoming = true, bool iForce = true)
        {
            if (iHoming)
            {
                if (mHomingDlg is not null)
                {
                    mHomingDlg.IsModesFreeze = false;
                }

                var windows = Application.Current.Windows;
                // searchHomingDlg is true only when the reset is not forced and a HomingDialog
                // window is still open, in which case the highlight images stay. Example: leaving
                // Homing through the Mode setter passes iForce false, so an open dialog keeps the
                // rows highlighted; OnAxisChanged and OnClosing restore the defaults.
                var searchHomingDlg = iForce is false && windows.OfType<HomingDialog>().Any();
                if (mAutoHoming)
                {
                    HighlightAll(!searchHomingDlg);
                    // Automatic homing resets with Z selected, the axis OnTick's automatic branch
                    // expects.
                    SelectedAxis = CAMLib.EAxis.Z;
                }
                else
                {
                    HighlightSelectedAxis(!searchHomingDlg);
                }
            }
            else
            {
                // Outside homing, only the selected axis and direction get their default images
                // back.
                UpdateBtns(false, true);
            }
        }

        /////////////////////////////////////////////////////////////////
        private void ResetJogMode()
        {
            // Pauses 30 ms, then writes 0 to the DPR byte at 3640 plus the numeric value of
            // SelectedAxis, one byte per axis.
            Thread.Sleep(30);

            Settings.Machine.SetDprByte((short)(3640 + (short)SelectedAxis), 0);
        }

        /////////////////////////////////////////////////////////////////
        private void SetDefaults()
        {
            // Only used with external keys.
            if (Settings.UseExternalKeys is false)
            {
                return;
            }

            int state;
            switch (JogSettingsDialog.Mode)
            {
                // Step maps to 1, Modal to 2 and TargetPoint to 3. Any other mode returns before
                // the step size and targets are sent.
                case EJogMode.Step: state = 1; break;
                case EJogMode.Modal: state = 2; break;
                case EJogMode.TargetPoint: state = 3; break;
                default: return;
            }

            Settings.Machine.SetJogState(state);
            Settings.Machine.SetStepValue(JogSettingsDialog.StepSize);

            var axes = new CAMLib.EAxis[3] { CAMLib.EAxis.X, CAMLib.EAxis.Y, CAMLib.EAxis.Z };
            var edits = new NumericEdit[3] { mXTargetPos, mYTargetPos, mZTargetPos };

            for (var i = 0; i < 3; ++i)
            {
                Settings.Machine.SetTargetValue(axes[i], Convert.ToDouble(edits[i].Text));
            }
        }

        /////////////////////////////////////////////////////////////////
        private void StartHoming()
        {
            // Takes the first HomingOffset entry for the axis. With none, FirstOrDefault gives
            // null and the location falls back to 0.
            var offset = Settings.Machine.HomingOffset.FirstOrDefault(x => x.Item1 == SelectedAxis);
            var location = offset != null ? offset.Item2 : 0;
            // The positional arguments are step = location, positive direction, not modal, not
            // target, home.
            Settings.Machine.Jog(SelectedAxis, location, true, false, false, true);
        }

        /////////////////////////////////////////////////////////////////
        private void UpdateBtns(bool iBlink, bool iRestore)
        {
            var btns = GatherButtons();
            // iRestore wins, then iBlink, otherwise the speed images. (false, true) gives
            // defaults, (true, false) highlight, and (false, false) the speed row.
            var imgs = iRestore ? GetDefaultImgs() : (iBlink ? GetBlinkImgs() : GetSpeedImgs());

            for (var i = 0; i < 3; ++i)
            {
                // Assumes GatherButtons found a row. It builds a new Image for each button.
                btns[i].Content = new Image { Source = ResUtils.GetImage(imgs[i]) };
            }
        }
        private void InitTimer()
        {
            // A DispatcherTimer, so OnTick runs on the UI thread every 60 ms.
            mTimer = new DispatcherTimer() { Interval = TimeSpan.FromMilliseconds(60) };
            mTimer.Start();
            mTimer.Tick += OnTick;

            // mBlink starts true, so the first blinking tick shows default images.
            mBlink = true;
        }
        private void UpdateUI(Button b, bool iRestore = false)
        {
            // The tag triple comes from DrawArrow. Any other button's tag casts to null.
            var tuple = b.Tag as Tuple<CAMLib.EAxis, bool, ESpeed>;
            SelectedAxis = tuple.Item1;
            IsAxisInPositiveDir = tuple.Item2;
            Speed = tuple.Item3;

            UpdateBtns(false, iRestore);
        }
        #region Fields
        /// <summary>
        /// A static lock shared by all panel instances and taken in OnTick.
        /// </summary>
        private static readonly object sObject = new();

        private Visibility mTargetVisibility;
        private const double HalfPI = Math.PI / 2;
        private const int ArrowLeft = 100;
        /// <summary>
        /// SelectedAxis, IsAxisInPositiveDir and Speed form the shared selection. Presses, edit
        /// focus, the homing dialog and OnTick set them, and GatherButtons and the image getters
        /// read them.
        /// </summary>
        private bool IsAxisInPositiveDir = false;
        private Button mYBtnNegFast;
        private Button mYBtnPosFast;
        private Button mYBtnNegMedium;
        private Button mYBtnPosMedium;
        private Button mYBtnNegSlow;
        private Button mYBtnPosSlow;
        private Button mXBtnPosFast;
        private Button mXBtnNegFast;
        private Button mXBtnPosMedium;
        private Button mXBtnNegMedium;
        private Button mXBtnPosSlow;
        private Button mXBtnNegSlow;
        private Button mZBtnNegFast;
        private Button mZBtnPosFast;
        private Button mZBtnNegMedium;
        private Button mZBtnPosMedium;
        private Button mZBtnNegSlow;
        private Button mZBtnPosSlow;
        /// <summary>
        /// Set by OnAxisChanged and OnToolBarClick. It picks the automatic branches in OnPressed,
        /// OnReleased, OnTick and Reset.
        /// </summary>
        private bool mAutoHoming;
        /// <summary>
        /// Flips on every blinking tick, so the rows alternate between highlight and default
        /// images.
        /// </summary>
        private bool mBlink;
        /// <summary>
        /// Pairs each accepted press with its release. It is set on press and cleared by the
        /// release that handles it.
        /// </summary>
        private bool mReset;
        private bool miOBVIBEXTheme;
        private Canvas mCanvas;
        private ECmd[] mCmds;
        private CAMLib.EAxis SelectedAxis;
        private ESpeed Speed;
        private VerticalToolbar mToolBar;
        private DockPanel mDockPanel;
        private NumericEdit mXCurrPos;
        private NumericEdit mYCurrPos;
        private NumericEdit mZCurrPos;
        private NumericEdit mXTargetPos;
        private NumericEdit mYTargetPos;
        private NumericEdit mZTargetPos;
        private HomingDialog mHomingDlg;
        private JogSettingsDialog mJogSettings;
        /// <summary>
        /// The speed override saved before a modal jog and restored when the arrow is released.
        /// </summary>
        private double mOverride;
        /// <summary>
        /// Created by UpdateUI and stopped and cleared on unload.
        /// </summary>
        private DispatcherTimer mTimer;
        #endregion
    }
}

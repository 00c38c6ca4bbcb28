/*
 * Shows a loaded NC program on the run screen, lets the operator start, pause, stop and
 * block-search it, and manages a list of production plans beside the drawing. The constructor
 * builds the layout through InitUI and GetNCDwgPanel. It also wires Loaded and Unloaded so that
 * each showing loads the program on a background task behind a progress window and re-attaches the
 * event handlers. Init must then be called to set the load flag and start a 100 ms
 * DispatcherTimer, whose OnTick polls Settings.Machine and refreshes buttons, drawing progress,
 * laser head position, current line and messages. The shared fields mNCNull, NCCode, mSegs,
 * mSegCnt and miLST are recomputed together whenever the shown program changes, in HandleEvents
 * and GetNCDwgPanel. Plans live in UILib.ProductionPlans, are mirrored in the same order by
 * mProdList, and are saved with Sys.SaveCurl after each edit.
 */
#nullable enable
using CAMLib;
using Flux.API;
using CUILib;
using PelbeRex;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Data;
using System.Windows.Controls;
using Console = System.Console;
using System.Threading.Tasks;
using LaserTableConfigurator;
using LaserDBPage = LaserTableConfigurator.LaserDBPage;
using Grid = System.Windows.Controls.Grid;
using ListViewItem = System.Windows.Controls.ListViewItem;
using System.Windows.Threading;
using static PelbeRex.ProductionPlanInfo;
using Window = System.Windows.Window;
using System.Windows.Shapes;
using Path = System.IO.Path;

namespace Vulcan
{
    // Controller addresses, with the numbers the other pages use for them: the DPR request byte 0xE80 (HomePage,
    // BlockSearchDialog write 10 there while a production plan is active) and the P-fields of the current block
    // (529, 530) and of the sheet angle the geometry is rotated by (1122), as BlockSearchDialog reads them.
    enum ADDRESSES : short { PROD_PLAN_REQ = 0xE80 }
    static class Enums { public enum EProdPlanReqs : byte { PROD_PLAN_ACTIVE = 10 } }
    /// <summary>
    /// PF_SHEET_ANGLE is read on every tick when the program rotates its geometry; a reading of
    /// -1.0 is taken as no rotation.
    /// </summary>
    enum ESysPF : ushort { W_NC_BLOCK_NO = 529, W_LOGIC_BLOCK_NO = 530, PF_SHEET_ANGLE = 1122 }

    /// <summary>
    /// Loaded and Unloaded can fire many times for one instance, so the handlers and timer are
    /// attached and detached there rather than only in the constructor.
    /// </summary>
    public class RunPage : UserControl
    {
        #region member variables

        /// <summary>
        /// Null until Init runs. Unloaded stops it and sets it back to null, so the next Init
        /// creates a fresh timer, while the null check in Init keeps at most one timer per page.
        /// </summary>
        private DispatcherTimer? mTimer;
        /// <summary>
        /// mNCDwgDockPanel holds the status strip, toolbar, message bar and the drawing grid.
        /// mDockPanel and mAxisPanel are rebuilt each time GetNCDwgPanel runs and are handed to
        /// Settings.LoadLuxPanel.
        /// </summary>
        private DockPanel
            mNCDwgDockPanel = null!,
            mDockPanel = null!,
            mAxisPanel = null!;
        private PanAndZoomCtrl mPanZoomCtrl = null!;
        /// <summary>
        /// mError wraps its text while clicked and goes back to one trimmed line on any other click
        /// on the page; mBlockSearchPane is non-empty only while block search is active.
        /// </summary>
        private TextBlock
            mPLCMsgPane = null!,   
            mCurrentLine = null!,
            mNCMsgPane = null!,
            mBlockSearchPane = null!,
            mNCRStatusTB = null!,
            mRunStatusTB = null!,
            mError = null!;

        private LaserParamsPanel mPanel = null!;
        private ProgramControlKeysPanel mPrgCtrlPanel = null!;
        private VerticalToolbar mToolbar = null!;
        private HorizontalToolBar mProdPlanBar = null!;
        private ListView mProdList = null!;
        private TextBlock mTxtTitle = null!, mTxtDimension = null!, mTxtNozzleType = null!;
        /// <summary>
        /// Toolbar event ids index into this list, so its order must match the buttons. InitUI may
        /// remove the first two entries (Start, Stop) and insert ProductionPlan at index 0, all
        /// before the toolbar is built from it.
        /// </summary>
        private readonly List<ECmd>
            mCmds = new List<ECmd>()
            {
                ECmd.Start,
                ECmd.Stop,
                ECmd.Edit,
                ECmd.WorkOffset,
                ECmd.BlockSearch,
                ECmd.SpeedOverride,
                ECmd.Display,
                ECmd.Info,
                ECmd.ProgramControlKeys
            };

        /// <summary>
        /// Index 0 moves a plan up and index 1 moves it down; UpdateProdPlanBtns disables them by
        /// index when the single selected plan is first or last.
        /// </summary>
        private readonly ECmd[] mProdCmds = new ECmd[] { ECmd.SequenceUp, ECmd.SequenceDown };

        /// <summary>
        /// Number of drawing segments. NCDwgEditor.Progress equal to this count means the drawing
        /// has been traced to its end, which Start treats as a finished run.
        /// </summary>
        private int mSegCnt;
        /// <summary>
        /// miRestart makes the next Start begin at segment 0; miPgmStart and miPgmComplete make
        /// OnPgmCompleted run once per run; miStartMouseDown marks a Start held down until the tick
        /// sees the program running; miLoadWndClosed stops the load window being shown again.
        /// </summary>
        private bool miRestart, mNCNull, miLoad, miPgmStart, miPgmComplete, miLST, miLoadWndClosed, miStartMouseDown;
        private string mLyt = "", mNCFilePath = "";
        /// <summary>
        /// NaN means no rotation has been applied to the current editor yet, so the next tick
        /// applies the sheet angle whatever its value.
        /// </summary>
        private double mPrevGeoRotation = double.NaN;
        /// <summary>
        /// Rebuilt on each tick in plan mode from the IsSelected flag of every list item.
        /// </summary>
        private List<ProductionPlan> mSelectedPlans = new List<ProductionPlan>();

        /// <summary>
        /// Built once in the constructor and shown on Loaded while a real machine loads the
        /// program; mMask is the owner window that blocks the screen beneath it.
        /// </summary>
        private Window mLoadPgmWnd = null!;
        private CircularProgressBar mLoadPgmProgressBar = null!;
        private Mask mMask = null!;
        private NCDrawing.NCSegment[] mSegs = null!;
        /// <summary>
        /// Written by the background load task and read later by OnTick and CloseLoadPgmWnd to
        /// decide whether Edit and BlockSearch may be enabled.
        /// </summary>
        private OpResult mLoadPgmRes = default;
        /// <summary>
        /// The program given to the constructor, kept apart from NCCode so that leaving
        /// production-plan mode can return to it.
        /// </summary>
        private NCCodeFile? mNCCode;
        
        #endregion
        
        #region constructors

        /// <summary>
        /// nc may be null, in which case the page shows no program and Start, Stop and Edit are
        /// disabled; layout is only handed to Settings.CanCheckOut and Settings.Checkin.
        /// </summary>
        public RunPage(NCCodeFile nc, string lyt="", Layout? layout = null)
        {
            // Must be set before InitUI, because InitUI and GetNCDwgPanel branch on it.
            mNCNull = nc == null;
            NCCode = nc!;
            mNCCode = nc;
            mLyt = lyt;
            mNCFilePath = mNCNull ? "" : NCCode.FilePath;
            miLST = !mNCNull && NCCode.LaserPageInfo.Item3;
            InitUI();

            // Toggling IsHitTestVisible is the page's show/hide signal: false unplugs the drawing
            // and checks the layout in, true rebuilds the drawing and checks it out again, but
            // only if a load was requested and no program is running.
            IsHitTestVisibleChanged += (s, t) =>
            {
                HandleLuxPanel();
                if (IsHitTestVisible)
                {
                    if (miLoad && !Settings.Machine.IsProgramRunning)
                        Settings.CanCheckOut(layout, ECheckoutReason.RENDERING);
                }
                else
                {
                    if (!Settings.Machine.IsProgramRunning)
                        Settings.Checkin(layout);
                }
            };

            mLoadPgmWnd = new Window()
            {
                Topmost = true,
                WindowStartupLocation = WindowStartupLocation.CenterOwner,
                Background = UILib.ToastBgrd,
                Style = ResUtils.GetResource("VulcanDialog") as Style,
                Name = "PgmLoadWnd",
            };

            var machine = Settings.Machine;
            machine.BlockSearchLimitReached += OnBlockSearchLimitReached;
            // Once the operator closes the load window it stays closed for the rest of this page's
            // life, because the Loaded handler tests miLoadWndClosed before showing it.
            mLoadPgmWnd.Closing += (s, t) =>
            {
                miLoadWndClosed = true;
                Log.Info(Log.EModule.Run, "Load Pgm Wnd Closed");
                Console.ForegroundColor = ConsoleColor.Yellow;
                Console.WriteLine("Load Pgm Wnd Closed");
                Console.ResetColor();
            };
            // The error subscription lasts only while the window is loaded, so a machine error
            // during loading closes it through CloseLoadPgmWnd with iError set.
            mLoadPgmWnd.Loaded += (s, t) => machine.Error += OnMachineError;
            mLoadPgmWnd.Unloaded += (s, t) => machine.Error -= OnMachineError;

            var stkPnl = new StackPanel()
            {
                Orientation = Orientation.Horizontal,
            };
            mLoadPgmWnd.Content = stkPnl;

            var txtLoading = new TextBlock
            {
                FontFamily = UILib.BigFont,
                Text = $"{EMsg.LoadPgm.X(Path.GetFileName(mNCFilePath))}",
                FontSize = 20,
                Margin = new Thickness(10),
                Foreground = UILib.ToastTxt 
            };
            stkPnl.Children.Add(txtLoading);
            mLoadPgmProgressBar = new CircularProgressBar();
            stkPnl.Children.Add(mLoadPgmProgressBar);

            Loaded +=  (s, t) =>
            {
                // A page shown again takes back the handlers that Unloaded removed; each is removed
                // first, so a handler still attached is not attached twice.
                Settings.Machine.BlockSearchLimitReached -= OnBlockSearchLimitReached;
                Settings.Machine.BlockSearchLimitReached += OnBlockSearchLimitReached;
                mToolbar.Pressed -= OnToolbarPressed;
                mToolbar.Pressed += OnToolbarPressed;
                mToolbar.Released -= OnToolbarReleased;
                mToolbar.Released += OnToolbarReleased;
                mToolbar.Click -= OnToolbarClick;
                mToolbar.Click += OnToolbarClick;
                mError.MouseDown -= OnErrorMouseDown;
                mError.MouseDown += OnErrorMouseDown;
                MouseDown -= OnMouseDown;
                MouseDown += OnMouseDown;

                // Without a program only the handlers are attached; nothing is loaded and no
                // drawing panel is set up.
                if (mNCNull)
                    return;
                
                var machine = Settings.Machine;
                // On a real machine with a load requested, a mask over the Lux panel blocks input
                // while OnProgress moves the bar; closing the mask removes the Progress handler so
                // later loads on other pages do not reach this one.
                if (miLoad && machine is not SimMachine)
                {
                    mMask = new Mask{ Owner = Settings.LuxPanel };
                    mMask.Closing += (a, b) => machine.Progress -= OnProgress;
                    mMask.Show();
                    mLoadPgmWnd.Owner = mMask;
                    machine.Progress += OnProgress;
                    if (!miLoadWndClosed)
                    {
                        mLoadPgmWnd.Show();
                        Log.Info(Log.EModule.Run, "Load Pgm Wnd shown");
                        Console.ForegroundColor = ConsoleColor.Yellow;
                        Console.WriteLine("Load Pgm Wnd shown");
                        Console.ResetColor();
                    }
                }

                // LoadProgram runs off the UI thread; Progress and Error arrive through
                // Dispatcher.BeginInvoke, and the result is read by later ticks rather than
                // awaited here.
                Task tsk = new Task(() => { mLoadPgmRes = machine.LoadProgram(mNCFilePath, miLoad, mLyt); });
                tsk.Start();

                if (miLoad && !Settings.Machine.IsProgramRunning)
                    Settings.CanCheckOut(layout, ECheckoutReason.RENDERING);

                // If the drawing scene is gone but an editor exists, HandleLuxPanel rebuilds both.
                // Otherwise the panel is loaded here only when no mask has been created, because
                // with a mask CloseLoadPgmWnd loads it once progress reaches 100 or an error
                // arrives.
                if (Lux.UIScene == null && NCDwgEditor != null)
                {
                    HandleLuxPanel();
                    return;
                }

                if (mMask == null)
                    Settings.LoadLuxPanel(mDockPanel, mPanZoomCtrl, mAxisPanel);
            };
            // If Init never started the timer, or a program is still running, the method returns
            // before detaching the toolbar and mouse handlers; the remove-then-add in Loaded keeps
            // them from doubling.
            Unloaded += (s, t) =>
            {
                if (!Settings.Machine.IsProgramRunning)
                    Settings.Checkin(layout);

                NCDwgEditor?.Unplug();
                machine.BlockSearchLimitReached -= OnBlockSearchLimitReached;
                if (mTimer is null)
                    return;
                
                mTimer.Stop();
                mTimer.Tick -= OnTick;
                mTimer = null;

                if (Settings.Machine.IsProgramRunning || mToolbar == null)
                    return;
                
                mToolbar.Pressed -= OnToolbarPressed;
                mToolbar.Released -= OnToolbarReleased;
                mToolbar.Click -= OnToolbarClick;

                if (mError == null)
                    return;
                
                mError.MouseDown -= OnErrorMouseDown;
                MouseDown -= OnMouseDown;
            };
        }

        #endregion
        
        #region properties

        /// <summary>
        /// Set by UpdateLaserPage for programs without LST data; Start refuses an LST program when
        /// neither this nor LTTData was found.
        /// </summary>
        public LaserDBPage LaserPage { get; set; } = null!;
        public LTTData LTTData { get; set; } = null!;
        /// <summary>
        /// Null whenever mNCNull is true; it is replaced whenever the shown program changes.
        /// </summary>
        public NCCodeFile NCCode { get; set; } = null!;
        public NCDwgEditor NCDwgEditor { get; set; } = null!;

        #endregion
        
        #region methods
        
        #region interface methods
        
        /// <summary>
        /// Raised with 2 when Edit is clicked, after the page has been made hit-test invisible.
        /// </summary>
        public event System.Action<int>? ModeChanged;

        #endregion
        
        #region event handlers

        /// <summary>
        /// id 0 switches the page to the program of UILib.PlanInfo, looked up by program name in
        /// Settings.ProductionPlanNCCodes; no plan info or no match leaves the page with no
        /// program. id 1 needs info and recomputes its state before saving all plans.
        /// </summary>
        public void HandleEvents(int id, ProductionPlanInfo? info = null)
        {
            switch (id)
            {
                case 0:
                    var pinfo = UILib.PlanInfo;
                    bool iPlanInfo = pinfo == null;
                    var pgmNC = Settings.ProductionPlanNCCodes.FirstOrDefault(x => !iPlanInfo && x.Item1 == pinfo!.Program);
                    if (iPlanInfo || pgmNC == null)
                    {
                        mNCNull = true;
                        NCCode = null!;
                    }
                    else
                    {
                        NCCode = pgmNC.Item2;
                        mNCNull = false;
                    }

                    mNCFilePath = mNCNull ? "" : NCCode.FilePath;
                    mPanel.NCCode = NCCode;
                    mSegs = mNCNull ? null! : NCCode.Drawing.Segs;
                    mSegCnt = mSegs == null ? 0 : mSegs.Length;

                    // Setting false then true runs the IsHitTestVisibleChanged handler twice:
                    // first the old drawing is unplugged and hidden, then a new NCDwgEditor is
                    // built for the new NCCode.
                    IsHitTestVisible = false;
                    IsHitTestVisible = true;

                    miLST = !mNCNull && NCCode.LaserPageInfo.Item3;
                    UpdateLaserPage();
                    UpdateTitle();
                    break;

                case 1:
                    // For example Actual 5 and Target 5 gives Completed, while Actual 3 and Target
                    // 5 gives Pending.
                    info!.State = info.Actual == info.Target ? EState.Completed : EState.Pending;
                    Sys.SaveCurl(UILib.ProductionPlans, Lib.ProductionPlanCurlPath);
                    break;
            }
        }

        /// <summary>
        /// Resumes the program as the Start key does: a pressed start is released by the tick once
        /// the program runs (HomePage, after the operator answers a PLC query with yes).
        /// </summary>
        public void AutoResumeProgram(bool iPressed)
        {
            // The resume point is the drawing's current segment progress, or 0 when no program is
            // shown.
            Settings.Machine.StartProgram(mNCNull ? 0 : NCDwgEditor.Progress, iPressed);
            miStartMouseDown = iPressed;
        }

        /// <summary>
        /// Must follow construction for the page to update at all. With iLoad true, plan mode is
        /// switched off and the drawing panel is rebuilt without the plan list, and the toolbar's
        /// radio selection is cleared.
        /// </summary>
        public void Init(bool iLoad)
        {
            miLoad = iLoad;
            if (miLoad)
            {
                Settings.IsProductionPlanActive = false;
                ProcessProdPlanUI();
                mToolbar.SelectedRadioBtnIndex = "";
            }

            var machine = Settings.Machine;
            // The request byte is rewritten on every Init so the controller always matches the
            // current plan mode.
            machine.SetDprByte((short)ADDRESSES.PROD_PLAN_REQ, Settings.IsProductionPlanActive ? (byte)Enums.EProdPlanReqs.PROD_PLAN_ACTIVE : (byte)0);
            // Repeated Init calls keep the running timer.
            if (mTimer != null)
                return;
            
            mTimer = new DispatcherTimer();
            mTimer.Interval = TimeSpan.FromMilliseconds(100);
            mTimer.Tick += OnTick;
            mTimer.Start();
        }

        /// <summary>
        /// After the controller reports the block search limit, the plan request byte is written
        /// again from the current plan mode.
        /// </summary>
        private void OnBlockSearchLimitReached()
        {
            Settings.Machine.SetDprByte((short)ADDRESSES.PROD_PLAN_REQ, Settings.IsProductionPlanActive ? (byte)Enums.EProdPlanReqs.PROD_PLAN_ACTIVE : (byte)0);
        }

        /// <summary>
        /// Every path except a declined delete ends by saving the whole plan list.
        /// </summary>
        private void OnProdPlanToolBarClick(ECmd cmd)
        {
            switch (cmd)
            {
                case ECmd.AddPlan:
                    // The current item count is passed to the import; a null plan list means
                    // nothing was imported.
                    var plans = UILib.DoImport(false, true, mProdList.Items.Count).Item2;
                    if (plans == null)
                        break;

                    foreach (var plan in plans)
                    {
                        if (UILib.ProductionPlans.Exists(x => x.Program == plan.Program ))
                        {
                            // The index found in ProductionPlans is also used on mProdList, which
                            // relies on both lists holding the same plans in the same order.
                            int i = UILib.ProductionPlans.IndexOf(x => x.Program == plan.Program);
                            UILib.ProductionPlans.RemoveAt(i);
                            mProdList.Items.RemoveAt(i);
                            // NC code keys are compared by the text before their last underscore,
                            // so a key "PLAN1_03" belongs to plan "PLAN1".
                            Settings.ProductionPlanNCCodes.RemoveAll(x => x.Item1[..x.Item1.LastIndexOf('_')] == plan.Program);
                            
                            string pgm = Path.GetFileNameWithoutExtension(Settings.Machine.GetLoadedProgram(false));
                            // If the program now loaded on the machine belongs to the replaced
                            // plan, Prg.cfg is emptied. The same underscore rule applies; a loaded
                            // program name with no underscore (or none loaded) belongs to no plan.
                            if (pgm.LastIndexOf('_') is int u and >= 0 && pgm[..u] == plan.Program)
                                File.WriteAllText(Path.Combine(Lib.ProgramDataPath, "Prg.cfg"), "");
                        }
                            
                        // A re-imported plan goes to the end of the list, not back to its old
                        // position.
                        UILib.ProductionPlans.Add(plan);
                        mProdList.Items.Add(plan);
                        AddNCCodes(plan.Program, plan.Info);
                    }
                    break;

                case ECmd.SequenceUp:
                case ECmd.SequenceDown:
                    MoveSelectedPlan(cmd == ECmd.SequenceUp);
                    break;

                case ECmd.Cancel:
                    // The prompt lists the selected program names joined by commas; declining
                    // returns before the save.
                    string msg = string.Format(EMsg.DeletePrompt.X(), string.Join(", ", mSelectedPlans.Select( x => x.Program)));
                    if (!PromptBox.AskYesNo(msg, false))
                        return;

                    foreach (var plan in mSelectedPlans)
                    {
                        mProdList.Items.Remove(plan);
                        UILib.ProductionPlans.Remove(plan);
                        Settings.ProductionPlanNCCodes.RemoveAll(x => x.Item1[..x.Item1.LastIndexOf('_')] == plan.Program);
                    }
                    break;
            }

            Sys.SaveCurl(UILib.ProductionPlans, Lib.ProductionPlanCurlPath);
        }

        /// <summary>
        /// For each plan entry the file &lt;ProductionPlanPath&gt;/&lt;pgm&gt;/&lt;entry
        /// program&gt;.lst is loaded and stored under the entry's program name. Missing files are
        /// skipped without notice, and the wait cursor covers the whole loop.
        /// </summary>
        private void AddNCCodes(string pgm, List<ProductionPlanInfo> infos)
        {
            string dir = Lib.ProductionPlanPath;
            System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;
            foreach (var info in infos)
            {
                string fileName = info.Program + ".lst";
                string file = Path.Combine(dir, pgm, fileName) ?? "";
                if (File.Exists(file))
                {
                    Toast.Show(EMsg.LoadLST.X(fileName));
                    var nc = NCCodeFile.LoadNCCodeFile(file);
                    nc.ProgramFile = file;
                    Settings.ProductionPlanNCCodes.Add(new (info.Program, nc));
                    Toast.Kill();
                }
            }
            System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;
        }

        /// <summary>
        /// Any click on the page collapses the error text back to one trimmed line.
        /// </summary>
        private void OnMouseDown(object sender, MouseButtonEventArgs e) => mError.TextWrapping = TextWrapping.NoWrap;
        private void OnErrorMouseDown(object sender, MouseButtonEventArgs e)
        {
            mError.TextWrapping = TextWrapping.Wrap;
            // Marking the event handled stops it bubbling to the page's own MouseDown, which would
            // collapse the text again at once.
            e.Handled = true;
        }

        private void OnMachineError(string arg1, int arg2)
        {
            // The error event can come from the loading thread, so closing the window is queued on
            // the dispatcher.
            Dispatcher.BeginInvoke(() => CloseLoadPgmWnd(iError: true));
        }

        /// <summary>
        /// t is a percentage; at 100 the window closes and the drawing panel loads, and the bar
        /// value is set afterwards either way.
        /// </summary>
        private void OnProgress(string s, int t, bool u) => Dispatcher.BeginInvoke( () =>
        {
            if (t == 100)
                CloseLoadPgmWnd();

            mLoadPgmProgressBar.Value = t;
        } );

        /// <summary>
        /// Runs every 100 ms on the UI thread. Order matters: rotation and progress are set before
        /// the buttons, and the Start/Stop labels come from UpdateStartStopBtns after SetBtnState.
        /// </summary>
        private void OnTick(object? sender, EventArgs e)
        {
            var machine = Settings.Machine;

            mBlockSearchPane.Text = machine.IsBlockSearchActive ? EMsg.BlockSearchActive.X() : "";
            if (!string.IsNullOrWhiteSpace(mBlockSearchPane.Text))
                Log.Info(Log.EModule.Run, EMsg.BlockSearchActive.X());
            
            var curPos = machine.GetCurrentPosition();
            var curPos2 = new Point2(curPos.X, curPos.Y);
            // Example: a sheet angle of 90 after 0 unplugs the editor, sets GeometryRotation to
            // 90, plugs it back and gives the pan-zoom control the new scene with its other two
            // items kept; 90 again on the next tick does nothing.
            if (!mNCNull && NCCode.RotateGeometry)
            {
                double d = machine.ReadPField((ushort)ESysPF.PF_SHEET_ANGLE);
                double rotation = d == -1.0 ? 0 : d;
                if (double.IsNaN(mPrevGeoRotation) || mPrevGeoRotation != rotation)
                {
                    NCDwgEditor.Unplug();
                    NCDwgEditor.GeometryRotation = rotation;
                    NCDwgEditor.Plugin();
                    var info = mPanZoomCtrl.LuxPanelInfo;
                    if (info == null)
                        Settings.LoadLuxPanel(mDockPanel, mPanZoomCtrl, mAxisPanel);
                    else
                        mPanZoomCtrl.LuxPanelInfo = Tuple.Create(Lux.UIScene!, info.Item2, info.Item3);

                    mPrevGeoRotation = rotation;
                }
            }

            bool b = machine.IsProgramRunning;
            // A Start held down from HandleEvents or the toolbar is released once the machine
            // reports the program running.
            if (miStartMouseDown & b)
            {
                machine.StartProgram(0.0, false);
                miStartMouseDown = false;
            }

            // b2 is true when there is no program or the load failed; then the tick never enables
            // Edit or BlockSearch, leaving them as they are.
            bool b2 = mNCNull || mLoadPgmRes.Failed;
            // While running, the drawing progress follows the machine's simulation progress and
            // Edit and BlockSearch stay disabled.
            if (b && !mNCNull)
            {
                SetBtnState(false);
                var val = machine.GetSimulationProgress();
                NCDwgEditor.Progress = val;
            }
            else if (mSegCnt > 0 && NCDwgEditor.Progress != mSegCnt)
            {
                if (!b2)
                    SetBtnState(true);

                // In simulation, the run counts as finished when the current position equals the
                // end point of the last segment; the drawing is then set to its end and
                // OnPgmCompleted runs.
                if (machine is SimMachine)
                {
                    if (mSegs.Last().Seg.B.EQ(curPos2))
                    {
                        NCDwgEditor.Progress = mSegCnt;
                        SetBtnState(true);
                        mToolbar.Enable(ECmd.Start.ToS(), true);
                        OnPgmCompleted();
                        miPgmComplete = true;
                        miPgmStart = false;
                    }
                }
            }
            else if (!b && !b2)
            {
                SetBtnState(true);
            }

            // Block search is turned off when there is nothing to search or the program has no
            // program file, even if SetBtnState enabled it above.
            if (mSegCnt == 0 || mNCNull || string.IsNullOrWhiteSpace(NCCode.ProgramFile))
                mToolbar.Disable(ECmd.BlockSearch.ToS(), false);

            // The plan list and its toolbar take no input while a program runs.
            mProdList.IsHitTestVisible = mProdPlanBar.IsHitTestVisible = !b;
            
            if (b)
                mToolbar.Disable(ECmd.ProductionPlan.ToS(), false);
            else
                mToolbar.Enable(ECmd.ProductionPlan.ToS(), false);
            
            UpdateLaserHeadPos();
            UpdateLine();

            mPrgCtrlPanel.UpdateCtrlKeysState();
            UpdateStartStopBtns();
            // Plan buttons and selection are only tracked in plan mode.
            if (Settings.IsProductionPlanActive)
                UpdateProdPlanBtns();

            string s = machine.ControllerStatus.X();
            mNCRStatusTB.Text = s;
            mNCRStatusTB.ToolTip = $"{EMsg.NCRState.X()}: {s}";
            mRunStatusTB.Text = machine.ProgramStatus;
            mPanel.Update();

            UpdateNCMsgs();
        }

        /// <summary>
        /// Replaces the grid named "NCDwgPanel" with a new one from GetNCDwgPanel, which follows
        /// the current plan mode and picks the shown program again. The old bar's Click is detached
        /// first because the new panel creates a new bar with its own handler. If the grid is not
        /// found nothing changes, the request byte included.
        /// </summary>
        private void ProcessProdPlanUI()
        {
            var panel = mNCDwgDockPanel.Children.OfType<Grid?>().FirstOrDefault(x => x?.Name == "NCDwgPanel");
            if (panel == null)
                return;

            Settings.Machine.SetDprByte((short)ADDRESSES.PROD_PLAN_REQ, Settings.IsProductionPlanActive ? (byte)Enums.EProdPlanReqs.PROD_PLAN_ACTIVE : (byte)0);
            mProdPlanBar.Click -= OnProdPlanToolBarClick;
            mNCDwgDockPanel.Children.Remove(panel);
            mNCDwgDockPanel.Children.Add(GetNCDwgPanel());
        }

        /// <summary>
        /// On a real machine Start and Stop act through Pressed and Released, so Click handles them
        /// only in simulation; the dialogs open at the toolbar's position.
        /// </summary>
        private void OnToolbarClick(int id)
        {
            var mw = Application.Current.MainWindow;
            var machine = Settings.Machine;
            bool iSim = machine is SimMachine;
            var cmd = mCmds[id];
            if (!iSim && (cmd is ECmd.Start or ECmd.Stop))
                return;
            
            var pt = mToolbar.Position;

            switch (cmd)
            {
                case ECmd.Start:
                    // An LST program needs LTTData and any other needs LaserPage; when neither was
                    // found, Start only shows the page information.
                    if (miLST && LTTData == null && LaserPage == null)
                    {
                        PromptBox.Alert($"{EMsg.PageNotFound.X()} : \"{NCCode.LaserPageInfo}\"", iWarn: PromptBox.EType.CONF);
                        break;
                    }

                    var wa = Settings.WorkArea;
                    var wo = Lib.WorkOffset;
                    var bnds = NCCode.Drawing.Bound;
                    // Example: work area 3000 x 1500, offset (100, 50) and a 2950 x 1000 job give
                    // 100 + 2950 = 3050 > 3000, so Start is refused with the three sizes in the
                    // message.
                    if (wa.X < wo.Item1 + bnds.Width || wa.Y < wo.Item2 + bnds.Height)
                    {
                        string? str = EMsg.JobSizeBiggerThanMachineSize.X(string.Join("x", (float[])[bnds.Width, bnds.Height]), string.Join("x", (double[])[wo.Item1, wo.Item2]), string.Join("x", (float[])[wa.X, Settings.WorkArea.Y])) ?? "";
                        PromptBox.Alert(str, iWarn: PromptBox.EType.STAR);
                        break;
                    }

                    Log.Info(Log.EModule.Run, "Program: " + mNCFilePath + " started");
                    if (machine.IsBlockSearchActive)
                        machine.IsBlockSearchActive = miRestart = false;

                    // After a stop or a finished run the drawing starts again at segment 0;
                    // otherwise Start resumes from the current progress, such as a block search
                    // position.
                    if (miRestart || NCDwgEditor.Progress == mSegCnt) NCDwgEditor.Progress = 0;

                    machine.StartProgram(NCDwgEditor.Progress, false);

                    UpdateBtns(ECmd.Start.ToS(), false, "");
                    UpdateBtns(ECmd.Stop.ToS(), true, ECmd.Pause.ToS());

                    break;

                case ECmd.Stop:
                    Log.Info(Log.EModule.Run, "Program: " + mNCFilePath + " stopped");

                    // An idle machine is stopped outright; a busy one is paused, and the buttons
                    // are relabelled Continue and Abort.
                    if (machine.IsIdle)
                    {
                        machine.StopProgram();
                        mToolbar.Enable(ECmd.Start.ToS(), true);
                        mToolbar.Enable(ECmd.Stop.ToS(), true);
                    }
                    else
                    {
                        machine.PauseProgram();
                        UpdateBtns(ECmd.Start.ToS(), true, ECmd.Continue.ToS());
                        UpdateBtns(ECmd.Stop.ToS(), true, ECmd.Abort.ToS());
                    }

                    // If the program is no longer running, the next Start begins from the start.
                    miRestart = !machine.IsProgramRunning;
                    break;

                case ECmd.Edit:
                    if (Settings.Machine.IsProgramRunning)
                        break;

                    // Hiding the page first unplugs the drawing and checks the layout in before
                    // the mode change is raised.
                    IsHitTestVisible = false;
                    ModeChanged?.Invoke(2);
                    break;

                case ECmd.WorkOffset:
                    if (Settings.Machine.IsProgramRunning)
                        break;

                    var dlg1 = new WorkOffsetDialog() { Owner = mw, Left = pt.X, Top = pt.Y };
                    // The OKClicked handler lives only while the dialog is loaded.
                    dlg1.Unloaded += delegate { dlg1.OKClicked -= OnOKClicked; };
                    dlg1.OKClicked += OnOKClicked;
                    dlg1.ShowDialog();
                    break;

                case ECmd.BlockSearch:
                    if (Settings.Machine.IsProgramRunning)
                        break;
                    
                    // The dialog is modeless; when it closes the page is re-enabled and the
                    // drawing rebuilt, and in simulation the drawing jumps to the dialog's
                    // progress if block search is active.
                    var dlg = new BlockSearchDialog(NCCode) { Owner = mw };
                    dlg.Closed += (s, t) =>
                    {
                        IsHitTestVisible = true;
                        HandleLuxPanel();
                        if (machine is SimMachine && machine.IsBlockSearchActive) NCDwgEditor.Progress = dlg.Progress;
                    };
                    dlg.Show();
                    break;

                case ECmd.SpeedOverride:
                    // Any open instance, found by window name, is closed first so only one of
                    // these dialogs is open at a time; the same holds for Display and
                    // ProgramControls below.
                    var dlg2 = Application.Current.Windows.OfType<Window>().FirstOrDefault(x => x.Name == "SpeedOverrideDialog");
                    dlg2?.Close();
                    var dlgSO = new SpeedOverrideDialog { Left = pt.X, Top = pt.Y };
                    dlgSO.Show();
                    break;

                case ECmd.Display:
                    var dlg3 = Application.Current.Windows.OfType<Window>().FirstOrDefault(x => x.Name == "DisplayDlgWnd");
                    dlg3?.Close();
                    if (NCCode == null) break;
                    var dlgDisp = new DisplayDialog(NCDwgEditor, NCCode) { Left = pt.X, Top = pt.Y };
                    dlgDisp.Show();
                    break;

                case ECmd.Info:
                    // The mask stays up under the modal MachineInfo dialog, and the drawing is
                    // hidden while the dialog is loaded.
                    var mask = new Mask() { Owner = mw };
                    mask.Show();
                    var dlg4 = new MachineInfo { Owner = mask };
                    dlg4.Loaded += delegate { IsHitTestVisible = false; HandleLuxPanel(); };
                    dlg4.Unloaded += delegate { IsHitTestVisible = true; HandleLuxPanel(); };
                    dlg4.ShowDialog();
                    mw.Activate();
                    mask.Close();
                    break;

                case ECmd.ProgramControlKeys:
                    var dlg5 = Application.Current.Windows.OfType<Window>().FirstOrDefault(x => x.Name == "ProgramControlsDlg");
                    dlg5?.Close();

                    // The dialog is told whether the program file has the .din extension, compared
                    // in lower case.
                    bool isLSGFile = NCCode != null && Path.GetExtension(NCCode.ProgramFile)?.ToLower() == ".din";
                    var dlg6 = new ProgramControlsDialog(isLSGFile) { Owner = mw, Left = pt.X, Top = pt.Y };
                    dlg6.Show();
                    break;

                case ECmd.ProductionPlan:
                    // When leaving plan mode and the kept program differs from the one loaded on
                    // the machine, mNCCode becomes the plan NC code matching the loaded program
                    // name, or null if there is none.
                    Settings.IsProductionPlanActive = !Settings.IsProductionPlanActive;

                    if (!Settings.IsProductionPlanActive)
                    {
                        string prg = Path.GetFileNameWithoutExtension(machine.GetLoadedProgram(false));
                        if (mNCCode != null && mNCCode.Name != prg)
                            mNCCode = Settings.ProductionPlanNCCodes.FirstOrDefault(x => x.Item1 == prg)?.Item2;
                    }
                    
                    ProcessProdPlanUI();
                    break;
            }
        }

        /// <summary>
        /// Stores the new work offset. A simulated machine only confirms; a real one downloads the
        /// offsets from Lib.SOffsetPath and reports the result.
        /// </summary>
        private void OnOKClicked(double x, double y)
        {
            var mw = Application.Current.MainWindow;
            Lib.WorkOffset = new Tuple<double, double>(x, y);
            if (Settings.Machine is SimMachine)
            {
                PromptBox.Alert(EMsg.WorkOffsetDownloadDone.X(), mw, iWarn: PromptBox.EType.CONF);
                return;
            }

            if (Settings.Machine.LoadSOffsets(Lib.SOffsetPath).Failed)
                PromptBox.Alert(EMsg.WorkOffsetDownloadErr.X(), mw, iWarn: PromptBox.EType.Error);
            else
                PromptBox.Alert(EMsg.WorkOffsetDownloadDone.X(), mw, iWarn: PromptBox.EType.CONF);
        }

        /// <summary>
        /// Runs only with PraxisLink active, for an .fxlyt program whose drawing is at its end. It
        /// reports the finished sheet, waits 500 ms before refreshing the title, then either asks
        /// for the next sheet while fewer than the total are done or issues Continue once done
        /// equals total.
        /// </summary>
        private void OnPgmCompleted()
        {
            if (!CUILib.Settings.IsPraxisLinkActive)
                return;

            string filePath = NCCode.ProgramFile;
            if (string.IsNullOrWhiteSpace(filePath) || Path.GetExtension(filePath).ToLower() != ".fxlyt" || NCDwgEditor.Progress != mSegCnt)
                return;

            CUILib.Settings.PgmSrc.ReportProgress(filePath, 1, 0);
            System.Threading.Thread.Sleep(500);
            UpdateTitle();

            var pgmInfo = CUILib.Settings.PgmSrc.GetFileDetails(filePath);
            int qtyDone = pgmInfo.QtyDone;
            int qtyTotal = pgmInfo.QtyTotal;
            if (qtyDone < qtyTotal)
            {
                PromptBox.Alert(EMsg.ReloadSheet.X(qtyDone, qtyTotal), iWarn: PromptBox.EType.CONF);
                return;
            }
            if (qtyDone == qtyTotal)
            {
                Lib.IssueCmd(CAMLib.ECmd.Continue);
            }
        }

        /// <summary>
        /// Held Start and Stop keys on a real machine: pressing sends the start or stop signal with
        /// true and the matching release sends false.
        /// </summary>
        private void OnToolbarPressed(int id)
        {
            var machine = Settings.Machine;
            if (machine is SimMachine)
                return;

            switch (mCmds[id])
            {
                case ECmd.Start:
                    Log.Info(Log.EModule.Run, "Program: " + mNCFilePath + " started");
                    machine.StartProgram(mNCNull ? 0 : NCDwgEditor.Progress, true);
                    // Lets OnTick release the key itself once the program runs, even if the
                    // release event never comes.
                    miStartMouseDown = true;
                    break;

                case ECmd.Stop:
                    Log.Info(Log.EModule.Run, "Program: " + mNCFilePath + " stopped");
                    machine.StopProgram(true);
                    break;
            }
        }

        private void OnToolbarReleased(int id)
        {
            var machine = Settings.Machine;
            if (machine is SimMachine)
                return;

            switch (mCmds[id])
            {
                case ECmd.Start:
                    machine.StartProgram(mNCNull ? 0 : NCDwgEditor.Progress, false);
                    miStartMouseDown = false;
                    break;

                case ECmd.Stop:
                    machine.StopProgram(false);
                    break;
            }
        }

        #endregion
        
        /// <summary>
        /// Closes the window and mask and gives focus back to the main window. The panel is loaded
        /// with the error flag, and Edit and BlockSearch are enabled only if the load did not fail.
        /// </summary>
        private void CloseLoadPgmWnd(bool iError = false)
        {
            mLoadPgmWnd.Close();
            mMask.Close();
            Application.Current.MainWindow.Activate();
            Settings.LoadLuxPanel(mDockPanel, mPanZoomCtrl, mAxisPanel, iError);
            SetBtnState(!mLoadPgmRes.Failed);
        }

        /// <summary>
        /// A hidden page unplugs and hides the drawing. A visible page with a program gets a new
        /// editor showing the laser head, and the rotation is reset so the next tick applies the
        /// sheet angle to it.
        /// </summary>
        private void HandleLuxPanel()
        {
            if (!IsHitTestVisible)
            {
                NCDwgEditor?.Unplug();
                Settings.HideLuxPanel();
                return;
            }
            if (mNCNull)
                return;

            mPrevGeoRotation = double.NaN;
            NCDwgEditor = new NCDwgEditor(NCCode, true) { ShowLaserHead = true };
            NCDwgEditor.Plugin();
            Settings.LoadLuxPanel(mDockPanel, mPanZoomCtrl, mAxisPanel);
        }

        /// <summary>
        /// Builds three grid rows: the title and controller-status strip, the laser parameter
        /// panel, and the drawing dock with the error banner laid over it.
        /// </summary>
        private void InitUI()
        {
            var mainGrid = new Grid();
            Content = mainGrid;
            var machine = Settings.Machine;

            var rdef = new RowDefinition { Height = GridLength.Auto };
            mainGrid.RowDefinitions.Add(rdef);

            var stkPnl1 = new StackPanel()
            {
                Orientation = Orientation.Horizontal,
            };

            mTxtTitle = new TextBlock
            {
                FontFamily = UILib.BigFont,
                FontSize = UILib.Size20,
                Margin = new Thickness(15, 0, 0, 0),
                MaxWidth = 175,
                TextTrimming = TextTrimming.CharacterEllipsis,
                Foreground = UILib.HeaderText,
            };
            stkPnl1.Children.Add(mTxtTitle);

            mTxtDimension = new TextBlock
            {
                FontFamily = UILib.BigFont,
                FontSize = UILib.Size20,
                Margin = new Thickness(15, 0, 0, 0),
                MaxWidth = 250,
                TextTrimming = TextTrimming.CharacterEllipsis,
                Foreground = UILib.HeaderText,
            };
            stkPnl1.Children.Add(mTxtDimension);

            var txt = new TextBlock
            {
                Text = EMsg.Nozzle.X() + ":",
                FontFamily = UILib.BigFont,
                FontSize = UILib.Size20,
                Margin = new Thickness(15, 0, 0, 0),
                MaxWidth = 150,
                TextTrimming = TextTrimming.CharacterEllipsis,
                Foreground = UILib.HeaderText,
            };
            // The nozzle label is only shown when there is a program.
            if (!mNCNull)
                stkPnl1.Children.Add(txt);

            mTxtNozzleType = new TextBlock
            {
                FontFamily = UILib.BigFont,
                FontSize = UILib.Size20,
                Margin = new Thickness(15, 0, 0, 0),
                MaxWidth = 250,
                TextTrimming = TextTrimming.CharacterEllipsis,
                Foreground = UILib.MacSettingsUnitTxt,
            };
            stkPnl1.Children.Add(mTxtNozzleType);

            txt = new TextBlock
            {
                Text = "•  " + EMsg.NCRState.X() + ": ",
                FontFamily = UILib.BigFont,
                FontSize = UILib.Size20,
                Margin = new Thickness(15, 0, 0, 0),
                MaxWidth = 150,
                TextTrimming = TextTrimming.CharacterEllipsis,
                Foreground = UILib.HeaderText,
            };
            stkPnl1.Children.Add(txt);

            mNCRStatusTB = new TextBlock
            {
                FontFamily = UILib.BigFont,
                FontSize = UILib.Size20,
                Foreground = UILib.MacSettingsUnitTxt,
                MaxWidth = 200,
                TextTrimming = TextTrimming.CharacterEllipsis,
                Text = machine.ControllerStatus.X()
            };
            stkPnl1.Children.Add(mNCRStatusTB);
            
            Grid.SetRow(stkPnl1, 0);
            mainGrid.Children.Add(stkPnl1);

            rdef = new RowDefinition { Height = GridLength.Auto };
            mainGrid.RowDefinitions.Add(rdef);

            mPanel = new LaserParamsPanel
            {
                Margin = new Thickness(0, 20, 80, 0),
                NCCode = NCCode
            };
            Grid.SetRow(mPanel, 1);
            mainGrid.Children.Add(mPanel);

            UpdateLaserPage();
            UpdateTitle();

            mainGrid.RowDefinitions.Add(new RowDefinition());

            mNCDwgDockPanel = new DockPanel { Margin = new Thickness(0, 20, 0, 0) };
            var dp = new DockPanel { Margin = new Thickness(0, 5, 85, 5) };
            mNCDwgDockPanel.Children.Add(dp);
            DockPanel.SetDock(dp, Dock.Top);

            mRunStatusTB = new TextBlock
            {
                Foreground = UILib.MacSettingsUnitTxt,
                FontFamily = UILib.BigFont,
                FontSize = UILib.Size20,
                HorizontalAlignment = HorizontalAlignment.Right,
                Text = machine.ProgramStatus,
                Margin = new Thickness(15, 0, 0, 0),
                TextWrapping = TextWrapping.Wrap
            };
            
            DockPanel.SetDock(mRunStatusTB, Dock.Right);
            dp.Children.Add(mRunStatusTB);
            
            mBlockSearchPane = new TextBlock
            {
                Foreground = UILib.MacSettingsUnitTxt,
                FontFamily = UILib.BigFont,
                FontSize = UILib.Size20,
                Margin = new Thickness(15, 0, 15, 0),
                TextWrapping = TextWrapping.Wrap
            };
            DockPanel.SetDock(mBlockSearchPane, Dock.Right);
            dp.Children.Add(mBlockSearchPane);

            mPLCMsgPane = new TextBlock
            {
                Foreground = UILib.MacSettingsUnitTxt,
                FontFamily = UILib.BigFont,
                FontSize = UILib.Size20,
                HorizontalAlignment = HorizontalAlignment.Left,
                Style = FindResource("PLCMsgTB") as Style,
                Margin = new Thickness(0, 0, 15, 0),
                TextWrapping = TextWrapping.Wrap
            };
            dp.Children.Add(mPLCMsgPane);

            // This runs before the ProductionPlan insert, so indices 0 and 1 are still Start and
            // Stop.
            if (PelbeRex.MLib.PLCOptions.ExternalStartStop)
                mCmds.RemoveRange(0, 2);

            if (machine is not SimMachine && PelbeRex.MLib.General.Display.IsProductionPlan)
                mCmds.Insert(0, ECmd.ProductionPlan);

            var btns = new List<string>();
            foreach (var x in mCmds)
            {
                // Start and Stop names get a "!" prefix and ProductionPlan a "~" prefix; other
                // names are passed as they are.
                string str = x.ToS();
                if (x is ECmd.Start or ECmd.Stop)
                    btns.Add("!" + str);

                else if (x == ECmd.ProductionPlan)
                    btns.Add("~" + str);
                
                else
                    btns.Add(str);
            }

            mToolbar = new VerticalToolbar { Width = 80, VerticalAlignment = VerticalAlignment.Top, Margin = new Thickness(3, -5, 3, 0), Cmds = btns.ToArray() };
            
            // The toolbar radio selection and the controller request byte both start out matching
            // plan mode.
            if (Settings.IsProductionPlanActive)
            {
                mToolbar.SelectedRadioBtnIndex = ECmd.ProductionPlan.ToS();
                machine.SetDprByte((short)ADDRESSES.PROD_PLAN_REQ, (byte)Enums.EProdPlanReqs.PROD_PLAN_ACTIVE);
            }
            else
                machine.SetDprByte((short)ADDRESSES.PROD_PLAN_REQ, 0);

            if (Settings.UseExternalOverride)
                mToolbar.Disable(ECmd.SpeedOverride.ToS(), false);

            // Without a program, Start, Stop and Edit are disabled from the outset.
            if (mNCNull)
                new[] { ECmd.Start.ToS(), ECmd.Stop.ToS(), ECmd.Edit.ToS() }.ForEach(x => mToolbar.Disable(x, false));
            
            DockPanel.SetDock(mToolbar, Dock.Right);
            mNCDwgDockPanel.Children.Add(mToolbar);

            var tdp = new DockPanel
            {
                LastChildFill = false,
                HorizontalAlignment = HorizontalAlignment.Stretch
            };

            mNCMsgPane = new TextBlock
            {
                Foreground = UILib.MacSettingsUnitTxt,
                FontFamily = UILib.BigFont,
                FontSize = UILib.Size20,
                Margin = new Thickness(0, 8, 0, 8),
            };
            tdp.Children.Add(mNCMsgPane);
            mPrgCtrlPanel = new ProgramControlKeysPanel();
            tdp.Children.Add(mPrgCtrlPanel);
            DockPanel.SetDock(mPrgCtrlPanel, Dock.Right);
            mNCDwgDockPanel.Children.Add(tdp);
            DockPanel.SetDock(tdp, Dock.Bottom);

            // GetNCDwgPanel also reselects NCCode from the plan mode, so the editor below is built
            // for the program it chose.
            mNCDwgDockPanel.Children.Add(GetNCDwgPanel());
            if (!mNCNull)
            {
                NCDwgEditor = new NCDwgEditor(NCCode, true) { ShowLaserHead = true };
                NCDwgEditor.Plugin();
            }
            
            Grid.SetRow(mNCDwgDockPanel, 2);
            mainGrid.Children.Add(mNCDwgDockPanel);

            // initialization
            if (!mNCNull)
                mSegs = NCCode.Drawing.Segs;
            // Without a program mSegs stays as GetNCDwgPanel left it, and the count is 0 when it
            // is null.
            mSegCnt = mSegs == null ? 0 : mSegs.Length;
            
            if (mSegCnt == 0)
                mToolbar.Disable(ECmd.BlockSearch.ToS(), false);

            miRestart = false;
            // Attached once here; the remove-then-add in Loaded keeps a single copy when the page
            // is shown again.
            mToolbar.Pressed += OnToolbarPressed;
            mToolbar.Released += OnToolbarReleased;
            mToolbar.Click += OnToolbarClick;

            mError = new TextBlock
            {
                FontFamily = UILib.BigFont,
                FontSize = UILib.Size20,
                Background = Brushes.Red,
                VerticalAlignment = VerticalAlignment.Bottom,
                HorizontalAlignment = HorizontalAlignment.Right,
                TextTrimming = TextTrimming.CharacterEllipsis,
            };
            mError.MouseDown += OnErrorMouseDown;
            Grid.SetRow(mError, 2);
            mainGrid.Children.Add(mError);

            MouseDown += OnMouseDown;
        }
        
        /// <summary>
        /// Returns a two-column grid: the plan toolbar and list in column 0, visible only in plan
        /// mode, and the drawing dock in column 1 or across both columns. It also sets NCCode and
        /// the fields derived from it, and resets the plan expansion flag.
        /// </summary>
        private Grid GetNCDwgPanel()
        {
            UILib.IsProdPlanExpanded = false;
            bool bPP = Settings.IsProductionPlanActive;
            
            var pnlProdPlan = new Grid { Name = "NCDwgPanel", Background = Lib.IsLORMETORTheme ? UILib.MacInfoTabBgrd : UILib.RunPageBgrd };
            for (int i = 0; i < 2; i++)
                pnlProdPlan.ColumnDefinitions.Add(new());

            var grd1 = new Grid { Visibility = bPP ? Visibility.Visible : Visibility.Collapsed };
            // Column 1 of the plan grid is 5 units wide and holds only the dividing line.
            for (int i = 0; i < 2; i++)
            {
                var def = new ColumnDefinition();
                
                if (i == 1)
                    def.Width = new(5);

                grd1.ColumnDefinitions.Add(def);
            }
            
            for (int i = 0; i < 2; i++)
            {
                var def = new RowDefinition();
                // Row 0 is 75 units high for the plan toolbar; row 1 holds the scrolling list.
                if (i == 0)
                    def.Height = new(75);

                grd1.RowDefinitions.Add(def);
            }

            var stkPnl = new StackPanel { Orientation = Orientation.Horizontal };
            mProdPlanBar = new HorizontalToolBar(new[] { ECmd.AddPlan, ECmd.SequenceUp, ECmd.SequenceDown, ECmd.Cancel }, true);
            mProdPlanBar.Click += OnProdPlanToolBarClick;
            
            Extensions.Add(stkPnl, mProdPlanBar);
            grd1.Children.Add(stkPnl);
            
            var sv = new ScrollViewer
            {
                VerticalScrollBarVisibility = ScrollBarVisibility.Auto
            };

            mProdList = new ListView
            {
                VerticalAlignment = VerticalAlignment.Top,
                Style = ResUtils.GetResource("ProdPlanView") as Style
            };
            var gv = new GridView
            {
                Columns =
                {
                    new GridViewColumn
                    {
                        Header = EMsg.State.X(),
                        Width = 80,
                        DisplayMemberBinding = new Binding("State")
                    },
                    new GridViewColumn
                    {
                        Header = EMsg.Program.X(),
                        Width = 200,
                        DisplayMemberBinding = new Binding("Program")
                    },
                    new GridViewColumn
                    {
                        Header = EMsg.Actual.X(),
                        Width = 80,
                        DisplayMemberBinding = new Binding("Actual")
                    },
                    new GridViewColumn
                    {
                        Header = EMsg.Target.X(),
                        Width = 80,
                        DisplayMemberBinding = new Binding("Target")
                    },
                }
            };
            mProdList.View = gv;
            sv.Content = mProdList;
            // The list is filled from the shared plan list, so both start in the same order.
            UILib.ProductionPlans.ForEach(x => mProdList.Items.Add(x));
            Grid.SetRow(sv, 1);
            grd1.Children.Add(sv);

            var rect = new Rectangle { VerticalAlignment = VerticalAlignment.Stretch, Stroke = Brushes.Black, Width = 1 };
            Grid.SetColumn(rect, 1);
            Grid.SetRowSpan(rect, 2);
            grd1.Children.Add(rect);

            pnlProdPlan.Children.Add(grd1);

            mDockPanel = new DockPanel();
            // Placed at the bottom with a negative top margin and raised z-order, so it overlaps
            // the drawing above it.
            mCurrentLine = new TextBlock
            {
                Foreground = new SolidColorBrush(Color.FromArgb(255, 0, 80, 0)),
                FontFamily = UILib.BigFont,
                HorizontalAlignment = HorizontalAlignment.Left,
                FontSize = UILib.Size19,
                Margin = new Thickness(3, -35, 0, 0)
            };

            mDockPanel.Children.Add(mCurrentLine);
            DockPanel.SetDock(mCurrentLine, Dock.Bottom);
            Panel.SetZIndex(mCurrentLine, 1);

            mAxisPanel = Settings.GetAxisPanel(true);
            
            if (Lib.IsLORMETORTheme)
                mAxisPanel.Background = UILib.MacInfoTabBgrd;
            
            mDockPanel.Children.Add(mAxisPanel);

            DockPanel.SetDock(mAxisPanel, Dock.Bottom);

            mPanZoomCtrl = new PanAndZoomCtrl(true)
            {
                HorizontalAlignment = HorizontalAlignment.Right
            };
            
            if (Lib.IsLORMETORTheme)
                mPanZoomCtrl.Background = UILib.MacInfoTabBgrd;
            
            mDockPanel.Children.Add(mPanZoomCtrl);
            DockPanel.SetDock(mPanZoomCtrl, Dock.Right);

            if (bPP)
            {
                // In plan mode the shown program is the first entry of the first Active plan; no
                // Active plan or no loaded NC code leaves the page with no program.
                var activePlan = UILib.ProductionPlans.FirstOrDefault(x => x.State == ProductionPlan.EState.Active);
                if (activePlan == null)
                    NCCode = null!;
                else
                    NCCode = Settings.ProductionPlanNCCodes.FirstOrDefault(x => x.Item1 == activePlan.Info[0].Program)?.Item2!;
            }
            else
                NCCode = mNCCode!;

            mNCNull = NCCode == null;
            mNCFilePath = mNCNull ? "" : NCCode.FilePath;
            mPanel.NCCode = NCCode;
            mSegs = mNCNull ? null! : NCCode.Drawing.Segs;
            mSegCnt = mSegs == null ? 0 : mSegs.Length;

            // Same false-then-true toggle as in HandleEvents, so the drawing is rebuilt for the
            // newly chosen program.
            IsHitTestVisible = false;
            IsHitTestVisible = true;

            miLST = !mNCNull && NCCode.LaserPageInfo.Item3;
            UpdateLaserPage();
            UpdateTitle();

            // Without plan mode the drawing spans both columns because the collapsed plan grid
            // takes no space.
            if (bPP)
                Grid.SetColumn(mDockPanel, 1);            
            else
                Grid.SetColumnSpan(mDockPanel, 2);            

            pnlProdPlan.Children.Add(mDockPanel);
            return pnlProdPlan;
        }

        /// <summary>
        /// Moves the first selected plan by one place. Example: a plan at index 2 moved up gives j
        /// = 1; it is removed from the list at 2, inserted at 1, and swapped with index 1 in
        /// ProductionPlans. Moves past either end are ignored.
        /// </summary>
        private void MoveSelectedPlan(bool iUp = true)
        {
            int i = UILib.ProductionPlans.IndexOf(mSelectedPlans[0]);
            int j = iUp ? i - 1 : i + 1;
            int cnt = mProdList.Items.Count;

            if (j < 0 || j >= cnt)
                return;

            mProdList.Items.RemoveAt(i);
            mProdList.Items.Insert(j, mSelectedPlans[0]);
            (UILib.ProductionPlans[j], UILib.ProductionPlans[i]) = (UILib.ProductionPlans[i], UILib.ProductionPlans[j]);
        }

        /// <summary>
        /// Enables or disables Edit and BlockSearch together.
        /// </summary>
        private void SetBtnState(bool iEnable)
        {
            if (iEnable)
            {
                mToolbar.Enable(ECmd.Edit.ToS(), false);
                mToolbar.Enable(ECmd.BlockSearch.ToS(), false);
                return;
            }

            mToolbar.Disable(ECmd.Edit.ToS(), false);
            mToolbar.Disable(ECmd.BlockSearch.ToS(), false);
        }

        /// <summary>
        /// Enables or disables btnName, passing true to the toolbar, and relabels it when a second
        /// name is given.
        /// </summary>
        private void UpdateBtns(string btnName, bool iEnable, string btnName2 = "")
        {
            if (!iEnable)
                mToolbar.Disable(btnName, true);
            else
                mToolbar.Enable(btnName, true);

            if (string.IsNullOrWhiteSpace(btnName2))
                return;
            mToolbar.UpdateCmd(btnName, btnName2);
        }

        /// <summary>
        /// Example: file "SHEET_PART_0001" shows "SHEET_PART_0.." with the full name as tooltip,
        /// and bounds 1234.567 x 500 show "•  1234.57  x  500  •", with the tooltip stripped of the
        /// bullets and spaces.
        /// </summary>
        private void UpdateTitle()
        {
            if (mNCNull)
            {
                mTxtTitle.Text = "";
                mTxtTitle.ToolTip = "";
                mTxtDimension.Text = "";
                mTxtNozzleType.Text = "";
                return;
            }

            string s = "";
            string str = Path.GetFileNameWithoutExtension(mNCFilePath) ?? "";
            var bnds = NCCode.Drawing.Bound;
            
            // Infinite bounds leave the dimension text empty.
            if (!(float.IsInfinity(bnds.Height) || float.IsInfinity(bnds.Width)))
                s = $"•  {Math.Round(bnds.Width, 2)}  x  {Math.Round(bnds.Height, 2)}  •";
            
            mTxtTitle.Text = str.Length > 12 ? $"{str[..12]}.." : str;
            mTxtTitle.ToolTip = str;
            mTxtDimension.Text = s;
            mTxtDimension.ToolTip = s.Trim(['•', ' ']);
            // LST programs show the nozzle type name with "Point" replaced by "."; others show the
            // laser page's nozzle diameter followed by "mm".
            mTxtNozzleType.Text = miLST ? LTTData?.CuttingHeadData.NozzleType.ToString().Replace("Point", ".") ?? "" : $"{LaserPage?.NozzleDiameter} mm";

            string pgmFile = NCCode.ProgramFile;
            if (string.IsNullOrWhiteSpace(pgmFile))
                return;

            var pgm = CUILib.Settings.PgmSrc.GetFileDetails(pgmFile);
            // A program source total of 0 adds no quantity; otherwise 3 done of 5 shows the m-of-n
            // text and 5 of 5 shows the done text.
            if (pgm.QtyTotal == 0)
                return;

            string pgmQty = pgm.QtyDone == pgm.QtyTotal ? EMsg.QtyDone.X(pgm.QtyTotal) : EMsg.MofN.X(pgm.QtyDone, pgm.QtyTotal);
            mTxtTitle.Text += $" - {pgmQty}";
        }

        /// <summary>
        /// Real machine only, queued on the dispatcher. A PLC hint replaces the G253 message in the
        /// NC pane, and an idle controller or a hint clears the G253 text. PLC message colours 0 to
        /// 4 map to brushes, and other values keep the previous colour.
        /// </summary>
        private void UpdateNCMsgs()
        {
            var machine = Settings.Machine;
            if (machine is SimMachine)
                return;

            Dispatcher.BeginInvoke(() =>
            {
                bool iPLC = !string.IsNullOrWhiteSpace(machine.PLCHintMessage);
                if ((machine.ControllerStatus == EControllerStatus.Idle) || iPLC)
                    machine.G253MsgTxt = "";

                mNCMsgPane.Text = iPLC ? machine.PLCHintMessage : machine.G253MsgTxt;

                if (!string.IsNullOrWhiteSpace(machine.PLCMessage))
                {
                    mPLCMsgPane.Text = machine.PLCMessage;
                    switch (machine.PLCMessageColor)
                    {
                        case 0: mPLCMsgPane.Foreground = Brushes.Orange; break;
                        case 1: mPLCMsgPane.Foreground = Brushes.Blue; break;
                        case 2: mPLCMsgPane.Foreground = UILib.MacSettingsUnitTxt; break;
                        case 3: mPLCMsgPane.Foreground = Brushes.Red; break;
                        case 4: mPLCMsgPane.Foreground = Brushes.DarkSeaGreen; break;
                    }
                    mPLCMsgPane.Tag = machine.PLCMessageAttribute.ToString();
                }
                else
                    mPLCMsgPane.Text = "";
            });
        }

        /// <summary>
        /// Real machine only. Without a program, Start and Stop are enabled in plan mode and
        /// disabled otherwise. When Idle, both are enabled, and the first idle tick after a run
        /// calls OnPgmCompleted once. When Running, they show Continue/Abort if paused and Pause
        /// with Start disabled if not.
        /// </summary>
        private void UpdateStartStopBtns()
        {
            var machine = Settings.Machine;
            if (machine is SimMachine)
                return;

            if (mNCNull)
            {
                if (Settings.IsProductionPlanActive)
                {
                    mToolbar.Enable(ECmd.Start.ToS(), false);
                    mToolbar.Enable(ECmd.Stop.ToS(), false);
                }
                else
                {
                    mToolbar.Disable(ECmd.Start.ToS(), false);
                    mToolbar.Disable(ECmd.Stop.ToS(), false);
                }
                return;
            }

            if (machine.ControllerStatus == EControllerStatus.Idle)
            {
                mToolbar.Enable(ECmd.Start.ToS(), true);
                mToolbar.Enable(ECmd.Stop.ToS(), true);
                if (miPgmStart)
                {
                    if (!miPgmComplete)
                        OnPgmCompleted();
                    miPgmComplete = true;
                    miPgmStart = false;
                }
            }
            else if (machine.ControllerStatus == EControllerStatus.Run)
            {
                if (machine.IsPgmInPausedState)
                {
                    UpdateBtns(ECmd.Start.ToS(), true, ECmd.Continue.ToS());
                    UpdateBtns(ECmd.Stop.ToS(), true, ECmd.Abort.ToS());
                }
                else
                {
                    UpdateBtns(ECmd.Start.ToS(), false, "");
                    UpdateBtns(ECmd.Stop.ToS(), true, ECmd.Pause.ToS());
                    miPgmStart = true;
                    miPgmComplete = false;
                }
            }
        }

        /// <summary>
        /// Rebuilds the selection, derives the current plan entry's state, then sets the plan
        /// toolbar and BlockSearch, and while running makes UILib.PlanInfo follow the loaded
        /// program.
        /// </summary>
        private void UpdateProdPlanBtns()
        {
            // Edit is always disabled in plan mode.
            mToolbar.Disable(ECmd.Edit.ToS(), false);
            mSelectedPlans.Clear();
            for (int i = 0; i < mProdList.Items.Count; i++)
            {
                var plan = mProdList.Items[i] as ProductionPlan;
                if (plan!.IsSelected)
                    mSelectedPlans.Add(plan);
            }

            var machine = Settings.Machine;
            bool b = machine.IsProgramRunning;
            var planInfo = UILib.PlanInfo;
            if (planInfo != null)
            {
                // Priority is paused, then processing, then completed when Actual equals Target,
                // then pending.
                if (machine.IsPgmInPausedState)
                    planInfo.State = EState.Paused;
                else if (b)
                    planInfo.State = EState.Processing;
                else if (planInfo.Actual == planInfo.Target)
                    planInfo.State = EState.Completed;
                else
                    planInfo.State = EState.Pending;
            }

            int cnt = mSelectedPlans.Count;
            // Up and down need exactly one selection; delete needs at least one.
            if (cnt == 0 || cnt > 1)
                mProdCmds.ForEach(x => mProdPlanBar.Disable(x));
            else
                mProdCmds.ForEach(x => mProdPlanBar.Enable(x));

            if (cnt == 0)
                mProdPlanBar.Disable(ECmd.Cancel);
            else
                mProdPlanBar.Enable(ECmd.Cancel);

            var plans = UILib.ProductionPlans;
            
            if (cnt == 1)
            {
                int i = plans.IndexOf(mSelectedPlans[0]);

                if (i == 0)
                    mProdPlanBar.Disable(mProdCmds[0]);

                if (i == plans.Count - 1)
                    mProdPlanBar.Disable(mProdCmds[1]);
            }

            var activePlan = UILib.ProductionPlans.FirstOrDefault(x => x.State == ProductionPlan.EState.Active);
            string prg = machine.GetLoadedProgram(false);
            string prg1 = Path.GetFileNameWithoutExtension(prg);
            bool b2 = activePlan != null && !b;

            // Block search is allowed only when a plan is active, nothing runs, and the current
            // plan entry is the loaded program.
            if (b2)
            {
                if (planInfo?.Program == prg1)
                    mToolbar.Enable(ECmd.BlockSearch.ToS(), false);
                else
                    mToolbar.Disable(ECmd.BlockSearch.ToS(), false);
            }
            else
            {
                mToolbar.Disable(ECmd.BlockSearch.ToS(), false);
            }

            if (!b)
                return;
            
            // While running, PlanInfo switches to the active plan's entry whose program equals the
            // loaded program name; if it already points to that program it is left alone.
            if (b2 && !string.IsNullOrWhiteSpace(prg))
            {
                foreach (var info in activePlan!.Info)
                {
                    if (info.Program == prg1)
                    {
                        if (planInfo == null)
                            UILib.PlanInfo = info;
                        else
                        {
                            if (planInfo.Program == info.Program)
                                break;

                            UILib.PlanInfo = info;
                        }
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Moves the drawing's laser head marker to the machine's current X and Y.
        /// </summary>
        private void UpdateLaserHeadPos()
        {
            if (NCDwgEditor == null)
                return;
            
            var machine = Settings.Machine;
            var pos = machine.GetCurrentPosition();
            double curPosX = pos.X;
            double curPosY = pos.Y;
            NCDwgEditor.SetLaserPos(new Point2(curPosX, curPosY));
        }

        /// <summary>
        /// Finds laser settings for the program. With LST data it matches the LTT whose name before
        /// the first ':' equals the page info. Otherwise the page info must split on '_' into
        /// exactly six fields: material, thickness, gas, treatment, film and nozzle diameter.
        /// </summary>
        private void UpdateLaserPage()
        {
            if (mNCNull)
                return;

            try
            {
                var pageInfo = NCCode.LaserPageInfo.Item2;
                if (pageInfo == null)
                    return;

                if (miLST)
                {
                    var db = Settings.LaserDBData;
                    db.FilterLTTs();
                    var ltt = db.LTTDatum.FirstOrDefault(x => x.Name.Split(":")[0] == pageInfo);
                    if (ltt != null)
                    {
                        LTTData = ltt;
                        mPanel.LTTData = LTTData;
                        Lib.DBPageId = ltt.General.LDMId;
                    }
                }
                else
                {
                    var data = pageInfo.Split('_');
                    if (data.Length != 6)
                        return;

                    string mat = data[0].ToLower();
                    string str = data[1];
                    // The thickness field loses its last two characters before it is parsed with
                    // invariant culture, so "12.5ab" becomes 12.5.
                    float thickness = float.Parse(str[..(str.Length - 2)], System.Globalization.CultureInfo.InvariantCulture);
                    EGasTypes gt = (EGasTypes)Enum.Parse(typeof(EGasTypes), data[2], true);
                    ETreatment tm = (ETreatment)Enum.Parse(typeof(ETreatment), data[3], true);
                    EFilm film = (EFilm)Enum.Parse(typeof(EFilm), data[4], true);
                    string str1 = data[5];
                    // The diameter is matched as it is or with ".0" removed, so a field giving
                    // "2.0" also matches a page diameter of "2".
                    string dia = str1[..(str1.Length - 2)].ToLower();
                    LaserPage = Settings.LaserBook.Pages.FirstOrDefault(a =>
                        a.Material.ToLower() == mat && a.Thickness.EQ(thickness) && a.GasType == gt &&
                        a.SurfaceTreatment == tm && a.Film == film &&
                        (a.NozzleDiameter.ToLower() == dia || a.NozzleDiameter.ToLower() == dia.Replace(".0", "")));

                    mPanel.LaserPage = LaserPage;
                    Lib.DBPageId = LaserPage.Id;
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Real machine only. It reads the NC and logic block numbers and shows the program line
        /// whose LineInfo entry has the same NC block and the logic block plus one. Example: block
        /// 40 and logic block 3 match the entry (40, 4).
        /// </summary>
        private void UpdateLine()
        {
            var machine = Settings.Machine;
            if (machine is SimMachine || mCurrentLine == null)
                return;

            if (mNCNull || NCCode.LineInfo == null)
                return;

            double blockNum = machine.ReadPField((ushort)ESysPF.W_NC_BLOCK_NO);
            double logicBlockNum = machine.ReadPField((ushort)ESysPF.W_LOGIC_BLOCK_NO);
            int i = NCCode.LineInfo.IndexOf(a => a.Item1 == blockNum && a.Item2 == logicBlockNum + 1);
            mCurrentLine.Text = i > 0 && i < NCCode.Lines.Length ? NCCode.Lines[i] : "";
        }
        
        #endregion
    }
}

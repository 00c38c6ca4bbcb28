/*
 * Provides a full-screen WPF editor for a nesting layout, with a tab for each selection mode, a
 * command toolbar, Cancel/Done buttons and a status line around a shared drawing panel. SetContent
 * builds the UI, creates a LayoutEditor on the layout and registers MEditor_Mouse2D for 2D mouse
 * events. Changing tabs sets mCurrentMode, and SetCmds maps that mode to the command array shown
 * on the toolbar. A toolbar click looks up its command by index and passes it to ExecuteCmd, which
 * acts on Sys.Selection or opens popups whose clicks come back through ExecuteCmd. Mode state
 * (mTooling, mMoveAppMode, mAdorners, mGlob) is shared between the mouse handler and the commands,
 * and OnClosed undoes the hookups made during construction.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;

using CAMLib;

using CUILib;

using Flux.API;

using Point = System.Windows.Point;
using WF = System.Windows.Forms;

namespace Vulcan;

/// <summary>
/// Holds the layout and the editor bound to it, plus per-mode UI state. After closing, callers can
/// read FileSaved to learn whether Done was pressed on a changed layout.
/// </summary>
internal class LayoutEditpage : Window
{
    /// <summary>
    /// lyt is stored before SetContent runs because SetContent reads its bound, filename and
    /// HasCommonlinedParts and builds the LayoutEditor on it.
    /// </summary>
    public LayoutEditpage(Flux.API.Layout lyt, bool iJob)
    {
        mLayout = lyt;
        // Part-mode toolbar commands; the first slot is Edit (back to the job settings) when opened
        // for a job and the layout settings otherwise, and the rest are shared by both.
        mPartCmds = [ iJob ? ECmd.Edit : ECmd.PartSettings, ECmd.MoveInsert, ECmd.RotateInsert, ECmd.PartStepSize,
            ECmd.Toggle, ECmd.Delete, ECmd.Renest, ECmd.PartSettings, ECmd.LaserDB];
        Left = Top = 0; // bcos the window has no width or height and MacToolbars dance around
        Background = UILib.MacInfoTabBgrd;
        Foreground = UILib.MacSettingsOuterTxt;
        Style = (ResUtils.GetResource("VulcanDialog") as Style);
        SetContent();
        // Every key pressed in this window is passed to OnPreviewKeyDown, which forwards an Escape
        // to the main window.
        PreviewKeyDown += OnPreviewKeyDown;
    }
    protected override void OnClosed(EventArgs e)
    {
        base.OnClosed(e);
        // Removes the MEditor_Mouse2D callback registered in SetContent, so the editor stops
        // calling into this window once it is closed.
        UnRegisterMouseHandler();
        // Pairs with the Plugin call made in SetContent.
        mEditor.Unplug();
        PreviewKeyDown -= OnPreviewKeyDown;
        mContent.PreviewMouseDown -= OnPreviewMouseDown;
        mToolbar.Click -= OnToolbarClick;
        mTabCtrl.SelectionChanged -= OnTabCtrlSelectionChanged;
    }

    #region							 Private Methods
    /// <summary>
    /// Leaves approach-move mode. The first tooling slot goes from Back back to MoveApproach, the
    /// prompt is cleared, any picked tooling is forgotten, and the ApproachVM adorner is removed.
    /// </summary>
    void CancelAppMode()
    {
        mToolingCmds[0] = ECmd.MoveApproach;
        SetCmds();
        mStatus.Text = "";
        mMoveAppMode = false;
        mTooling = null;
        ClearAdorners();
    }
    /// <summary>
    /// Removes every view model this window added to the editor (SliceLineVM or ApproachVM), then
    /// empties the list so none of them is removed twice.
    /// </summary>
    void ClearAdorners()
    {
        foreach (IVModel ad in mAdorners)
            mEditor.RemoveVM(ad);
        mAdorners.Clear();
    }
    /// <summary>
    /// mGlob is reset to null so that the next tooling click in MEditor_Mouse2D, which tests for
    /// null, opens a fresh Glob.
    /// </summary>
    void CloseGlob()
    {
        if (mGlob != null)
        {
            mGlob.Close();
            mGlob = null;
        }
    }
    /// <summary>
    /// Expects Owner to have been set by whoever opened the window. The owner is activated before
    /// Close so that focus returns to it.
    /// </summary>
    void CloseWin()
    {
        Owner.Activate();
        Close();
    }
    /// <summary>
    /// Single dispatcher for toolbar commands and for commands from the popups. pos is the screen
    /// position of the clicked button and is used to place any dialog that opens next to it.
    /// </summary>
    void ExecuteCmd(ECmd c, Point pos)
    {
        switch (c)
        {
            case ECmd.LaserDB:
            {
                ConfigureLaserDB lsrWin = new ConfigureLaserDB(mLayout)
                {
                    Owner = CUILib.Settings.WindowOwner
                };
                lsrWin.ShowDialog();
                // Uses |= so that a change made in any opening of the laser database dialog is
                // kept. OnOKCancelClick then offers to save even when Layout.Modified is false.
                miLaserDBDirty |= lsrWin.IsDirty;
                break;
            }
            case ECmd.Edit:
                // Job only: the layout goes to its file, which HomePage hands back to JobSettings
                // (UpdateJobLayout) when this window closes.
                mEditor.Layout.Save();
                CloseWin();
                break;
            // These two are only for JobLayout. LayoutFactory doesn't have these commands
            case ECmd.Back:
                // Back sits in slot 0 of mToolingCmds only while approach-move mode is active, so
                // this click leaves that mode.
                CancelAppMode();
                break;
            case ECmd.AddPart:
                // Lets the user pick several DXF files from DXFProgramsPath and adds them all to
                // the layout in one AddParts call. Cancelling the dialog changes nothing.
                FileOpenDlg fileDlg = new FileOpenDlg("", Lib.DXFProgramsPath, "*.dxf", false)
                {
                    MultiSelect = true
                };
                if (fileDlg.ShowDialog() == true)
                    mEditor.Layout.AddParts([.. fileDlg.SelectedFiles]);
                break;

            case ECmd.AddMicroJoint:
                case ECmd.ReduceMicroJoint:
                case ECmd.EnsureMicroJoint:
                    // Only selected contours whose entity is an E2Pline are changed; other
                    // selected contours are skipped.
                    List<TContour> selected = GetCurrentSelection<TContour>();
                    foreach (TContour TCtr in selected)
                    {
                        if (TCtr.Ent is not E2Pline pl)
                            continue;
                        IStepCollection t = TCtr.Insert.Tech;
                        // any button but the Ensure button
                        if ((c != ECmd.EnsureMicroJoint) || !t.HasWirejoints(pl))
                        {
                            // The second argument is true only for Reduce, so Add and Ensure go
                            // through the same increase path. CutSteps is then reloaded from the
                            // technology so the contour holds the updated steps.
                            t.IncreaseWirejoints(pl, c == ECmd.ReduceMicroJoint);
                            TCtr.CutSteps = t.GetAllStepsOf(pl);
                        }
                    }
                    Sys.Selection = selected; // force update
                    break;
                // Pressing the highlight button selects every wirejointed step in
                // OnWireJointDlgToolBarPressed. The click that ends the press clears that
                // selection, so the highlight lasts from press to click.
                case ECmd.HighlightMicroJoint:
                    Sys.Selection = null;
                    break;
            case ECmd.ContourSettings:
                CutCAMSettings laserSettings = mEditor.Layout.SettingsCAM;
                // Opens non-modally at the button, bound to the layout's CAM settings, and stays
                // on top of the editor.
                LayoutSettingsDlg contourDlg = new LayoutSettingsDlg(laserSettings)
                {
                    Owner = CUILib.Settings.WindowOwner,
                    Left = pos.X,
                    Top = pos.Y,
                    Topmost = true
                };
                // Each entry pairs a label message with a property path on the bound settings
                // object.
                contourDlg.Settings = [new(EMsg.ContourMicrojointWidth, "WirejointWidth"),
                    // Scrap Cutting
                    new(EMsg.ScrapCutGridSize, "Laser.ScrapGridSize"),
                    new(EMsg.ScrapCutAppLength, "Laser.ScrapGridAppLength")];
                contourDlg.Show();
                break;
            case ECmd.CreateScrapCut:
                case ECmd.DeleteScrapCut:
                    // Each selected E2Pline contour is marked as scrap or unmarked on its insert's
                    // technology. Unlike the micro-joint commands, the selection is not reassigned
                    // afterwards.
                    List<TContour> selected1 = GetCurrentSelection<TContour>();
                    foreach (TContour TCtr in selected1)
                    {
                        if (TCtr.Ent is not E2Pline pl)
                            continue;
                        IStepCollection t = TCtr.Insert.Tech;
                        if (c == ECmd.CreateScrapCut)
                            t.Scrap(pl);
                        else t.Unscrap(pl);
                    }
                    break;
            case ECmd.Delete:
                // Nothing happens unless something is selected and the user confirms. The
                // selection is cleared afterwards because the removed inserts are gone.
                if ((Sys.Selection != null) && PromptBox.AskYesNo(EMsg.ConfirmDeletePart.X()))
                {
                    List<LayInsert> selected2 = GetCurrentSelection<LayInsert>();
                    foreach (LayInsert ins in selected2)
                        ins.Remove();
                    Sys.Selection = null;
                }
                break;
            case ECmd.DeleteSliceLine:
                List<SliceLine> selection = GetCurrentSelection<SliceLine>();
                // An empty selection gives a warning and returns early. Otherwise only the first
                // selected slice line is deleted.
                if (selection == null || selection.Count == 0)
                {
                    PromptBox.Alert(EMsg.SliceCutNoSelectedToDelete.X(), null, false, PromptBox.EType.Warning);
                    return;
                }
                selection[0].Delete();
                Sys.Selection = null;
                // Removes the SliceLineVM that RecomputeAdorners added for the deleted line.
                ClearAdorners();
                break;
            case ECmd.MoveApproach:
                // Enters approach-move mode. Slot 0 becomes Back so the same button cancels the
                // mode, and the status line prompts the user. Later clicks in the Tooling tab go
                // to the approach branch of MEditor_Mouse2D.
                Sys.Selection = null;
                mToolingCmds[0] = ECmd.Back;
                SetCmds();
                mStatus.Text = EMsg.SelectApproach.X();
                mMoveAppMode = true;
                break;
                case ECmd.MoveInsert:
                case ECmd.RotateInsert:
                    // Move and Rotate share one dialog with four subcommands, starting from the
                    // step size stored for that kind. Its clicks are handled by OnToolBarClicked.
                    bool iMove = c == ECmd.MoveInsert;
                    ECmd[] cmds = iMove ?
                        [ECmd.MoveInsertLeft, ECmd.MoveInsertRight, ECmd.MoveInsertUp, ECmd.MoveInsertDown] :
                        [ECmd.Rotate90CW, ECmd.Rotate90CCW, ECmd.RotateCW, ECmd.RotateCCW];
                    EStepSize step = iMove ? MoveStepSize : RotStepSize;
                    mDlg = new MovRotInsertDlg(cmds, step)
                    {
                        Topmost = true
                    };
                    mDlg.Loaded += (s,t) => {
                            // Places the dialog's right edge at the button; 10 pixels are added
                            // when the single-border option is active.
                            mDlg.Left = pos.X - mDlg.ActualWidth + (Experimental.IsSingleBorderActive ? 10 : 0);
                            mDlg.Top = pos.Y;
                        };
                    mDlg.Closed += (s, t) => mDlg.OnToolBarClicked -= OnToolBarClicked;
                    mDlg.OnToolBarClicked += OnToolBarClicked;
                    mDlg.Show();
                    // On closing, the step size chosen in the dialog is saved to MoveStepSize or
                    // RotStepSize, so the next dialog of that kind opens with it. iMove is
                    // captured from the opening call.
                    mDlg.Closing += (s,e) => {
                        EStepSize th = mDlg.StepSize;
                        if (iMove) MoveStepSize = th;
                        else RotStepSize = th;
                    };
                    break;
                case ECmd.MoveRight:
                case ECmd.MoveUp:
                    // Up and Right move by +SliceLineStepSize, and Left and Down by the negative
                    // (10 gives +10 or −10). A refused move is stored in mMoveSliceLineErr for
                    // OnSlicelineDlgToolBarClicked to report.
                    mMoveSliceLineErr = !mLayout.MoveSliceLine(mSliceLine, SliceLineStepSize);
                    break;
                case ECmd.MoveLeft:
                case ECmd.MoveDown:
                    mMoveSliceLineErr = !mLayout.MoveSliceLine(mSliceLine, -SliceLineStepSize);
                    break;
                case ECmd.MoveSliceLine:
                    selection = GetCurrentSelection<SliceLine>();
                    if (selection == null || selection.Count == 0)
                    {
                        PromptBox.Alert(EMsg.SliceCutNoSelectedToMove.X(), null, false, PromptBox.EType.Warning);
                        return;
                    }
                    // Only the first selected slice line is used. It stays in mSliceLine for the
                    // Move cases above while the popup is open.
                    mSliceLine = selection[0];
                    // A line at angle 0 gets Up/Down buttons, and any other angle gets Left/Right.
                    // mSliceCmds keeps the same order as the popup labels, so a button index maps
                    // straight back to its command.
                    mSliceCmds = mSliceLine.Angle == 0 ? [ECmd.MoveUp, ECmd.MoveDown] : [ECmd.MoveLeft, ECmd.MoveRight];
                            // The popup also shows a step-size field bound by name to the static
                            // SliceLineStepSize, so that value is edited in place and kept for the
                            // rest of the session.
                            mSlicelineDlg = new PopupDialog(from a in mSliceCmds select a.ToS(), this,
                                [new(ECmd.StepSize.X(), nameof(SliceLineStepSize))])
                            {
                                Owner = this,
                                Topmost = true
                            };
                            mSlicelineDlg.Loaded += (s,t) => {
                    mSlicelineDlg.Left = pos.X - mSlicelineDlg.ActualWidth;
                    mSlicelineDlg.Top = pos.Y;
                };
                    mSlicelineDlg.Closed += (s, t) => mSlicelineDlg.OnToolBarClicked -= OnSlicelineDlgToolBarClicked;
                    mSlicelineDlg.OnToolBarClicked += OnSlicelineDlgToolBarClicked;
                    // Reset so that an error left over from an earlier popup is not reported
                    // again.
                    mMoveSliceLineErr = false;
                    mSlicelineDlg.Show();
                    break;

                case ECmd.PartSettings:
                    // layout
                    PartSettings ncSettings = new PartSettings(mLayout)
                    {
                        Owner = this,
                        Left = pos.X,
                        Top = pos.Y,
                        Topmost = true
                    };
                    ncSettings.Show();
                    break;
                case ECmd.PartStepSize:
                    ConfigureStepSizeDlg confDlg = new ConfigureStepSizeDlg()
                    {
                        Owner = CUILib.Settings.WindowOwner
                    };
                    confDlg.ShowDialog();
                    break;
                case ECmd.Renest:
                    Sys.Selection = null;
                    // Renest runs synchronously on the UI thread. The wait cursor and toast cover
                    // the whole call, and the selection is cleared before the inserts are
                    // renested.
                    WF.Cursor.Current = WF.Cursors.WaitCursor;
                    Toast.Show(EMsg.NestingInProgress.X());
                    mEditor.Layout.Renest();
                    Toast.Kill();
                    WF.Cursor.Current = WF.Cursors.Default;
                    PromptBox.Alert(EMsg.NestingDone.X(), null, false, PromptBox.EType.Normal);
                    break;
                case ECmd.ScrapCut:
                    // Labels follow the order of mScrapCutCmds, which OnScrapCutDlgToolBarClicked
                    // uses to turn an index back into a command.
                    mScrapCutDlg = new PopupDialog([..mScrapCutCmds.Select(a => a.ToS())])
                    {
                        Owner = this,
                        Topmost = true
                    };
                    mScrapCutDlg.Loaded += (s,t) => {
                        mScrapCutDlg.Left = pos.X - mScrapCutDlg.ActualWidth;
                        mScrapCutDlg.Top = pos.Y;
                    };
                    mScrapCutDlg.Closed += (s, t) => mScrapCutDlg.OnToolBarClicked -= OnScrapCutDlgToolBarClicked;
                    mScrapCutDlg.OnToolBarClicked += OnScrapCutDlgToolBarClicked;
                    mScrapCutDlg.Show();
                    break;
                case ECmd.Toggle:
                    // Inverts the selection: all inserts that are not selected become the
                    // selection. For example, 5 inserts with 2 selected leave the other 3
                    // selected.
                    Sys.Selection = mLayout.Inserts.Where(x=>!x.IsSelected).ToList();
                    break;
            case ECmd.SkeletonCutSettings:
                SkeletonSettings skSettings = mEditor.Layout.Settings.Skeleton;
                // Bound to the layout's skeleton settings; entries with a null path carry only a
                // label.
                LayoutSettingsDlg lytSettingsDlg = new LayoutSettingsDlg(skSettings)
                {
                    Owner = this,
                    Left = pos.X,
                    Top = pos.Y,
                    Topmost = true
                };
                lytSettingsDlg.Settings = [
                        // skeleton settings
                        new(EMsg.SheetCuttingRules, null),
                        new(EMsg.CreateSheetCut, "SliceSheet"),
                        new(EMsg.XSpacing, "SliceSheetXSpacing"),
                        new(EMsg.YSpacing, "SliceSheetYSpacing"),
                        new(EMsg.CreateRemainderSheet, "CreateRemnantSheet"),
                        new(EMsg.MinRemSheetWidth, "MinRemnantSheetWidth"),
                        new(EMsg.FinalXCutOffset, "FinalCutXOffset"),
                        new(EMsg.ProcessSheetCutAfterAllParts, "SliceAtEnd"),
                        new(EMsg.MarkRemainderSheet, "MarkRemainderSheet"),
                        // slice cut settings
                        new(EMsg.SheetCutParams, null),
                        new(EMsg.SheetEdgeMicroJointGap, "SliceJointGapSheet"),
                        new(EMsg.PartEdgeMicroGap, "SliceJointGapPart"),
                        new(EMsg.PartEdgePierceDistance, "SlicePierceDistFromPart"),
                        new(EMsg.SheetEdgeMeasuringDistance, "SliceMeasureDist"),
                        new(EMsg.SheetEdgeOverTravel, "SliceOvertravel")
                    ];
                lytSettingsDlg.Show();
                // Show does not block, so the adorners and commands are refreshed at once, using
                // the slice cut under the current mouse position.
                RecomputeAdorners();
                SetCmds();
                break;
                case ECmd.MicroJoint:
                    // The first three wirejoint commands become plain labels, and the highlight
                    // command is added last with a "!" prefix. The label order still matches
                    // mWirejointCmds, so indices map back directly.
                    List<string> mjCmds = [.. mWirejointCmds.SkipLast(1).Select(a => a.ToS())];
                    mjCmds.Add("!" + ECmd.HighlightMicroJoint.ToS());
                    mWireJointDlg = new PopupDialog(mjCmds)
                    {
                        Owner = this,
                        Topmost = true
                    };
                    mWireJointDlg.Loaded += (s,t) => {
                        mWireJointDlg.Left = pos.X - mWireJointDlg.ActualWidth;
                        mWireJointDlg.Top = pos.Y;
                    };
                    mWireJointDlg.Closed += (s, t) => {
                        mWireJointDlg.OnToolBarPressed -= OnWireJointDlgToolBarPressed;
                        mWireJointDlg.OnToolBarClicked -= OnWireJointDlgToolBarClicked;
                    };
                    // Both events are wired: press starts the highlight and click runs the
                    // command, including the highlight clear in ExecuteCmd.
                    mWireJointDlg.OnToolBarPressed += OnWireJointDlgToolBarPressed;
                    mWireJointDlg.OnToolBarClicked += OnWireJointDlgToolBarClicked;
                    mWireJointDlg.Show();
                    break;
                case ECmd.ImportPosition:
                case ECmd.FlipDirection:
                case ECmd.LaserPageSettings:
                case ECmd.EditTooling:
                // These commands, and any not listed, do nothing in this window.
                case ECmd.SaveMK:
                default: break;
        }
    }
    void OnWireJointDlgToolBarClicked(int i)
    {
        // i is a label index in the micro-joint popup, which follows mWirejointCmds order.
        ECmd cmd = mWirejointCmds[i];
        ExecuteCmd(cmd, mWireJointDlg.ToolbarPosition);
    }

    /// <summary>
    /// Only the highlight button reacts to a press. It selects every wirejointed cut step of every
    /// insert, and if there are none it warns and leaves the selection as it was.
    /// </summary>
    void OnWireJointDlgToolBarPressed(int i)
    {
        if (mWirejointCmds[i] != ECmd.HighlightMicroJoint)
            return;
        List<CutStep> cSel = [];
        foreach (LayInsert ins in mEditor.Layout.Inserts)
        {
            var allSteps = ins.Tech.AllSteps;
            foreach (CutStep c in allSteps)
            {
                if (c.IsWirejointed)
                    cSel.Add(c);
            }
        }
        if (cSel.Count == 0)
        {
            PromptBox.Alert(EMsg.NoMicrojoint.X(), this, false, PromptBox.EType.Warning);
            return;
        }
        Sys.Selection = cSel;
    }

    void OnScrapCutDlgToolBarClicked(int i)
    {
        // Maps the popup index through mScrapCutCmds and reuses ExecuteCmd, with the popup's
        // button position as the anchor.
        ECmd cmd = mScrapCutCmds[i];
        ExecuteCmd(cmd, mScrapCutDlg.ToolbarPosition);
    }
    void OnSlicelineDlgToolBarClicked(int i)
    {
        // mSliceCmds is the pair chosen when the popup opened, matching its labels.
        ECmd cmd = mSliceCmds[i];
        ExecuteCmd(cmd, mSlicelineDlg.ToolbarPosition);
        // Show does not block, so a refused move is reported here, after each move.
        if (mMoveSliceLineErr)
            PromptBox.Alert(EMsg.MoveSliceLineErr.X(), null, false, PromptBox.EType.Warning);
    }
    /// <summary>
    /// Reads the step size from the open dialog, not from MoveStepSize or RotStepSize. Moves use
    /// d[s], and rotations read the value three places further on; for s = 1 that is d[1] for a
    /// move and d[4] for a rotation.
    /// </summary>
    void OnToolBarClicked(ECmd a)
    {
        double[] d = Settings.StepSizes;
        EStepSize s = mDlg.StepSize;
        switch (a)
        {
            case ECmd.MoveInsertLeft:
                // +Y is up and +X is right, so each direction applies the table value with the
                // matching sign.
                Move(new (-d[(int)s], 0));
                break;
            case ECmd.MoveInsertRight:
                Move(new (d[(int)s], 0));
                break;
            case ECmd.MoveInsertUp:
                Move(new (0, d[(int)s]));
                break;
            case ECmd.MoveInsertDown:
                Move(new (0, -d[(int)s]));
                break;
            case ECmd.Rotate90CW:
                // Clockwise rotations use negative angles, so Rotate90CW turns by −90 degrees.
                Rotate(-90);
                break;
            case ECmd.Rotate90CCW:
                Rotate(90);
                break;
            case ECmd.RotateCW:
                Rotate(-d[(int) s + 3]);
                break;
            case ECmd.RotateCCW:
                Rotate(d[(int) s + 3]);
                break;
            default: break;
        }
    }
    void OnPreviewKeyDown(object sender, KeyEventArgs e)
    {
        // the current window consumes the event making RoutedCommands get confused
        // between which window to apply the scope of the y/n dialog on
        Window w = Application.Current.MainWindow;
        // Whatever key was pressed, a synthetic Escape PreviewKeyDown with this window as its
        // source is raised on the application's main window; e itself is not marked handled.
        KeyEventArgs k = new KeyEventArgs(
            Keyboard.PrimaryDevice,
            PresentationSource.FromVisual(this), 0, Key.Escape)
        {
            RoutedEvent = Keyboard.PreviewKeyDownEvent
        };
        w.RaiseEvent(k);
    }
    /// <summary>
    /// Always clears the old adorners first. It then selects the slice line under the mouse and
    /// adorns it with a SliceLineVM, and refreshes the toolbar.
    /// </summary>
    void RecomputeAdorners()
    {
        ClearAdorners();
        SliceCut? sc = mEditor.GetLayoutToolingAt(mEditor.MousePos2D) as SliceCut;
        // Nothing is selected when no slice cut is under the mouse or when the line is the final
        // cut.
        if (sc == null || (sc != null && sc.Line.FinalCut))
            Sys.Selection = null;
        else
        {
            Sys.Selection = sc.Line;
            SliceLineVM vm = new SliceLineVM(sc.Line);
            mAdorners.Add(vm);
            mEditor.AddVM(vm);
        }
        SetCmds();
    }

    void SetCmds()
    {
        // A mode value of 0 picks the part commands, Tooling, Contour and Skeleton pick their own
        // arrays, and any other mode gets mSequenceCmds.
        mCurrentCmd = mCurrentMode == 0 ? mPartCmds : mCurrentMode == ESelectionMode.Tooling
            ? mToolingCmds : mCurrentMode == ESelectionMode.Contour ? mContourCmds :
            mCurrentMode == ESelectionMode.Skeleton ? mSliceCutCmds : mSequenceCmds;
        // The Toggle command's label is given a "~" prefix; the label order matches mCurrentCmd,
        // which OnToolbarClick indexes.
        mToolbar.Cmds = (from a in mCurrentCmd select a == ECmd.Toggle ? "~" + a.ToS() : a.ToS()).ToArray();
    }
    /// <summary>
    /// A single T becomes a one-item list, and an object[] has each element cast to T. Anything
    /// else, including null, gives an empty list. Each call returns a new list, so callers may
    /// change it and assign it back.
    /// </summary>
    List<T> GetCurrentSelection<T>()
    {
        if (Sys.Selection is T s)
            return [ s ];
        if (Sys.Selection is object[] oArray)
            return (from T a in oArray select (T)a).ToList();
        return new List<T>(); // Sys.Selection is a mess. Can't say *always* a collection/O[]
    }
    /// <summary>
    /// Returns true only for a left-button down that reached the mode switch. It returns false for
    /// other events, and for a null editor.
    /// </summary>
    bool MEditor_Mouse2D(GLEditor.EMouseEvent arg2)
    {
        if (mEditor == null)
            return false;
        Point2 pos = mEditor.MousePos2D;
        // In the mode valued 0, a drag draws a rectangle: preview down sets the start point and
        // adds a RectSelectVM, a move resizes it, and button up selects the inserts under it. A
        // Nil mStartPt means no drag is in progress.
        if (mCurrentMode == 0)
        {
            if (arg2 == GLEditor.EMouseEvent.PreviewLBtnDown)
            {
                mStartPt = pos;
                mEditor.AddVM(mRectVM = new RectSelectVM());
            }
            else if (arg2 == GLEditor.EMouseEvent.LBtnUp)
            {
                if (!mStartPt.IsNil)
                {
                    // An empty rectangle (a click without a drag) or one that covers no insert
                    // leaves the selection to the LBtnDown handling below.
                    if (!mRectVM.Bound.IsEmpty)
                    {
                        var inserts = mEditor.Layout.GetInsertsUnderBound(mRectVM.Bound);
                        if (inserts.Count() > 0)
                            Sys.Selection = inserts.ToList();
                    }
                    mEditor.RemoveVM(mRectVM);
                    mRectVM = null;
                    mStartPt = Point2.Nil;
                }
            }
            else if (arg2 == GLEditor.EMouseEvent.MouseMove)
            {
                if (!mStartPt.IsNil)
                {
                    mRectVM.Bound = new Bound2(mStartPt, pos);
                    mRectVM.Redraw();
                }
            }
        }
        if (arg2 != GLEditor.EMouseEvent.LBtnDown)
            return false;
        switch (mCurrentMode)
        {
            case ESelectionMode.Part:
                // Clicking an insert adds it to the selection or removes it; clicking empty space
                // clears the selection.
                LayInsert? ins = mEditor.GetInsertUnderPt(pos);
                if (ins == null)
                    Sys.Selection = null;
                else
                {
                    List<LayInsert> selection = GetCurrentSelection<LayInsert>();
                    if (selection.Contains(ins))
                        selection.Remove(ins);
                    else
                        selection.Add(ins);
                    Sys.Selection = selection;
                }
                break;
            case ESelectionMode.Tooling:
                // Opens the tooling popup with either a step list and its technology, or corner
                // info. On load it converts the click to pixels and flips above or left if it
                // would leave the window. For example, p.Y = 700, h = 200 and a window height of
                // 800 give 900 > 800, so Top = 500.
                void ShowGlob(List<CutStep>? selected = null, IStepCollection? tech = null, (short, PlineCut)? cornerInfo = null)
                {
                    mGlob = new Glob()
                    {
                        Owner = this,
                        Topmost = true
                    };
                    if (cornerInfo == null)
                    {
                        mGlob.CutSteps = selected;
                        mGlob.Tech = tech;
                    }
                    else mGlob.CornerInfo = cornerInfo;
                    mGlob.Loaded += (s, e) =>
                    {
                        // top and left for ugly MacTooltip
                        Point2 p = Lux.WorldToPixel(pos);
                        double w = mGlob.ActualWidth, h = mGlob.ActualHeight;
                        mGlob.Top = (p.Y + h) > ActualHeight ? (p.Y - h) : p.Y;
                        mGlob.Left = (p.X + w) > ActualWidth ? (p.X - w) : p.X;
                    };
                    mGlob.Show();
                };
                ValueTuple<CutStep, LayInsert>? tooling = mEditor.GetPartTooling(pos);
                // When no part tooling is hit, any open Glob is closed and the selection cleared.
                // A corner hit then shows a corner Glob.
                if (tooling == null)
                {
                    (short i, PlineCut pc)? corner = mEditor.GetCornerTooling(pos);
                    CloseGlob();
                    Sys.Selection = null;
                    if (corner != null)
                        ShowGlob(null, null, corner);
                }
                else
                {
                    (CutStep? c, LayInsert? i) = tooling.Value;
                    // Approach moving takes two clicks. The first picks a TraceCut's approach
                    // path, and the second, on the same step and insert, sets the new approach
                    // point on the cut's entity.
                    if (mMoveAppMode)
                    {
                        TraceCut tc = c as TraceCut;
                        if (mTooling == null && tc != null)
                        {
                            Matrix2 ms = i.Xfm;
                            Pline pl = tc.AppPline.Clone().Xform(ms);
                            // The hit tolerance is 5 divided by the length the insert matrix gives
                            // a unit X vector. A scale of 1 gives 5, and a scale of 2 gives 2.5.
                            if (pl.Contains(5 / ms.ToMatrix().Transform(new System.Windows.Vector(1, 0)).Length, pos))
                            {
                                mTooling = (c, i);
                                ApproachVM apvm = new ApproachVM(pl)
                                {
                                };
                                mAdorners.Add(apvm);
                                mEditor.AddVM(apvm);
                                mStatus.Text = EMsg.SelectAppTargetPt.X();
                            }
                        }
                        else if (mTooling.Equals((c, i)) && PromptBox.AskYesNo(EMsg.ConfirmMoveApproach.X()))
                        {
                            Pline pl = tc.EntityPline.Pline.Clone().Xform(i.Xfm);
                            Point2 p = pl.GetClosest(pos, out int j);
                            // The closest point gives a segment index j plus that point's position
                            // on the segment. For example, j = 2 and a lie of 0.25 pass 2.25 as
                            // the new approach position.
                            i.Tech.MoveApproach(tc, (j + pl[j].GetLie(p)));
                            mStatus.Text = EMsg.SelectApproach.X();
                            mTooling = null;
                            ClearAdorners();
                        }
                    }
                    else
                    {
                        // different algo from itertest which includes tooling information
                        List<CutStep> selection = GetCurrentSelection<CutStep>();
                        // Clicking a cut step toggles it in the selection. The Glob opens on the
                        // first selected step and closes when none remain; an already open Glob is
                        // left as it is.
                        if (selection.Contains(c))
                            selection.Remove(c);
                        else selection.Add(c);
                        Sys.Selection = selection;
                        if (selection.Count == 0)
                            CloseGlob();
                        else if (mGlob == null)
                            ShowGlob(selection, i.Tech);
                    }
                }
                break;
            case ESelectionMode.Contour:
                // The hit is kept in mTooling, the same field that approach mode uses.
                mTooling = mEditor.GetPartTooling(pos);
                if (mTooling == null)
                    Sys.Selection = null;
                else
                {
                    (CutStep step, LayInsert insert) = mTooling.Value;
                    if (step.Entity is E2Pline pl)
                    {
                        LayInsert curIns = insert;
                        // A contour is built for the clicked pline in the clicked insert and then
                        // in every insert. Another insert's contour is added only if no contour
                        // already collected has all of its steps among that contour's steps, so
                        // the clicked insert is not added twice.
                        TContour curCtr = new TContour(pl, curIns);
                        IEnumerable<CutStep> steps = curCtr.CutSteps;
                        List<TContour> ctrs = [curCtr];
                        // a valid contour has at least 1 wirejointed step.
                        foreach (LayInsert j in mLayout.Inserts)
                        {
                            TContour ctr = new TContour(pl, j);
                            var csteps = ctr.CutSteps;
                            if (csteps.Count() > 0 && !ctrs.Any(a => a.CutSteps.Except(csteps).Count() == 0))
                                ctrs.Add(ctr);
                        }
                        List<TContour> selection = GetCurrentSelection<TContour>();
                        // If the clicked pline already had selected contours, they are all
                        // removed, which deselects it; otherwise the whole group of contours is
                        // added.
                        int nSelected = selection.RemoveAll(a => a.Ent.Equals(pl));
                        if (nSelected == 0)
                            selection.AddRange(ctrs);
                        Sys.Selection = selection;
                    }
                }
                break;
            case ESelectionMode.Skeleton:
                // Selects the slice line under the mouse, if any, and adorns it.
                RecomputeAdorners();
                break;
            default:
                break;
        }
        return true;
    }
    void Move(Vector2 shift)
    {
        // Each selected insert is shifted by the same vector.
        List<LayInsert> selection = GetCurrentSelection<LayInsert>();
        foreach (LayInsert ins in selection)
            ins.Translate(shift);
    }
    void RegisterMouseHandler() => mEditor.RegisterMouseHandler(MEditor_Mouse2D);
    void Rotate(double angle)
    {
        // Each insert turns about the midpoint of its own bound. The angle is in degrees and
        // converted to radians, so 90 becomes π/2.
        List<LayInsert> selection = GetCurrentSelection<LayInsert>();
        foreach (LayInsert ins in selection)
            ins.RotateAbout(ins.GetBound().MidPoint(), angle.D2R());
    }
    void SetContent()
    {
        Size screenSize = Settings.ScreenSize;
        // Sized to the screen size from Settings, so the window covers the whole screen.
        mContent = new DockPanel()
        {
            Width = screenSize.Width,
            Height = screenSize.Height
        };
        Content = mContent;
        mContent.PreviewMouseDown += OnPreviewMouseDown;
        // title, status, left toolbar
        Bound2 b = mLayout.Bound;
        // Gives "Edit • name • width x height" with sizes rounded to 2 decimals; for example,
        // 1250.456 shows as 1250.46.
        string name = $"{ECmd.Edit.X()}  •  {Path.GetFileNameWithoutExtension(mLayout.Filename)} • {Math.Round(b.Width, 2)}  x  {Math.Round(b.Height, 2)}";
        TextBlock title = new TextBlock()
        {
            Text = name,
            FontFamily = UILib.BigFont,
            FontSize = UILib.Size24,
            Margin = new Thickness(10, 5, 0, 0),
            Foreground = UILib.TextBrush
        };
        mContent.Children.Add(title);
        DockPanel leftDockPanel = new DockPanel()
        {
            LastChildFill = false
        };
        mToolbar = new VerticalToolbar()
        {
            VerticalAlignment = VerticalAlignment.Top,
            Width = 80,
            Margin = new (0, 15, 0, 0)
        };
        leftDockPanel.Children.Add(mToolbar);
        DockPanel.SetDock(mToolbar, Dock.Top);
        // The order Cancel, Done is what OnOKCancelClick indexes into.
        mCmds = [ECmd.Cancel, ECmd.Done];
        mOKCancel = new VerticalToolbar()
        {
            VerticalAlignment = VerticalAlignment.Bottom,
            Width = 80,
            Cmds = (from a in mCmds select a.ToS()).ToArray()
        };
        mOKCancel.Unloaded += (s, t) => mOKCancel.Click -= OnOKCancelClick;
        leftDockPanel.Children.Add(mOKCancel);
        mOKCancel.Click += OnOKCancelClick;
        mContent.Children.Add(leftDockPanel);
        // DockPanel docks children in the order they were added, so the title takes the top, the
        // toolbars the right, then the status line; the tab control, added last, fills the rest.
        DockPanel.SetDock(leftDockPanel, Dock.Right);
        DockPanel.SetDock(title, Dock.Top);
        mStatus = new TextBlock()
        {
            Foreground = Brushes.Black,
            HorizontalAlignment = HorizontalAlignment.Stretch,
            FontSize = UILib.Size20,
            Margin = new (10, 10, 0, 0),
            FontFamily = UILib.MonospacedFont,
            Padding = new Thickness(5),
            Background = new SolidColorBrush(Color.FromRgb(0xd9, 0xd9, 0xd9) /* 85% gray from https://convertingcolors.com/solid-color-d9d9d9.html */ )
        };
        mContent.Children.Add(mStatus);
        DockPanel.SetDock(mStatus, Dock.Top);
        // dwg ctrl and tabs
        mToolbar.Click += OnToolbarClick;
        mTabCtrl = new TabControl()
        {
            Margin = new Thickness(10, 0, 0, 0),
            TabStripPlacement = Dock.Bottom
        };
        mTabCtrl.SelectionChanged += OnTabCtrlSelectionChanged;
        // this one has ZoomCtrl in it
        DockPanel ncDwgPanel = new DockPanel()
        {
            Background = UILib.RunPageBgrd,
            Margin = new Thickness(-3, -3, -3, -3)
        };
        string[] cmdNames = Enum.GetNames(typeof(ESelectionMode));
        // Layouts with commonlined parts get no Contour or Tooling tab.
        if (mLayout.HasCommonlinedParts)
            cmdNames = cmdNames.Where(x => x != nameof(ESelectionMode.Contour) && x != nameof(ESelectionMode.Tooling)).ToArray();
        foreach (string n in cmdNames)
        {
            var i = mTabCtrl.Items;
            // Tag keeps the enum name that OnTabCtrlSelectionChanged parses; Header is the
            // localized text.
            TabItem item = new TabItem
            {
                Tag = n,
                Header = n.X(),
                Content = ncDwgPanel
            };
            i.Add(item);
        }
        var panZoomCtrl = new PanAndZoomCtrl(true)
        {
            HorizontalAlignment = HorizontalAlignment.Right,
        };
        ncDwgPanel.Children.Add(panZoomCtrl);
        DockPanel.SetDock(panZoomCtrl, Dock.Right);
        mContent.Children.Add(mTabCtrl);
        // editor
        mEditor = new LayoutEditor(mLayout);
        mEditor.Plugin();
        RegisterMouseHandler();
        SkeletonSettings skSettings = mEditor.Layout.Settings.Skeleton;
        // Setting the flag to false and back to true leaves its value unchanged but runs the
        // setter twice. Only one flag is cycled, and CreateRemnantSheet takes precedence over
        // SliceSheet.
        if (skSettings.CreateRemnantSheet)
        {
            skSettings.CreateRemnantSheet = false;
            skSettings.CreateRemnantSheet = true;
        }
        else if (skSettings.SliceSheet)
        {
            skSettings.SliceSheet = false;
            skSettings.SliceSheet = true;
        }
        SetCmds();
        // The shared drawing view is loaded into this window's panel while the window is loaded
        // and hidden again when it unloads.
        Loaded += (s, t) => Settings.LoadLuxPanel(ncDwgPanel, panZoomCtrl, null, false);
        Unloaded += (s, t) => Settings.HideLuxPanel();
    }
    void OnTabCtrlSelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        // SelectedItem is expected to be one of the TabItems built in SetContent, whose Tag holds
        // an ESelectionMode name.
        mCurrentMode = (ESelectionMode)Enum.Parse(typeof(ESelectionMode), mTabCtrl.SelectedItem is TabItem ti ? ti.Tag.ToString() : "");
        SetCmds();
        if (mEditor == null)
            return;
        Sys.Selection = null;
        // Any part tooling edit is ended first. A new one is begun only for Tooling and Contour,
        // and the picked tooling is cleared.
        if (mEditor.Layout.IsInEditToolingMode)
            mEditor.Layout.EndPartToolingEdit();
        if (mCurrentMode == ESelectionMode.Tooling || mCurrentMode == ESelectionMode.Contour)
        {
            mEditor.Layout.BeginPartToolingEdit(null);
            mTooling = null;
        }
        // Sequence lines are shown only in the Sequence tab.
        mEditor.Layout.SettingsCAM.View.ShowSequenceLines = mCurrentMode == ESelectionMode.Sequence;
        ClearAdorners();
        if (mMoveAppMode)
            CancelAppMode();
    }
    void OnToolbarClick(int id)
    {
        // id is a label index, and SetCmds built those labels from mCurrentCmd in the same order.
        ECmd cmd = mCurrentCmd[id];
        Point pos = mToolbar.Position;
        ExecuteCmd(cmd, pos);
    }

    #endregion
    #region							 Callbacks
    void OnOKCancelClick(int i)
    {
        Sys.Selection = null;
        // FileSaved is true only for Done on a layout that is modified or has laser database
        // changes. It stays true even if the user then declines to save.
        if (FileSaved = mCmds[i] == ECmd.Done && (mEditor.Layout.Modified || miLaserDBDirty))
        {
            if (PromptBox.AskYesNo(EMsg.SaveLyt.X()))
            {
                if (mEditor.Layout.IsInEditToolingMode)
                    mEditor.Layout.EndPartToolingEdit();
                // Tooling edit ends before the save, so the saved layout is out of edit mode.
                CUILib.Settings.PgmSrc.SaveFX(mEditor.Layout);
                // The NC program goes to the DINs folder under ProgramsPath, named after the
                // layout file with the machine's NC extension. The folder is created as hidden if
                // it does not exist.
                string pgm = Path.Combine(Lib.ProgramsPath, "DINs",
                    Path.GetFileNameWithoutExtension(mEditor.Layout.Filename) + "." + Settings.CutMac.NCExtension);
                if (!Directory.Exists(Path.GetDirectoryName(pgm))) Directory.CreateDirectory(Path.GetDirectoryName(pgm)).Attributes |= FileAttributes.Hidden;
                File.WriteAllText(pgm, mEditor.Layout.GenerateCode(pgm));
            }
        }
        // The window closes whichever button was pressed and whatever answer was given.
        CloseWin();
    }
    /// <summary>
    /// Any mouse press in the window closes an open Glob before other handlers run.
    /// </summary>
    void OnPreviewMouseDown(object sender, MouseButtonEventArgs e) => CloseGlob();
    #endregion
    #region							 Helpers
    void UnRegisterMouseHandler() => mEditor.UnregisterMouseHandler(MEditor_Mouse2D);
    #endregion
    #region							Data Members
    public bool FileSaved { get; private set; }
    /// <summary>
    /// Written when a move or rotate dialog closes, and used as the starting step size for the next
    /// one.
    /// </summary>
    public EStepSize MoveStepSize { get; set; }
    public EStepSize RotStepSize { get; set; }
    /// <summary>
    /// View models added to the editor by this window; ClearAdorners removes them all.
    /// </summary>
    List<IVModel> mAdorners = new List<IVModel>();
    ECmd[] mContourCmds = [ECmd.MicroJoint, ECmd.ScrapCut, ECmd.ContourSettings, ECmd.LaserDB];
    ECmd[] mScrapCutCmds = [ECmd.CreateScrapCut, ECmd.DeleteScrapCut];
    ECmd[] mSequenceCmds = [ECmd.LaserDB];
    ECmd[] mSliceCutCmds = [ECmd.MoveSliceLine, ECmd.DeleteSliceLine, ECmd.SkeletonCutSettings, ECmd.LaserDB];
    /// <summary>
    /// Nil when no rubber-band drag is in progress.
    /// </summary>
    Point2 mStartPt = Point2.Nil;
    /// <summary>
    /// Slot 0 switches between MoveApproach and Back as approach mode starts and ends.
    /// </summary>
    ECmd[] mToolingCmds = [ECmd.MoveApproach, ECmd.LaserDB];
    /// <summary>
    /// The order matters: popup indices map back through this array, and the last entry is the
    /// highlight command.
    /// </summary>
    ECmd[] mWirejointCmds = [ECmd.EnsureMicroJoint, ECmd.AddMicroJoint, ECmd.ReduceMicroJoint, ECmd.HighlightMicroJoint];

    ECmd[] mCurrentCmd, mSliceCmds, mCmds;
    ESelectionMode mCurrentMode;
    LayoutEditor? mEditor;
    Glob mGlob;
    Flux.API.Layout mLayout;
    /// <summary>
    /// Holds the approach step being moved in Tooling mode, or the last hit in Contour mode.
    /// </summary>
    ValueTuple<CutStep, LayInsert>? mTooling;
    bool mMoveAppMode, mMoveSliceLineErr, miLaserDBDirty;
    SliceLine mSliceLine;
    ECmd[] mPartCmds;
    RectSelectVM mRectVM;
    TextBlock mStatus;
    VerticalToolbar mToolbar, mOKCancel;
    MovRotInsertDlg mDlg;
    PopupDialog mSlicelineDlg, mScrapCutDlg, mWireJointDlg;
    DockPanel mContent;
    TabControl mTabCtrl;
    #endregion
    #region				 Vulcan Hack values/methods for session sticky
    /// <summary>
    /// Static, so the slice-line step size carries over to later editor windows in the same
    /// session; the popup binds to it by name.
    /// </summary>
    public static double SliceLineStepSize { get; set; } = 10;
    #endregion
}

/*
 * Defines two records of nesting settings for parts and sheets, and a window sized to the screen
 * for writing a new DIN program. The window keeps a scratch program file, seeded by SetContent
 * with a template that ends at a G99 line, and shows its text in a DINPanel beside an NCDwgEditor
 * drawing. Each line edit or added cycle goes through Refresh, which writes the panel's lines to
 * the scratch file, reloads the NCCodeFile from it and redraws, so file, panel and drawing stay in
 * step. Right-clicking a drawn segment moves the panel to its source line; Save writes the lines
 * under a chosen name in the programs folder and deletes the scratch file, as Cancel also does.
 */
using CAMLib;
using CUILib;
using Flux.API;
using Flux;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using static System.Windows.Forms.LinkLabel;
using System.Windows.Media;
using System.Collections.Generic;
using System;
using static System.FormattableString;

namespace Vulcan
{
    /// <summary>
    /// Holds one part's nesting settings; name and size start from the part's own info (its flat
    /// size) but can be overwritten, and quantity starts at 100.
    /// </summary>
    public class PartInfo
    {
        public PartInfo(int id, Part part)
        {
            Id = id;
            Part = part;
            Name = part.Info.Name;
            Size = part.Info.FlatSize;
        }

        public int Id { get; }
        public string Name { get; set; }
        public Size2 Size { get; set; }
        public int Priority { get; set; }
        public int Quantity { get; set; } = 100;
        public EGrain Grain { get; set; }
        public Flux.API.NestPart.ERotationConstraint Rotation { get; set; }
        public int Group { get; set; }
        public bool Commonline { get; set; }

        public Flux.API.Part Part { get; }
        public string FilePath { get; set; }
    }

    /// <summary>
    /// Describes a stock sheet for nesting, by default 3000 by 1500 with a margin of 10 on all four
    /// sides, quantity 100 and priority 1.
    /// </summary>
    public class SheetInfo
    {
        public SheetInfo(int id)
        {
            Id = id;
        }

        public int Id { get; }
        public Size2 Size { get; set; } = new Size2(3000, 1500);
        public int Quantity { get; set; } = 100;
        public int Priority { get; set; } = 1;
        public Margin2 Margin { get; set; } = new Margin2(10, 10, 10, 10);
        public EGrain Grain { get; set; }
    }

    /// <summary>
    /// SetContent runs in the constructor, so the scratch file, code file, drawing editor and
    /// toolbar all exist before the window is shown or closed.
    /// </summary>
    public class CreatePage : Window
    {
        DINPanel mDINPanel;
        NCDwgEditor mDwgEditor;
        NCCodeFile mNCCode;
        /// <summary>
        /// Scratch program behind the page, rewritten by SetContent and by every Refresh, and
        /// deleted by Cancel or after a save.
        /// </summary>
        string mFilepath = Path.Combine(Lib.ProgramsPath, "#.din");
        bool mPortrait;
        bool mZoomedToExtents;
        VerticalToolbar mToolbar;
        /// <summary>
        /// Segments picked in the drawing; when non-empty, OnSelectionChanged highlights them
        /// instead of the segment of the panel's line. OnDwgEditorMouseEvent sets and clears it
        /// around a single panel move.
        /// </summary>
        List<NCDrawing.NCSegment> mSelectedSegs = new();
        /// <summary>
        /// Empty until the loaded drawing first has a non-empty bound; Refresh uses that moment to
        /// replace the drawing editor once.
        /// </summary>
        Bound2 mPrevBound = Bound2.Empty;
        PanAndZoomCtrl mPanZoomCtrl;
        SaveAsDialog mSaveDlg;
        public CreatePage()
        {
            Left = Top = 0;
            Background = UILib.MacInfoTabBgrd;
            Foreground = UILib.MacSettingsOuterTxt;
            Style = ResUtils.GetResource("VulcanDialog") as Style;
            SetContent();
        }

        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);

            if (mDwgEditor is not null)
            {
                mDwgEditor.OnMouseEvent -= OnDwgEditorMouseEvent;
                mDwgEditor.Unplug();
            }

            if (mDINPanel is not null)
            {
                mDINPanel.SelectionChanged -= OnSelectionChanged;
                mDINPanel.LineEdited -= OnLineEdited;
            }

            // No null check is needed here because the constructor, through SetContent, always
            // creates the toolbar.
            mToolbar.Click -= OnClick;
        }

        void Execute(ECmd cmd)
        {
            switch (cmd)
            {
                case ECmd.Cancel:
                    // Drops the scratch file; nothing is saved.
                    File.Delete(mFilepath);
                    Close();
                    break;

                case ECmd.Save:
                    // A fresh dialog each time. The handler captures the local copy, so each
                    // dialog removes its own subscription when unloaded, even after mSaveDlg
                    // points to a newer dialog.
                    mSaveDlg = new();
                    var saveDlg = mSaveDlg;
                    saveDlg.Unloaded += (s,t) => { saveDlg.OnOkCancelClicked -= OnOkCancelClicked; };
                    mSaveDlg.OnOkCancelClicked += OnOkCancelClicked;
                    mSaveDlg.ShowDialog();
                    break;

                case ECmd.AddCycle:
                    var pt = mToolbar.Position;
                    var cyceDlg = new AddCycleDlg { Owner = this, Left = pt.X, Top = pt.Y };
                    if (cyceDlg.ShowDialog() == true)
                    {
                        // Reads the scratch file rather than the panel; the Refresh after every
                        // edit keeps the two the same.
                        var lines = File.ReadAllLines(mNCCode.FilePath).ToList();
                        // The new block goes just before the first line starting with G99; a
                        // program without one is rejected.
                        var programLine = lines.FirstOrDefault(s => s.StartsWith("G99"));
                        if (programLine == null)
                        {
                            PromptBox.Alert(EMsg.InvalidProgram.X());
                            return;
                        }

                        // With the template, G99 sits at index 5, so the block is inserted at
                        // index 4, ahead of the blank line before G99.
                        var programIndex = lines.IndexOf(programLine);
                        List<(string, double)> defParams = null;
                        bool isRectangle = cyceDlg.IsRectangle, isCircle = cyceDlg.IsCircle;
                        if (isRectangle)
                        {
                            defParams = new()
                            {
                                ("X", 100),
                                ("Y", 150),
                            };
                        }

                        else if (isCircle)
                        {
                            defParams = new()
                            {
                                ("X", 0),
                                ("Y", 0),
                                ("I", 50),
                                ("J", 50),
                            };
                        }

                        if (defParams is not null)
                        {
                            var paramDlg = new ParamsDlg(defParams) { Owner = this };
                            if (paramDlg.ShowDialog() == true)
                            {
                                var paramValues = paramDlg.Parameters;
                                List<string> newLines = null;
                                // The block number is one more than the current contour count,
                                // e.g. 2 when one contour exists, and is used in the G20, N and
                                // BlockNo lines.
                                var lineNo = mNCCode.Contours.Length + 1;
                                var x = paramValues[0].Item2;
                                var y = paramValues[1].Item2;
                                if (isRectangle)
                                {
                                    // Invariant formatting keeps a decimal point in the numbers
                                    // whatever the current culture. With the defaults the moves
                                    // read G1 X100, G1 Y150, G1 X0, G1 Y0.
                                    newLines = new()
                                    {
                                        Invariant($"G1 X{x}"),
                                        Invariant($"G1 Y{y}"),
                                        "G1 X0",
                                        "G1 Y0",
                                    };
                                    Log.Info(Log.EModule.Program, $"Rectangle program of dimension X: {paramValues[0].Item2}, Y: {paramValues[1].Item2} is added");
                                }

                                else if (isCircle)
                                {
                                    // A single G2 arc; with the defaults it reads G2 X0 Y0 I50
                                    // J50.
                                    newLines = new()
                                    {
                                        Invariant($"G2 X{x} Y{y} I{paramValues[2].Item2} J{paramValues[3].Item2}"),
                                    };
                                    Log.Info(Log.EModule.Program, $"Circle program of dimension X: {paramValues[0].Item2}, Y: {paramValues[1].Item2},"
                                                            + $" I: {paramValues[2].Item2}, J: {paramValues[3].Item2} is added");
                                }

                                if (newLines is not null)
                                {
                                    // Wraps the moves with four header lines in front and M15, G40
                                    // E1 after, so a rectangle block has 10 lines and a circle
                                    // block 7.
                                    newLines.InsertRange(0, new List<string>
                                    {
                                        $"G20 X{lineNo}",
                                        $"N{lineNo}",
                                        $"BlockNo={lineNo}",
                                        "M14",
                                    });
                                    newLines.AddRange(new List<string>
                                    {
                                        "M15",
                                        "G40 E1",
                                    });

                                    lines.InsertRange(programIndex - 1, newLines);
                                    // The panel is loaded first because Refresh writes the panel's
                                    // lines, not this list, back to the file.
                                    mDINPanel.Load(lines);
                                    Refresh();
                                }
                            }
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// Does nothing when Cancel was pressed. On OK, a blank name only closes the dialog.
        /// </summary>
        void OnOkCancelClicked(bool ok)
        {
            if(ok)
            {
                string filename = mSaveDlg.FilePath;
                if (string.IsNullOrWhiteSpace(filename))
                {
                    mSaveDlg.Close();
                    return;
                }

                // The extension check ignores case, so plan.DIN is kept as it is while plan
                // becomes plan.din.
                if (!filename.ToLower().EndsWith(".din"))
                    filename += ".din";

                var lines = mDINPanel.Lines.ToList();
                var progNum = mNCCode.ProgramNumber;
                // When the code has a program number, the first line is rewritten unless it
                // already ends with the file name; with number 1 and name plan.din it reads %1
                // (plan.din).
                if (progNum is not null)
                    if (!lines[0].EndsWith(filename))
                        lines[0] = $"%{progNum} ({filename})";

                var filepath = Path.Combine(Lib.ProgramsPath, filename);
                if (File.Exists(filepath))
                {
                    // Declining the overwrite closes this dialog and opens a new one through
                    // Execute, so another name can be picked.
                    var result = PromptBox.AskYesNo(CUILib.EMsg.Overwrite35.X(Path.GetFileName(filepath)));
                    if (!result)
                    {
                        mSaveDlg.Close();
                        Execute(ECmd.Save);
                        return;
                    }
                }

                File.WriteAllLines(filepath, lines);
                Log.Info(Log.EModule.Program, $"Program: {filepath} created");
                // The scratch file goes only with the page: AddCycle reads it again while the
                // page stays open.
                File.Delete(mFilepath);
                mSaveDlg.Close();
                // Closing the page runs OnClosed, which detaches the event handlers and unplugs
                // the editor.
                Close();
            }
        }

        /// <summary>
        /// Saves the panel's text to the scratch file and reloads it, so mNCCode matches what the
        /// panel shows; segment lookups, contour counts and the drawing all read the edited code
        /// afterwards.
        /// </summary>
        void Refresh()
        {
            var ncFilepath = mNCCode.FilePath;
            File.WriteAllLines(ncFilepath, mDINPanel.Lines);
            mNCCode = NCCodeFile.LoadNCCodeFile(mNCCode.FilePath, true);
            // The editor built in SetContent drew the template. The first time the reloaded
            // drawing has a non-empty bound, that editor is unplugged and a new one is built on
            // the current code. While the bound stays empty, the check repeats on each refresh;
            // after that the existing editor is only redrawn.
            if(mPrevBound.IsEmpty)
            {
                mPrevBound = mNCCode.Drawing.Bound;
                if(!mPrevBound.IsEmpty)
                {
                    mDwgEditor.OnMouseEvent -= OnDwgEditorMouseEvent;
                    mDwgEditor.Unplug();
                    mDwgEditor = new NCDwgEditor(mNCCode, false, false)
                    {
                        ShowLaserHead = false,
                    };
                    mDwgEditor.Plugin();
                    mDwgEditor.OnMouseEvent += OnDwgEditorMouseEvent;
                }
            }
            
            mDwgEditor.Redraw(mNCCode);
            // Reassigns the pan/zoom control's info, putting the current UI scene in the first
            // item and keeping the other two.
            var info = mPanZoomCtrl.LuxPanelInfo;
            mPanZoomCtrl.LuxPanelInfo = new(Lux.UIScene, info.Item2, info.Item3);
        }

        void SetContent()
        {
            // DockPanel children dock in the order added: the toolbar takes the right edge at full
            // height, the title takes the top of what remains, then the drawing panel docks, and
            // the DINPanel, added last, fills the rest.
            var size = Settings.ScreenSize;
            var content = new DockPanel { Width = size.Width, Height = size.Height };
            Content = content;

            mToolbar = new VerticalToolbar {
                VerticalAlignment = VerticalAlignment.Bottom,
                Margin = new(7),
                Width = 75,
            };
            // Thirteen slots: AddCycle first, ten _unused_ fillers, then Cancel and Save. OnClick
            // maps a slot index back to its command, and Execute has no case for _unused_, so
            // those slots do nothing.
            mToolbar.Cmds = new string[]{
                ECmd.AddCycle.ToS(), ECmd._unused_.ToS(), ECmd._unused_.ToS(), ECmd._unused_.ToS(), ECmd._unused_.ToS(), ECmd._unused_.ToS(),
                ECmd._unused_.ToS(), ECmd._unused_.ToS(), ECmd._unused_.ToS(), ECmd._unused_.ToS(), ECmd._unused_.ToS(),
                ECmd.Cancel.ToS(), ECmd.Save.ToS(),
            };
            mToolbar.Click += OnClick;
            content.Children.Add(mToolbar);
            DockPanel.SetDock(mToolbar, Dock.Right);

            var ncDwgPanel = new DockPanel
            {
                Background = UILib.RunPageBgrd,
                Margin = new(0, 10, 10, 10),
            };
            var axisPanel = Settings.GetAxisPanel();
            ncDwgPanel.Children.Add(axisPanel);
            DockPanel.SetDock(axisPanel, Dock.Bottom);
            mPanZoomCtrl = new(true) { HorizontalAlignment = HorizontalAlignment.Right};

            // The template has a program number line, a sheet size of 3000 by 1500, G90, a blank
            // line and a G99 end line; the same lines feed both the scratch file and the panel.
            var lines = new string[]
            {
                "%1",
                "Sheet_Size_X = 3000",
                "Sheet_Size_Y = 1500",
                "G90",
                " ",
                "G99 (program end)",
            };
            File.WriteAllLines(mFilepath, lines);
            mNCCode = NCCodeFile.LoadNCCodeFile(mFilepath, true);
            mDwgEditor = new NCDwgEditor(mNCCode, false, false)
            {
                ShowLaserHead = false,
            };
            mDwgEditor.Plugin();
            mDwgEditor.OnMouseEvent += OnDwgEditorMouseEvent;

            ncDwgPanel.Children.Add(mPanZoomCtrl);
            DockPanel.SetDock(mPanZoomCtrl, Dock.Right);

            var txtBlk = new TextBlock
            {
                Text = ECmd.Create.X() ?? "",
                FontFamily = UILib.BigFont,
                FontSize = UILib.Size24,
                Margin = new(10, 5, 0, 0),
                Foreground = UILib.TextBrush,
            };
            DockPanel.SetDock(txtBlk, Dock.Top);
            content.Children.Add(txtBlk);

            Loaded += (s, t) =>
            {
                // The shared Lux panel is attached only while this window is loaded and is hidden
                // again on unload.
                Settings.LoadLuxPanel(ncDwgPanel, mPanZoomCtrl, axisPanel);
            };
            Unloaded += (s, t) => { Settings.HideLuxPanel(); };

            mPortrait = Settings.GeneralSettings.Display.Orientation == PelbeRex.DisplaySettings.EOrientation.Portrait;
            // Portrait puts the drawing beside the text, at half the width left after the 75-wide
            // toolbar and 30 of spacing, e.g. (1080 − 75 − 30) / 2 = 487.5. Landscape puts it
            // below, at half the screen height.
            if (mPortrait)
                ncDwgPanel.Width = (size.Width - mToolbar.Width - 30) / 2d;
            else
                ncDwgPanel.Height = size.Height / 2d;

            content.Children.Add(ncDwgPanel);
            DockPanel.SetDock(ncDwgPanel, mPortrait ? Dock.Right : Dock.Bottom);

            mDINPanel = new DINPanel(UILib.CtrlsPageBgrd)
            {
                Margin = new(10, 10, 0, 10),
            };
            mDINPanel.Load(lines);
            mDINPanel.SelectionChanged += OnSelectionChanged;
            mZoomedToExtents = false;
            mDINPanel.LineEdited += OnLineEdited;

            content.Children.Add(mDINPanel);
        }

        /// <summary>
        /// Splits the slot's command string on dots and parses the second piece as the ECmd name,
        /// so a string of the form X.Save yields Save.
        /// </summary>
        void OnClick(int id)
        {
            var toolbar = mToolbar;
            var cmd = (ECmd)Enum.Parse(typeof(ECmd), toolbar.Cmds[id].Split('.')[1]);
            Execute(cmd);
        }

        /// <summary>
        /// Each edit refreshes the drawing; the scene is zoomed to extents once, at the first
        /// refresh that yields at least one segment.
        /// </summary>
        void OnLineEdited(bool obj)
        {
            Refresh();
            if (!mZoomedToExtents && mNCCode.Drawing.SegCount >= 1)
            {
                Lux.UIScene.ZoomExtents(0.5);
                mZoomedToExtents = true;
            }
        }

        /// <summary>
        /// With no segments picked in the drawing, highlights the segment for the panel's current
        /// line; otherwise highlights the picked ones.
        /// </summary>
        void OnSelectionChanged()
        {
            if (mSelectedSegs is null || mSelectedSegs.Count == 0)
            {
                var seg = mNCCode.GetSegment(mDINPanel.LineNo);
                mDwgEditor.HighlightSegments(new[] { seg });
                return;
            }
            mDwgEditor.HighlightSegments(mSelectedSegs);
        }

        /// <summary>
        /// Only a right-button press selects: the segment under the mouse is found in the editor,
        /// its source line is looked up, and the panel moves there.
        /// </summary>
        void OnDwgEditorMouseEvent(EMouse e)
        {
            if (e is not EMouse.RButtonDown)
                return;

            var p = GLMouse.Pos2D;
            Flux.API.Point2 pt = new(p.X, p.Y);
            var seg = mDwgEditor.SelectSeg(pt);
            if (seg is null)
                return;

            // The segment is looked up again in mNCCode by its line number; if none is found,
            // mSelectedSegs keeps its earlier value.
            var lineNo = seg.CallStack.LineNo;
            var nseg = mNCCode.GetSegment(lineNo);
            if (nseg is not null)
                mSelectedSegs = new() { nseg };
            // Moving the panel's line raises SelectionChanged, which then highlights
            // mSelectedSegs; the list is cleared after it, so later panel selections highlight
            // their own line.
            mDINPanel.LineNo = lineNo;
            mSelectedSegs = null;
        }
    }

    
}

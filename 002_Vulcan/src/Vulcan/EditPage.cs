/*
 * Hosts an editor window for one NC program file, showing its text in a DINPanel tab and
 * per-contour laser settings in a second tab, beside a drawing editor. Every change goes through
 * NCCodeFile operations or direct text edits, then Refresh writes the lines to disk, reloads
 * NCCode from that file and reloads the text panel and drawing. Selection state (the chosen
 * contour, its similar contours and the chosen segments) is shared between the drawing, the text
 * panel and the laser methods tab, and the tab index picks which kind of selection right-clicks
 * make. Cancel writes back the lines captured at construction, and every handler hooked onto child
 * controls is detached in OnClosed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.ComponentModel;
using CAMLib;
using CUILib;
using Flux;
using AlphaNum = CUILib.AlphaNumericKeyboard;
using static CUILib.Extensions;
using static CUILib.ResUtils;
using static CUILib.UILib;
using Point = Flux.API.Point2;
using Lux = Flux.API.Lux;
using NCSegment = CAMLib.NCDrawing.NCSegment;
using static PelbeRex.DisplaySettings;
using SegType = CAMLib.NCDrawing.ESegmentType;
using static CAMLib.Lib;
using static System.Environment;
using static System.IO.Path;

namespace Vulcan; 

public class EditPage : Window, INotifyPropertyChanged {
  public EditPage(NCCodeFile ncCode) {
    NCCode = ncCode;
    // Copied at construction so Cancel can write the file back as it was when the window opened,
    // even after several Refresh calls have rewritten it.
    mOriginalLines = NCCode.Lines.ToList();

    Left = Top = 0;
    Background = UILib.MacInfoTabBgrd;
    Foreground = UILib.MacSettingsOuterTxt;
    Style = GetResource("VulcanDialog") as Style;
    // SetContent runs before DataContext is set; the LaserMethods binding made in MakeTabControl
    // resolves SelectedContour through this window once DataContext is assigned.
    SetContent();
    DataContext = this;
    // Closes the find popup whenever the window loses activation, except while the alphanumeric
    // on-screen keyboard is visible.
    Deactivated += (s, t) => {
      if (!AlphaNum.IsKeyboardVisible)
        DINPanel.FindBox.IsOpen = false;
    };
  }

  /// <summary>
  /// Detaches the handlers attached in SetContent and MakeTabControl; each field is null-checked
  /// because a field may not have been assigned.
  /// </summary>
  protected override void OnClosed(System.EventArgs e) {
    base.OnClosed(e);

    if (DINPanel != null) {
      DINPanel.SelectionChanged -= OnSelectionChanged;
      DINPanel.LineEdited       -= OnLineEdited;
    }

    if (mLaserMethods != null) {
      mLaserMethods.OnLaserPageChanged -= OnLaserPageChanged;
      mLaserMethods.OnPropChanged      -= OnLaserPropertiesChanged;
      mLaserMethods.DetachEvents();
    }

    if (mToolbar != null) {
      mToolbar.Pressed -= OnPressed;
      mToolbar.Click   -= OnClick;
    }

    if (mDwgEditor != null) {
      mDwgEditor.OnMouseEvent -= OnDwgEditorMouseEvent;
      mDwgEditor.Unplug();
    }

    if (mTabcontrol != null)
      mTabcontrol.SelectionChanged -= OnSelectionChanged;
  }

  public DINPanel        DINPanel              { get; private set; }
  public bool            IsEdited              { get; private set; }
  public NCCodeFile      NCCode                { get; private set; }
  public bool            RotateGeometry {
    set {
      // Only a true value acts, and only when the loaded file allows geometry rotation; false is
      // ignored and never undoes a rotation.
      if (!value || !NCCode.RotateGeometry)
        return;

      // The editor is unplugged before the rotation changes and plugged in again afterwards;
      // reassigning LuxPanelInfo with the current scene makes the pan/zoom control pick up the
      // redrawn view.
      mDwgEditor.Unplug();
      mDwgEditor.GeometryRotation = Settings.Machine.ReadPField((ushort)ESysPF.PF_SHEET_ANGLE);
      mDwgEditor.Plugin();
      var a = mPanZoomCtrl.LuxPanelInfo;
      mPanZoomCtrl.LuxPanelInfo = new(Lux.UIScene, a.Item2, a.Item3);
    }
  }

  public NCContour SelectedContour {
    get => mSelContour;

    set {
      // Value must not be null, since it is dereferenced at once. The previous similar set is
      // cleared, the new set found by GetSimilarContours is flagged and highlighted as a group.
      mSelContour = value;
      mSelContour.IsSelected = true;
      mSelContours.ForEach(x => x.IsSelected = false);
      mSelContours   = SimilarContours = NCCode.GetSimilarContours(mSelContour);
      mSelContours.ForEach(x => x.IsSelected = true);
      HighlightSegments(SimilarContours);
      // Unhooked while the panel and the change notification update LaserMethods, so the rebinding
      // is not taken as a user edit that would rewrite the file through OnLaserPropertiesChanged.
      mLaserMethods.OnPropChanged -= OnLaserPropertiesChanged;
      // The wire joint panel is shown only if the width lies between 0 and MaxWireJointDist, the
      // non-arc segments total more than 5 in length, and the segment without the wire joint is
      // longer than 0.7.
      mLaserMethods.ShowWirejointPanel(mSelContour.WireJointWidth.IsWithinRange(0, MaxWireJointDist)                     &&
                                       mSelContour.Segments.Where(x => x.SegType != SegType.Arc).Sum(x => x.Seg.Length) > 5 &&
                                       mSelContour.GetSegWithoutWireJoint().Value.Length > 0.7);

      OnPropChanged(nameof(SelectedContour));
      mLaserMethods.OnPropChanged += OnLaserPropertiesChanged;
    }
  }

  public List<NCSegment> SelectedSegments {
    get => mSelSegments;

    set {
      mSelSegments = value;
      mDwgEditor.HighlightSegments(mSelSegments);
    }
  }

  public List<NCContour> SimilarContours { get; set; }

  public event PropertyChangedEventHandler PropertyChanged;

  private void Execute(ECmd cmd) {
    // The toolbar position is used to place the dialogs opened below.
    var pos = mToolbar.Position;

    switch (cmd) {
    case ECmd.AddRemnantCut: {
      float width = RemnantCutSettings.MinRemnantSheetWidth;
      float offset = RemnantCutSettings.CutOffset;
      float measureDist = RemnantCutSettings.CutMeasureDist;
      float pierceDist = RemnantCutSettings.PierceDist;
      // A result of 1 means the cut was added; -1 (a remnant cut already exists) has its own
      // message, any other value (no sheet size, or a strip narrower than the width) cannot add one.
      int result = NCCode.AddRemnantCut(width, offset, measureDist, pierceDist);
      // Slot 0 of the toolbar is the remnant toggle set up in SetContent, so a successful add
      // turns it into Delete; ModifyLaserPage runs first so a changed laser page is kept in
      // ModifiedLines before they are written.
      if (result == 1) {
        ModifyLaserPage();
        Refresh(NCCode.ModifiedLines);
        ReplaceCmd(0, ECmd.DeleteRemnantCut);
        return;
      }

      var error = result == -1 ? EMsg.RemnantAlreadyExists : EMsg.CannotAddRemnant;
      PromptBox.Alert(error.X());
      return;
    }
    case ECmd.DeleteRemnantCut: {
      NCCode.DeleteRemnantCut();
      ModifyLaserPage();
      Refresh(NCCode.ModifiedLines);
      ReplaceCmd(0, ECmd.AddRemnantCut);
      return;
    }
    case ECmd.RemnantSettings: {
      var dlg = new RemnantCutSettings { Owner = this, Left = pos.X, Top = pos.Y, Topmost = true };
      dlg.Show();
      return;
    }
    case ECmd.HighlightMicroJoint:
      // Redraws the highlight for the current mode: the picked segments in segment mode, otherwise
      // the whole similar contour group.
      if (mMode == EMode.Segment)
        mDwgEditor.HighlightSegments(SelectedSegments);
      else
        HighlightSegments(SimilarContours);

      return;

    case ECmd.Display:
      var d = new DisplayDialog(mDwgEditor, NCCode) { Left = pos.X, Top = pos.Y };
      d.Show();
      return;

    case ECmd.Cancel:
      // IsEdited is only true after a Refresh has rewritten the file, so only then are the
      // original lines written back; iDwg false skips reloading the window that is about to close.
      if (IsEdited)
        Refresh(mOriginalLines, false);

      IsEdited = false;
      Close();
      return;

    case ECmd.Save:
      // Other edits were already written by Refresh, so Save only writes the text panel again when
      // the laser page line changed, which OnLaserPageChanged does not write to disk.
      if (mPageModified) {
        IsEdited = true;
        File.WriteAllLines(NCCode.FilePath, DINPanel.Lines);
      }

      Close();
      return;
    }
  }

  /// <summary>
  /// Flattens the segments of all given contours into one list so the drawing highlights them
  /// together.
  /// </summary>
  private void HighlightSegments(List<NCContour> contours) {
    List<NCSegment> segments = new();

    foreach (var contour in contours)
      segments.AddRange(contour.Segments);

    mDwgEditor.HighlightSegments(segments);
  }

  /// <summary>
  /// Shows every contour that has a wire joint, or alerts when there is none.
  /// </summary>
  private void HighlightWireJoints() {
    var l = NCCode.GetWirejointedContours();

    if (l.Count == 0) {
      PromptBox.Alert(EMsg.NoMicrojoint.X());
      return;
    }

    HighlightSegments(l);
  }

  /// <summary>
  /// Tab 0 holds the text and tab 1 the laser methods; the selected index is cast straight to EMode
  /// in OnSelectionChanged, so the tab order must match that enum.
  /// </summary>
  private TabControl MakeTabControl() {
    mTabcontrol = new TabControl { Margin = new(10, 0, 0, 10) };
    var item = new TabItem { Header = EMsg.Text.X() };
    mTabcontrol.Items.Add(item);
    mTabcontrol.SelectionChanged  += OnSelectionChanged;
    DINPanel                      =  new DINPanel(UILib.CtrlsPageBgrd) { Margin = new(-3) };
    DINPanel.SelectionChanged     += OnSelectionChanged;

    DINPanel.Load(File.ReadAllLines(NCCode.FilePath));
    DINPanel.LineEdited += OnLineEdited;
    item.Content        =  DINPanel;

    var item2 = new TabItem { Header = EMsg.SmartFunctions.X(), Width = 170 };
    mTabcontrol.Items.Add(item2);
    mLaserMethods          =  new LaserMethods(mPortrait) { Margin = new(-3) };
    mLaserMethods.LaserPage = NCCode.LaserPageInfo.Item2;

    mLaserMethods.SetBinding(DataContextProperty,
      new Binding("SelectedContour") { UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged });

    mLaserMethods.OnPropChanged      += OnLaserPropertiesChanged;
    mLaserMethods.OnLaserPageChanged += OnLaserPageChanged;
    item2.Content                    =  mLaserMethods;
    return mTabcontrol;
  }

  /// <summary>
  /// Copies the laser page line as edited in the text panel into ModifiedLines, so operations that
  /// rebuild the file from ModifiedLines keep the operator's page change.
  /// </summary>
  private void ModifyLaserPage() {
    if (!mPageModified)
      return;

    var (pageNo, _, _) = NCCode.LaserPageInfo;
    NCCode.ModifiedLines[pageNo] = DINPanel.Lines.ElementAt(pageNo);
  }

  private void OnDwgEditorMouseEvent(EMouse e) {
    // Only right clicks select; other buttons are left to the drawing editor.
    if (e != EMouse.Right)
      return;

    var p = GLMouse.Pos2D;
    var pos = new Point(p.X, p.Y);

    switch (mMode) {
    case EMode.Segment: {
      var seg = mDwgEditor.SelectSeg(pos, true);

      if (seg != null) {
        // The picked segment's line number maps it back to the NCCode segment and moves the text
        // caret to that same line.
        var no = seg.CallStack.LineNo;
        var s = NCCode.GetSegment(no);

        if (s != null)
          SelectedSegments = new() { s };

        DINPanel.LineNo = no;
      }

      break;
    }
    case EMode.Contour: {
      var c = mDwgEditor.SelectContour(pos);

      if (c != null)
        SelectedContour = c;

      break;
    }
    default:
      return;
    }
  }

  private void OnLaserPageChanged() {
    var (lineNo, lpage, _) = NCCode.LaserPageInfo;

    // Compared case-insensitively, so a change of letter case alone is not written.
    if (lpage.ToLower() == mLaserMethods.LaserPage.ToLower())
      return;

    var line = NCCode.Lines[lineNo];
    // The page name is taken as the text after the first ':' up to the next '"'; with ':' at index
    // 5 and the next '"' at 10, i is 6 and 4 characters are replaced. With no ':' i is 0 and
    // nothing changes.
    var i = line.ToLower().IndexOf(':') + 1;

    if (i == 0)
      return;

    var j = line.ToLower().IndexOf('"', i);
    DINPanel.Replace(lineNo, i, j - i, mLaserMethods.LaserPage);
    NCCode.SetLaserPage(mLaserMethods.LaserPage);
    mPageModified                = true;
    // Only the in-memory line and mPageModified are updated here; the file itself is written by a
    // later Refresh or by Save.
    NCCode.Lines[lineNo] = DINPanel.Lines.ElementAt(lineNo);
  }

  /// <summary>
  /// The argument is the name of the changed property of the selected contour; it is applied to
  /// every contour in the similar set.
  /// </summary>
  private void OnLaserPropertiesChanged(string s) {
    if (SimilarContours == null || SimilarContours.Count == 0 ||
        NCCode.Contours == null || NCCode.Contours.Length == 0)
      return;

    var id = SimilarContours.Last().BlockNumber;
    var wire = s == nameof(NCContour.HasWireJoint);
    var wireWidth = s == nameof(NCContour.WireJointWidth);

    if (wire || wireWidth) {
      // A width change is clamped to 0..MaxWireJointDist; toggling the wire joint on uses a width
      // of 0.7 and off uses 0.
      var val = wireWidth ? SelectedContour.WireJointWidth : SelectedContour.HasWireJoint ? 0.7 : 0;

      if (wireWidth) {
        if (val < 0) val = 0;
        else if (val > MaxWireJointDist) val = MaxWireJointDist;
      }

      NCCode.ModifyWireJoint(val, SimilarContours.ToList());
    }
    else
      NCCode.UpdateLaserMethod(s, SelectedContour, SimilarContours.ToList());

    ModifyLaserPage();
    // Refresh gets false for contour selection because the reload gives new contour objects; the
    // selection is rebuilt below from the block number instead.
    Refresh(NCCode.ModifiedLines, true, false);

    if (NCCode.Contours == null)
      return;

    // Picks the last contour whose block number is at most the last similar contour's; with blocks
    // 10, 20, 30 and a saved 25 it picks 20, falling back to the last contour.
    var c = NCCode.Contours.LastOrDefault(a => a.BlockNumber <= id) ?? NCCode.Contours.Last();
    SelectedContour = c;
  }

  /// <summary>
  /// Any text edit writes the whole text panel to disk and reloads everything.
  /// </summary>
  private void OnLineEdited(bool obj) => Refresh(DINPanel.Lines.ToList());

  private void OnPropChanged(string name) => PropertyChanged?.Invoke(this, new(name));

  /// <summary>
  /// Called on caret moves in the text panel; highlights the segment parsed from the caret line.
  /// </summary>
  private void OnSelectionChanged() {
    var s = NCCode.GetSegment(DINPanel.LineNo);
    mDwgEditor.HighlightSegments(new[] { s });
  }

  private void OnSelectionChanged(object sender, SelectionChangedEventArgs e) {
    var tabc = sender as TabControl;
    // Detached while the body changes selection and reattached at the end, so selection changes
    // made here do not re-enter this handler.
    tabc.SelectionChanged -= OnSelectionChanged;
    mMode                 =  (EMode)tabc.SelectedIndex;

    var contours  = NCCode.Contours;
    var hasItems = contours != null && contours.Length != 0;

    // The first contour is selected by default in contour mode, and the first part segment of the
    // first contour in segment mode, when nothing was chosen before and contours exist.
    if (mMode == EMode.Contour) {
      if (SelectedContour == null) {
        if (hasItems)
          SelectedContour = contours.First();
      }
      else
        HighlightSegments(SimilarContours);
    }
    else {
      if (hasItems && SelectedSegments == null)
        SelectedSegments = new() { contours.First().GetFirstPartSeg() };

      mDwgEditor.HighlightSegments(SelectedSegments);
    }

    tabc.SelectionChanged += OnSelectionChanged;
  }

  private void Refresh(List<string> lines, bool iDwg = true, bool iSetSelContour = true) {
    // The contour Id is saved before NCCode is replaced, because the reload makes new contour
    // objects; afterwards the contour with the same Id is selected, or the first one if it is
    // gone.
    int? id = SelectedContour?.Id;
    string path = NCCode.FilePath;
    File.WriteAllLines(path, lines);
    NCCode = NCCodeFile.LoadNCCodeFile(NCCode.FilePath, true);

    // With iDwg false only the file and NCCode are refreshed; the panel, drawing and IsEdited stay
    // unchanged.
    if (!iDwg)
      return;

    mLaserMethods.LaserPage = NCCode.LaserPageInfo.Item2;
    DINPanel.Load(lines);
    mDwgEditor.Redraw(NCCode);
    var a = mPanZoomCtrl.LuxPanelInfo;
    mPanZoomCtrl.LuxPanelInfo = new(Lux.UIScene, a.Item2, a.Item3);
    IsEdited                  = true;
    if (NCCode.Contours is { Length: > 0 } list && iSetSelContour && id != null) {
      var c = list.FirstOrDefault(x => x.Id == id);

      if (c == null)
        SelectedContour = list.First();
      else
        SelectedContour = c;
    }
  }

  /// <summary>
  /// Swaps the command shown in one toolbar slot, keeping every other slot in place.
  /// </summary>
  private void ReplaceCmd(int index, ECmd cmd) {
    var cmds = mToolbar.Cmds.ToList();
    cmds.RemoveAt(index);
    cmds.Insert(index, cmd.ToS());
    mToolbar.Cmds = cmds.ToArray();
  }

  private void SetContent() {
    var size = Settings.ScreenSize;
    var content = new DockPanel { Width = size.Width, Height = size.Height };
    Content = content;

    mToolbar = new VerticalToolbar {
      VerticalAlignment = VerticalAlignment.Bottom
      , Margin            = new(7)
      , Width             = 75
    };

    // Slot 0 toggles between adding and deleting the remnant cut depending on whether one exists;
    // the '!' prefix marks the command that OnPressed handles on press.
    mToolbar.Cmds = new[] {
      NCCode.RemnantCut.Count == 0 ? ECmd.AddRemnantCut.ToS() : ECmd.DeleteRemnantCut.ToS()
      , ECmd.Display.ToS()
      , '!' + ECmd.HighlightMicroJoint.ToS()
      , ECmd.RemnantSettings.ToS()
      , ECmd._unused_.ToS()
      , ECmd._unused_.ToS()
      , ECmd._unused_.ToS()
      , ECmd._unused_.ToS()
      , ECmd._unused_.ToS()
      , ECmd._unused_.ToS()
      , ECmd.Cancel.ToS()
      , ECmd.Save.ToS()
    };

    mToolbar.Pressed += OnPressed;
    mToolbar.Click   += OnClick;
    content.Children.Add(mToolbar);
    DockPanel.SetDock(mToolbar, Dock.Right);

    var ncDwgPanel = new DockPanel { Background = RunPageBgrd };
    var axisPanel = Settings.GetAxisPanel(false);
    ncDwgPanel.Children.Add(axisPanel);
    DockPanel.SetDock(axisPanel, Dock.Bottom);

    mPanZoomCtrl = new(true) { HorizontalAlignment = HorizontalAlignment.Right };
    mDwgEditor = new(NCCode, false, false) { ShowLaserHead = false };
    mDwgEditor.Plugin();
    mDwgEditor.OnMouseEvent += OnDwgEditorMouseEvent;
    ncDwgPanel.Children.Add(mPanZoomCtrl);
    DockPanel.SetDock(mPanZoomCtrl, Dock.Right);

    var b = NCCode.Drawing.Bound;
    // An empty drawing bound shows 0 x 0 in the title.
    float w = b.IsEmpty ? 0 : b.Width;
    float h = b.IsEmpty ? 0 : b.Height;
    string s = $"{ECmd.Edit.X()}  •  {GetFileNameWithoutExtension(NCCode.FilePath)}"
      + $"   •  {Math.Round(w, 2)}  x  {Math.Round(h, 2)}";

    var title = new TextBlock {
      Text       = s
      , FontFamily = BigFont
      , FontSize   = Size24
      , Margin     = new(10, 5, 0, 10)
      , Foreground = UILib.TextBrush
    };

    DockPanel.SetDock(title, Dock.Top);
    content.Children.Add(title);

    Loaded += (sender, t) => {
      Settings.LoadLuxPanel(ncDwgPanel, mPanZoomCtrl, axisPanel, false);
    };

    Unloaded += (sender, t) => { Settings.HideLuxPanel(); };
    mPortrait = Settings.GeneralSettings.Display.Orientation == EOrientation.Portrait;

    if (mPortrait) {
      // In portrait the drawing takes half the width left after the toolbar and a 30 margin: a
      // 1080 wide screen gives (1080 - 75 - 30) / 2 = 487.5.
      ncDwgPanel.Width  = (size.Width - mToolbar.Width - 30) / 2;
      ncDwgPanel.Margin = new(0, 42, 0, 10);
    }
    else {
      ncDwgPanel.Height = size.Height / 2;
      ncDwgPanel.Margin = new(10, -10, 0, 10);
    }

    content.Children.Add(ncDwgPanel);
    DockPanel.SetDock(ncDwgPanel, mPortrait ? Dock.Right : Dock.Bottom);
    // The tab control is added last, so the dock panel lets it fill whatever space the toolbar,
    // title and drawing leave.
    content.Children.Add(MakeTabControl());
  }

  private void OnClick(int id) {
    // The command name is the text after the first '.' of the slot string.
    var cmd = (ECmd)Enum.Parse(typeof(ECmd), mToolbar.Cmds[id].Split('.')[1]);
    Execute(cmd);
  }

  private void OnPressed(int id) {
    if (mToolbar.Cmds[id] == '!' + ECmd.HighlightMicroJoint.ToS())
      HighlightWireJoints();
  }

  private          NCContour                   mSelContour;
  /// <summary>
  /// Holds the contours flagged IsSelected; it starts empty so the first SelectedContour set has a
  /// list to clear.
  /// </summary>
  private          List<NCContour>             mSelContours = new();
  private          List<NCSegment>             mSelSegments;
  private NCDwgEditor     mDwgEditor;
  private          PanAndZoomCtrl              mPanZoomCtrl;
  private LaserMethods    mLaserMethods;
  private List<string>    mOriginalLines;
  /// <summary>
  /// Set when the laser page line is changed; it decides whether ModifyLaserPage and Save act.
  /// </summary>
  private    bool         mPageModified;
  private    bool         mPortrait;
  /// <summary>
  /// Follows the selected tab index and decides whether right-clicks pick segments or contours.
  /// </summary>
  private    EMode        mMode;
  private    VerticalToolbar    mToolbar;
  private    TabControl         mTabcontrol;
}

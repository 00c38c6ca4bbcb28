/*
 * Builds a property panel for either a set of cut steps or one polyline corner, and writes the
 * user's edits back to them. Assigning CutSteps runs SetValues, and assigning CornerInfo runs
 * SetValues2. Each fills mTitle and the mContents rows, then DrawControls turns every row into a
 * header, a command button, or a label with an editor. Step editors write by property name through
 * SetProperty to every step in mTechs. Corner editors change the shared mCornerData, push it to
 * the polyline and rebuild the panel. Tech has to be set before the Delete button is used, since
 * its handler calls Tech.Unscrap.
 */
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using CAMLib;
using Flux.API;
using System.Windows;
using System.Linq;
using CUILib;

namespace Vulcan {
    /// <summary>
    /// Window showing the properties of the selected technology
    /// Let user edit the properties
    /// </summary>
    public class Glob : Window {

        /// <summary>
        /// Steps currently shown. Every editor writes to all of them, while the command buttons and
        /// most initial values read only mTechs[0].
        /// </summary>
        private List<CutStep> mTechs;
        /// <summary>
        /// Buttons built by DrawControls; the Activated and Deactivated handlers walk this list to
        /// attach or detach OnBtnClick.
        /// </summary>
        private List<Button> mBtns = new List<Button>();
        /// <summary>
        /// Corner being edited, as a node number and its polyline; corner code reads it with
        /// .Value, so it only works once CornerInfo has been set.
        /// </summary>
        private (short node, PlineCut pline )? mCornerInfo;
        /// <summary>
        /// Corner record picked by SetValues2; the corner editors change it and hand it to
        /// OverrideCornerTreatment.
        /// </summary>
        private PlineCut.CornerData mCornerData;
        /// <summary>
        /// Rows to draw. The key is the shown label. The property is a property name, an ECmd name
        /// for a button, or null for a header. The val is the current value, whose runtime type
        /// picks the editor.
        /// </summary>
        private List<(string key, string property, object val)> mContents;
        private string mTitle;

        public Glob() {
            WindowStartupLocation = WindowStartupLocation.Manual;
            Background = UILib.CtrlsPageBgrd;
            Foreground = UILib.MacSettingsInnerTxt;
            Style = ResUtils.GetResource("VulcanDialog") as Style;
            // AllowDrag is paired with DetachDrag in OnClosed.
            this.AllowDrag();
            // Detaches button handlers when the window loses focus and attaches them again when it
            // is active, so the command buttons act only while this window is active.
            Deactivated += (s, t) => {
                foreach (var b in mBtns) {
                    b.Click -= OnBtnClick;
                }
            };
            Activated += (s, t) => {
                foreach (var b in mBtns) {
                    // Removing before adding keeps each button at one handler, whether or not
                    // Deactivated ran before.
                    b.Click -= OnBtnClick;
                    b.Click += OnBtnClick;
                }
            };
        }

        protected override void OnClosed(EventArgs e) {
            base.OnClosed(e);
            this.DetachDrag();
        }

        /// <summary>
        /// Assigning builds the rows from these step objects and redraws the window; edits change
        /// the same objects held in the list.
        /// </summary>
        public List<CutStep> CutSteps {
            get => mTechs;
            set {
                mTechs = value;
                SetValues();
                DrawControls();
            }
        }

        /// <summary>
        /// OnBtnClick calls Unscrap on this for the Delete command, so it must be set first.
        /// </summary>
        public IStepCollection Tech {
            get; set;
        }

        /// <summary>
        /// Assigning switches the window to the corner layout; the node must exist in pline.Corners
        /// because SetValues2 looks it up with First.
        /// </summary>
        public (short node, PlineCut pline )? CornerInfo {
            get => mCornerInfo;
            set {
                mCornerInfo = value;
                SetValues2();
                DrawControls();
            }
        }

        /// <summary>
        /// True when the polyline has no corner overrules at all, counting every node and not only
        /// the one shown; a null list and an empty list count alike.
        /// </summary>
        private bool miAutoCompute => mCornerInfo!.Value.pline.CornerOverrules == null || mCornerInfo.Value.pline.CornerOverrules.Count == 0;

        private void DrawControls() {
            var stackPanel = new StackPanel() { Margin = new Thickness(2) };
            stackPanel.Children.Add(GetTitle());

            // A null property gives a header, a property that parses as an ECmd gives a button,
            // and anything else goes to GetControl, whose null result leaves the row out.
            foreach (var content in mContents) {
                UIElement element;
                string key = content.key;
                if (content.property != null) {
                    if (Enum.TryParse(content.property, out ECmd cmd)) {
                        var btn = new Button() {
                            Content = key,
                            FontSize = UILib.Size15,
                            Height = 30,
                            Tag = cmd,
                            Style = ResUtils.GetResource("RoundedBtnStyle") as Style,
                            HorizontalAlignment = HorizontalAlignment.Stretch,
                            Margin = new Thickness(5)
                        };
                        element = btn;
                        btn.Click += OnBtnClick;
                        mBtns.Add(btn);
                    } else {
                        element = GetControl(key, content.property, content.val);
                    }
                } else element = GetHeader(key);
                if (element != null) stackPanel.Children.Add(element);
            }
            // Replacing Content drops the old controls from the tree, which raises their Unloaded
            // handlers and detaches their change events.
            Content = stackPanel;
        }

        private void OnBtnClick(object sender, RoutedEventArgs e) {
            // Both commands act on the first step only. Delete needs its entity to be an E2Pline,
            // and flipping is done only for TraceCut or StitchCut.
            var cmd = (ECmd)(sender as Button).Tag;
            switch (cmd) {
                case ECmd.Delete:
                    var entity = mTechs[0].Entity as E2Pline;
                    if (entity != null) Tech.Unscrap(entity);
                    break;
                case ECmd.FlipDirection:
                    CutStep tech = mTechs[0];
                    if (tech is TraceCut tc) tc.Flip(true);
                    else if (tech is StitchCut stitch) stitch.Flip(true);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Builds one row with a fixed 100-wide label; the editor is the last DockPanel child, so
        /// it fills the rest. The local functions below capture property, val and numTxt, so each
        /// handler writes to its own row's property.
        /// </summary>
        private DockPanel GetControl(string key, string property, object val) {
            SpinControlTextBox numTxt = null;
            var dp = new DockPanel() { Margin = new Thickness(5) };
            dp.Children.Add(new TextBlock() { Text = key, TextAlignment = TextAlignment.Left, Width = 100, Margin = new Thickness(0, 0, 10, 0), FontSize = UILib.Size15 });
            // The string "LaserPathCut" comes from SetValues for a list of mixed step types; it
            // merges every step's page conditions by name and preselects one only when all steps
            // share a name.
            if (val != null && val.ToString() == "LaserPathCut") {
                CutConfig config = null;
                var ccs = new Dictionary<string, LaserCondition>();
                // Each step is cast to LaserPathCut here and below, so every step in mTechs has to
                // be one.
                string ccName = (mTechs[0] as LaserPathCut).CutCondition.Name;
                foreach (var tech in mTechs) {
                    config = tech.Config;
                    var pathCut = tech as LaserPathCut;
                    // Names A, A, B end with ccName "" after the third step, so nothing is
                    // preselected.
                    if (ccName != pathCut.CutCondition.Name) ccName = "";
                    if (config != null) {
                        // Uses the default page for material, thickness, film and surface
                        // treatment, and falls back to the best page; a step with no page adds
                        // nothing, and TryAdd keeps the first condition seen for a name.
                        var page = config.Machine.LaserDB.GetDefaultPage(config.Material, config.Thickness, config.Film, config.SurfaceTreatment)
                            ?? config.Machine.LaserDB.GetBestPage(config.Material, config.Thickness, config.Film, config.SurfaceTreatment);
                        if (page != null) {
                            foreach (LaserCondition cc in page.GetCCs()) {
                                ccs.TryAdd(cc.Name, cc);
                            }
                        }
                    }
                }
                var cBox = new ComboBox() { Height = 30, FontSize = UILib.Size15, ItemsSource = ccs, DisplayMemberPath = "Key", SelectedValuePath = "Value" };
                cBox.Unloaded += (s, t) => cBox.SelectionChanged -= OnSelectionChanged;
                // The handler is attached before the index is set below, so setting it also runs
                // OnSelectionChanged and writes that condition to every step.
                cBox.SelectionChanged += OnSelectionChanged;
                if (ccName != "") {
                    cBox.SelectedIndex = ccs.ToList().FindIndex(x => x.Key == ccName);
                }
                dp.Children.Add(cBox);
            } else {
                var element = GetValueControl();
                if (element != null) dp.Children.Add(element);
            }
            return dp;

            // Picks the editor by the runtime type of val: a bool, float, EPierce array,
            // LaserCondition, null or ECornerTreatment each get their own control, and any other
            // type gets none.
            UIElement GetValueControl() {
                if (val is bool v) return GetCheckBox(v);
                if (val is float f) {
                    numTxt = new SpinControlTextBox() { HorizontalAlignment = HorizontalAlignment.Stretch, Height = 30 };
                    // Every float has a minimum of 0, but only the four approach and joint
                    // properties get a maximum here.
                    numTxt.Min = 0;
                    switch (property) {
                        case "AppLength":
                            numTxt.Max = 25;
                            break;
                        case "AppRadius":
                            numTxt.Max = 25;
                            break;
                        case "AppAngle":
                            numTxt.Max = 180;
                            break;
                        case "WirejointWidth":
                            numTxt.Max = 25;
                            break;
                        default:
                            break;
                    }
                    // NaN marks a value that differs between steps; AppLength 5, 5 and 8 gives
                    // NaN, so the box is left without a value.
                    if (!float.IsNaN(f)) numTxt.Value = f;
                    // Param is the corner parameter. It goes to ParamValueChanged and can be
                    // edited only while overrides exist. Every other float is written to all
                    // steps.
                    if (property == "Param") {
                        numTxt.IsEnabled = !miAutoCompute;
                        numTxt.Unloaded += (s, t) => numTxt.ValueChanged -= ParamValueChanged;
                        numTxt.ValueChanged += ParamValueChanged;
                    }
                    else {
                        numTxt.Unloaded += (s, t) => numTxt.ValueChanged -= OnNumValueChanged;
                        numTxt.ValueChanged += OnNumValueChanged;
                    }
                    return numTxt;
                }
                if (val is EPierce[] ed) {
                    var dic = new Dictionary<EPierce, string>();
                    // Only array values that are named members of EPierce are offered.
                    foreach (var e in ed.Where(x => Enum.IsDefined(typeof(EPierce), x))) dic.Add(e, e.X());
                    var cBox = new ComboBox() { Height = 30, FontSize = UILib.Size15, ItemsSource = dic, DisplayMemberPath = "Value", SelectedValuePath = "Key" };
                    {
                        TraceCut traceCut = mTechs[0] as TraceCut;
                        PointCut pointCut = mTechs[0] as PointCut;

                        // Preselects the pierce only when all steps of that type share the first
                        // step's pierce; pierces P, P, Q give a count of 2, so nothing is
                        // selected.
                        if (traceCut != null) {
                            int countTraceCut = 1;
                            foreach (var tech in mTechs) {
                                if (tech is TraceCut tech1 && tech1.Pierce != traceCut.Pierce) {
                                    countTraceCut++;
                                }
                            }
                            if (countTraceCut == 1) {
                                cBox.SelectedValue = traceCut.Pierce;
                            }
                        }
                        else if (pointCut != null) {
                            int countPointCut = 1;
                            foreach (var tech in mTechs) {
                                if (tech is PointCut tech2 && tech2.Pierce != pointCut.Pierce) {
                                    countPointCut++;
                                }
                            }
                            if (countPointCut == 1) {
                                cBox.SelectedValue = pointCut.Pierce;
                            }
                        }
                        // With no shared pierce, or one missing from the list, the second entry is
                        // chosen. This runs before the handler is attached, so it does not write
                        // to the steps.
                        if (cBox.SelectedItem == null) {
                            cBox.SelectedIndex = 1;
                        }
                        cBox.Unloaded += (s, t) => cBox.SelectionChanged -= OnSelectionChanged4Pierce;
                        cBox.SelectionChanged += OnSelectionChanged4Pierce;
                        return cBox;

                    }
                }

                if (val is LaserCondition) {

                    CutConfig config = null;

                    var ccs = new Dictionary<string, LaserCondition>();

                    TraceCut traceCut = mTechs[0] as TraceCut;
                    StitchCut stitchCut = mTechs[0] as StitchCut;
                    ScrapCut scrapCut = mTechs[0] as ScrapCut;

                    // Counts start at 1 for the first step's type, and each step whose condition
                    // name differs from the first one's adds one; a count of 1 means every step
                    // shares that name.
                    int countTraceCut = traceCut != null ? 1 : 0;
                    int countStitchCut = stitchCut != null ? 1 : 0;
                    int countScrapCut = scrapCut != null ? 1 : 0;

                    foreach (var tech in mTechs) {
                        if ((tech as TraceCut) is TraceCut tech1 && tech1.CutCondition.Name != traceCut.CutCondition.Name) {
                            countTraceCut++;
                        }
                        else if ((tech as StitchCut) is StitchCut tech2 && tech2.CutCondition.Name != stitchCut.CutCondition.Name) {
                            countStitchCut++;
                        }
                        else if ((tech as ScrapCut) is ScrapCut tech3 && tech3.CutCondition.Name != scrapCut.CutCondition.Name) {
                            countScrapCut++;
                        }
                    }

                    // The list of conditions comes from the first step's config only.
                    if (traceCut == null) {
                        if (stitchCut != null) {
                            config = stitchCut.Config;
                        }
                        else if (scrapCut != null) {
                            config = scrapCut.Config;
                        }
                    }
                    else {
                        config = traceCut.Config;
                    }

                    if (config != null) {
                        var page = config.Machine.LaserDB.GetDefaultPage(config.Material, config.Thickness, config.Film, config.SurfaceTreatment);
                        page ??= config.Machine.LaserDB.GetBestPage(config.Material, config.Thickness, config.Film, config.SurfaceTreatment);
                        if (page != null) {
                            foreach (LaserCondition cc in page.GetCCs()) {
                                // Keys pass through X() both here and in the FindIndex lookups
                                // below, so the preselection compares keys built the same way.
                                ccs.Add(cc.Name.X(), cc);
                            }
                            var cBox = new ComboBox() { Height = 30, FontSize = UILib.Size15, ItemsSource = ccs, DisplayMemberPath = "Key", SelectedValuePath = "Value" };
                            cBox.Unloaded += (s, t) => cBox.SelectionChanged -= OnSelectionChanged;
                            cBox.SelectionChanged += OnSelectionChanged;
                            var list = ccs.ToList();
                            if (countTraceCut == 1) {
                                cBox.SelectedIndex = list.FindIndex(x => x.Key == traceCut.CutCondition.Name.X());
                            }
                            else if (countStitchCut == 1) {
                                cBox.SelectedIndex = list.FindIndex(x => x.Key == stitchCut.CutCondition.Name.X());
                            }
                            else if (countScrapCut == 1) {
                                cBox.SelectedIndex = list.FindIndex(x => x.Key == scrapCut.CutCondition.Name.X());
                            }
                            return cBox;
                        }
                    }
                    // With no config or page the row keeps only its label.
                    return null;
                }

                // EndJoint arrives as null when the steps differ, giving a check box with no
                // value.
                if (val == null) return GetCheckBox(null);

                if (val is ECornerTreatment ect) {
                    var dic = new Dictionary<ECornerTreatment, string>();
                    // Only the first seven values, in Enum.GetValues order, are offered.
                    foreach (var e in Enum.GetValues<ECornerTreatment>().Take(7)) {
                        dic.Add(e, e.X());
                    }
                    // Disabled while auto compute is on, so the treatment can be changed only when
                    // the polyline holds overrides.
                    var cBox = new ComboBox() { Height = 30, FontSize = UILib.Size15, ItemsSource = dic, DisplayMemberPath = "Value", SelectedValuePath = "Key", SelectedValue = ect, IsEnabled = !miAutoCompute };
                    cBox.Unloaded += (s, t) => cBox.SelectionChanged -= OnSelectionChangedTreatment;
                    cBox.SelectionChanged += OnSelectionChangedTreatment;
                    return cBox;
                }
                return null;
            }

            // The AutoCompute row switches the corner override; any other check box writes
            // IsChecked, which may be null, to every step.
            CheckBox GetCheckBox(bool? val) {
                var cb = new CheckBox() { IsChecked = val };
                if (property == "AutoCompute") {
                    cb.Unloaded += (s, t) => cb.Click -= OnCheckBoxClickAutoCompute;
                    cb.Click += OnCheckBoxClickAutoCompute;
                }
                else {
                    cb.Unloaded += (s, t) => cb.Click -= OnCheckBoxClick; ;
                    cb.Click += OnCheckBoxClick;
                }
                return cb;
            }

            // Writes by reflection to every step, using the property name captured for this row.
            void UpdateValue(object value) {
                foreach (var tech in mTechs) {
                    SetProperty(tech, property, value);
                }
            }

            void OnSelectionChanged(object sender, SelectionChangedEventArgs e) {
                var ccBox = sender as ComboBox;
                UpdateValue(ccBox.SelectedValue);
            }

            void OnNumValueChanged() {
                // Converted to float, the type the float-valued properties hold.
                UpdateValue(Convert.ToSingle(numTxt.Value));
            }

            void OnSelectionChanged4Pierce(object sender, SelectionChangedEventArgs e) {
                var ccBox = sender as ComboBox;
                UpdateValue((EPierce)ccBox.SelectedValue);
            }

            void OnCheckBoxClick(object sender, RoutedEventArgs e) {
                var cb = sender as CheckBox;
                UpdateValue(cb.IsChecked);
            }

            void ParamValueChanged() {
                // Only Param changes, but the whole record, treatment included, is passed to the
                // polyline.
                mCornerData.Param = (float)numTxt.Value;
                mCornerInfo.Value.pline.OverrideCornerTreatment(mCornerData);
            }
        }

        private void OnSelectionChangedTreatment(object sender, SelectionChangedEventArgs e) {
            var ccBox = sender as ComboBox;
            mCornerData.Treatment = (ECornerTreatment)ccBox.SelectedValue;
            // The rebuild is needed because whether a Param row appears, and its label, depend on
            // the treatment.
            mCornerInfo.Value.pline.OverrideCornerTreatment(mCornerData);
            RefreshCornerInfoUI();
        }

        private void OnCheckBoxClickAutoCompute(object sender, RoutedEventArgs e) {
            var cb = sender as CheckBox;
            var pline = mCornerInfo.Value.pline;
            var autoCompute = cb.IsChecked ?? false;
            // Acts only when the box disagrees with the polyline: checking removes this node's
            // override, and unchecking overrides it with the current corner data. The panel is
            // rebuilt in both cases.
            if (miAutoCompute != autoCompute) {
                if (autoCompute) pline.RemoveCornerTreatmentOverride(mCornerData.Node);
                else pline.OverrideCornerTreatment(mCornerData);
            }
            RefreshCornerInfoUI();
        }

        private TextBlock GetHeader(string text) {
            return new TextBlock() {
                Text = text,
                Height = 30,
                Background = UILib.RoundedBtnBgrd,
                Foreground = UILib.TextBrush,
                FontSize = UILib.Size15,
                Padding = new Thickness(5, 5, 0, 0)
            };
        }


        private TextBlock GetTitle() {
            return new TextBlock() {
                Text = mTitle,
                FontSize = UILib.Size17,
                FontWeight = FontWeights.Bold,
                HorizontalAlignment = HorizontalAlignment.Left,
                Margin = new Thickness(5)
            };
        }

        private void RefreshCornerInfoUI() {
            // Rebuilds from the polyline, so the enabled state and the Param row follow its
            // current overrides.
            Content = null;
            SetValues2();
            DrawControls();
        }

        /// <summary>
        /// An unknown name gives a null PropertyInfo and nothing happens; a value of the wrong type
        /// makes SetValue throw.
        /// </summary>
        private void SetProperty(object obj, string name, object value) {
            var pInfo = obj.GetType().GetProperty(name);
            pInfo?.SetValue(obj, value);
        }

        private void SetValues() {
            // The type-specific layouts are used only when the steps share exactly one runtime
            // type; lists with more than one type get the single condition row at the end.
            if (mTechs.Select(a => a.GetType()).Distinct().Count() == 1) {
                var tech = mTechs[0];
                TraceCut tcut; ScrapCut scut; StitchCut stcut; PointCut pcut;
                if ((tcut = tech as TraceCut) is not null) {
                    mTitle = EMsg.LaserCut.X();
                    var traceCuts = mTechs.Select(a => a as TraceCut);
                    // Mixed float values become NaN, while mixed EndJoint values become null.
                    mContents = new(10) {
                        (ECmd.FlipDirection.X(), ECmd.FlipDirection.ToString(), null),
                        (EMsg.Pierce.X(), "Pierce", tcut.Config.Machine.LaserDB.AvailablePierces),
                        (EMsg.CutCondition.X(), "CutCondition", tcut.CutCondition),
                        (EMsg.Approach.X(), null, null),
                        (EMsg.ApproachLength.X(), "AppLength", traceCuts.Any(a => a.AppLength != tcut.AppLength) ? float.NaN : tcut.AppLength),
                        (EMsg.ApproachRadius.X(), "AppRadius", traceCuts.Any(a => a.AppRadius != tcut.AppRadius) ? float.NaN : tcut.AppRadius),
                        (EMsg.ApproachAngle.X(), "AppAngle", traceCuts.Any(a => a.AppAngle != tcut.AppAngle) ? float.NaN : tcut.AppAngle),
                        (EMsg.Microjoint.X(), null, null),
                        (EMsg.Microjoint.X(), "EndJoint", traceCuts.Any(a => a.EndJoint != tcut.EndJoint) ? null : tcut.EndJoint),
                        (EMsg.MicrojointWidth.X(), "WirejointWidth", traceCuts.Any(a => a.WirejointWidth != tcut.WirejointWidth) ? float.NaN : tcut.WirejointWidth)
                    };
                    return;
                }
                else if ((scut = tech as ScrapCut) is not null) {
                    mTitle = EMsg.ScrapCut.X();
                    var scraps = mTechs.Select(a => a as ScrapCut);
                    mContents = new(4) {
                        (ECmd.Delete.X(), ECmd.Delete.ToString(), null),
                        (EMsg.CutCondition.X(), "CutCondition", scut.CutCondition),
                        (EMsg.ApproachLength.X(), "AppLength", scraps.Any(a => a.AppLength != scut.AppLength) ? float.NaN : scut.AppLength),
                        (EMsg.ScrapGridSize.X(), "GridSize", scraps.Any(a => a.GridSize != scut.GridSize) ? float.NaN : scut.GridSize),
                    };
                    return;
                }
                else if ((stcut = tech as StitchCut) is not null) {
                    mTitle = EMsg.StitchCut.X();
                    mContents = new(2) {
                        (ECmd.FlipDirection.X(), ECmd.FlipDirection.ToString(),  null),
                        (EMsg.CutCondition.X(), "CutCondition", stcut.CutCondition)
                    };
                    return;
                }
                else if ((pcut = tech as PointCut) is not null) {
                    mTitle = EMsg.PointCut.X();
                    mContents = new(1) {
                        (EMsg.Pierce.X(), "Pierce", pcut.Config.Machine.LaserDB.AvailablePierces)
                    };
                    return;
                }
                // A single type other than these four leaves mTitle and mContents as they were.
                return;
            }
            mTitle = EMsg.LaserPathCut.X();
            mContents = new(1) {
                (EMsg.CutCondition.X(), "CutCondition", "LaserPathCut")
            };
        }

        private void SetValues2() {
            mTitle = EMsg.CornerTreatment.X();
            var data = mCornerInfo.Value;
            // First throws if no corner has the node.
            mCornerData = data.pline.Corners.First(x => x.Node == data.node);
            var cornerTreatment = mCornerData.Treatment;
            mContents = new(2) {
                (EMsg.AutoCompute.X(), EMsg.AutoCompute.ToString(), miAutoCompute),
                (EMsg.Treatment.X(), "Treatment", cornerTreatment)
            };
            var name = "";
            // Rounded and Arced add a Radius row, Dwell and Backup add a DwellTime row, and any
            // other treatment adds no Param row.
            switch (cornerTreatment) {
                case ECornerTreatment.Rounded:
                case ECornerTreatment.Arced:
                    name = EMsg.Radius.X();
                    break;
                case ECornerTreatment.Dwell:
                case ECornerTreatment.Backup:
                    name = EMsg.DwellTime.X();
                    break;
                default:
                    break;
            }
            if (LangUtils.IsBlank(name)) return;
            mContents.Add((name, "Param", mCornerData.Param));
        }
    }
}

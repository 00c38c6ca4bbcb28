/*
 * Builds a touch-friendly WPF settings editor by reflecting over one settings object or a list of
 * them. The constructor turns each object, and each complex-typed public property inside it, into
 * a radio-button tab in mPanel. CheckAndRemove renders every tab once through Refresh and drops
 * those that yield only headers; Init then checks the first tab, whose Checked handler calls
 * Refresh. Refresh clears mContent and mCmds, walks the object's properties in order with per-type
 * filters and group headers, and MakeControl hands each property to a combo box, check box, text
 * box, list or table builder. Edits write back through PropertyInfo.SetValue or two-way bindings,
 * and many call Refresh again, rebuilding every row, with shared page state in mContent, the
 * expander counters, mPLCKeysInfo, the static user level and AxisAddressKeyboard.UsedAddresses.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Threading;
using System.Collections;
using Flux.API;
using CUILib;
using CAMLib;
using Vulcan;

namespace PelbeRex {
    /// <summary>
    /// Rows live in mContent and commands in mCmds, and each Refresh clears both; the tab buttons
    /// in mPanel stay for the page's lifetime, apart from those CheckAndRemove prunes.
    /// </summary>
    public class AllSettings : Grid {
        /// <summary>
        /// obj is either one settings object or an IList of them. In a list, an AxisSettings
        /// becomes one tab named after its axis, a PLCSettings is split into three tabs and a
        /// TechnologySettings into five, and anything else gets a numbered tab. A single object
        /// goes to AddTabItem with no parent and iAdd false, so it gets no button of its own; only
        /// its complex-typed properties with non-empty captions appear as tabs.
        /// </summary>
        public AllSettings(object obj) {
            {   // controls
                mObject = obj;
                // On a simulated machine Refresh keeps the content clickable for every role and
                // builds no command buttons, and the exhaust and PLC key-state cells in the tables
                // ignore touches.
                miDemo = Vulcan.Settings.Machine is SimMachine;

                var listOfObjs = mObject as IList;
                if (listOfObjs != null) {
                    foreach (var item in listOfObjs) {
                        var setting = item as AxisSettings;
                        if(setting != null) lb(item, setting.AxisName);
                        else {
                            var plcSetting = item as PLCSettings;
                            if(plcSetting != null) {
                                // Each of the three PLC sub-objects becomes a separate top-level
                                // tab captioned by the translated SettingType value.
                                lb(plcSetting.PLCOptions, CUILib.Extensions.X(SettingType.PLCOptions));
                                lb(plcSetting.MiscControlParams, CUILib.Extensions.X(SettingType.MiscControlParams));
                                lb(plcSetting.PLCKeys, CUILib.Extensions.X(SettingType.PLCKeys));
                            }
                            else {
                                var techSetting = item as TechnologySettings;
                                if(techSetting != null) {
                                    // The five technology sub-objects each get their own tab, with
                                    // captions taken from X for the keys given here.
                                    lb(techSetting.AnalogMeasurementScaling, CUILib.Extensions.X(16));
                                    lb(techSetting.MFunctionSettings, CUILib.Extensions.X(15));
                                    lb(techSetting.LaserTechSettings, CUILib.Extensions.X(3));
                                    lb(techSetting.ExhaustSystem, CUILib.Extensions.X(14));
                                    lb(techSetting.MachineDatabase, CUILib.Extensions.X(18));
                                }
                                else {
                                    // An empty name makes lb use the next value of the static
                                    // counter, so unrecognised items are captioned 1, 2, 3 and
                                    // onwards across all instances of this class.
                                    lb(item, "");
                                }
                            }
                        }
                    }
                }
                else AddTabItem(mObject, " ");

                Children.Add(mDockPanel);
                mPanel.Margin = new Thickness(0, 15, 0, 0);
                mDockPanel.Add(mContentPanel);
                // mContentBorder is added last, so as the DockPanel's last child it fills the
                // space left after the tab column and the right-docked command column.
                mContentPanel.Add(mPanel).Add(mCmds, Dock.Right).Add(mContentBorder);

                // mContent, the StackPanel that Refresh fills with rows, scrolls in both
                // directions inside the rounded border.
                var scv = new ScrollViewer { Content = mContent, HorizontalScrollBarVisibility = ScrollBarVisibility.Auto, VerticalScrollBarVisibility = ScrollBarVisibility.Auto, VerticalAlignment = VerticalAlignment.Stretch, Style = ResUtils.GetResource("ScrollViewerStyle") as Style };
                // Handling boundary feedback stops WPF from shifting the whole window when a touch
                // pan runs past the end of the content.
                scv.ManipulationBoundaryFeedback += new EventHandler<ManipulationBoundaryFeedbackEventArgs>(OnManipulationBoundaryFeedback);
                // PanningMode.Both lets touch drags scroll the settings list horizontally and
                // vertically.
                ScrollViewer.SetPanningMode(scv, PanningMode.Both);
                mContentBorder.Child = scv;
                mContentBorder.Background = UILib.MacSettingsInnerBgrd;
                mCmds.Background = Brushes.Transparent;

                // CheckAndRemove must run before Init: it renders every tab to prune the empty
                // ones, and Init then checks the first surviving tab so the visible page is
                // rebuilt for it.
                CheckAndRemove();
                Init();

                Unloaded += (s,t) => { scv.ManipulationBoundaryFeedback -= new EventHandler<ManipulationBoundaryFeedbackEventArgs>(OnManipulationBoundaryFeedback); };
            }
        }

        /// <summary>
        /// Creates one radio button per object and recurses into the object's ordered public
        /// properties, so nested settings objects become further tabs in the same flat mPanel list.
        /// The button's Tag keeps the object, which OnTabControlSelectionChanged and CheckAndRemove
        /// pass to Refresh. A null object ends the recursion, so a null property yields no tab.
        /// </summary>
        void AddTabItem(object a, string name, RadioButton parent = null, bool iAdd = false) {
            if (a == null) return;

            // Top-level items from lb take their caption from a public instance property called
            // Name when the type has one; a non-string value there leaves the caption null.
            if (iAdd) {
                var propNameInfo = a.GetType().GetProperty("Name", BindingFlags.Instance | BindingFlags.Public);
                if(propNameInfo != null) name = propNameInfo.GetValue(a) as string;
            }
            var rbtn = new RadioButton { Content = name, Tag = a, Style = GetStyle("MainBtnStyle") };
            rbtn.Checked += OnTabControlSelectionChanged;
            rbtn.Unloaded += (s, t) => { rbtn.Checked -= OnTabControlSelectionChanged; };

            // && binds tighter than ||, so a button is shown when it is top level (iAdd) or has
            // both a parent and a non-empty caption. The root of a single non-list object, with no
            // parent and iAdd false, is not shown, but its children still are.
            if (parent != null && name != "" || iAdd) {
                mPanel.Children.Add(rbtn);
            }

            var classType = a.GetType();
            var pis = classType.GetPropertiesByOrder(BindingFlags.Instance | BindingFlags.Public);
            foreach (var pi in pis) {
                // Only complex-typed properties recurse: property types whose name contains Tuple
                // or appears in sTypes are leaf values rendered inside a page, and the properties
                // of EAppType arrays, FinishRule arrays and Section or Splitter lists are not
                // opened further. Each child tab is captioned with the property's translated name
                // and has rbtn as its parent.
                if(!pi.PropertyType.Name.Contains("Tuple") && classType != typeof(Sheaf.EAppType[]) && classType != typeof(Flux.API.FinishRule[]) && classType != typeof(List<Section>) && classType != typeof(List<Splitter>) && sTypes.IndexOf(pi.PropertyType.Name) < 0) AddTabItem(pi.GetValue(a, null), pi.XLTranslate(), rbtn);
            }
        }

        /// <summary>
        /// Renders each tab's object once and collects the tabs whose page holds only Border
        /// children, that is group headers without any control rows. An empty page matches too,
        /// since 0 equals 0. Removal happens after the loop because changing mPanel.Children while
        /// enumerating it would throw. The last Refresh leaves that tab's rows in mContent until
        /// Init selects the first tab.
        /// </summary>
        void CheckAndRemove() {
            var lst = new List<RadioButton>();
            foreach(var item in mPanel.Children.OfType<RadioButton>()) {
                Refresh(item.Tag);
                if (mContent.Children.Count == mContent.Children.OfType<Border>().Count()) lst.Add(item);
            }
            foreach (var remItem in lst) mPanel.Children.Remove(remItem);
        }

        /// <summary>
        /// Caches styles by resource key so each FindResource lookup happens once per page;
        /// FindResource throws for a missing key, and a resource that is not a Style is cached as
        /// null.
        /// </summary>
        Style GetStyle(string resName) {
            Style result;
            if (mStyles.TryGetValue(resName, out result)) return result;
            return mStyles[resName] = Application.Current.FindResource(resName) as Style;
        }

        /// <summary>
        /// Checking the first tab raises its Checked event, which calls Refresh for that tab's
        /// object; when no tab survived pruning nothing is shown.
        /// </summary>
        void Init() {
            mDockPanel.Background = UILib.MacSettingsOuterBgrd;

            if (mPanel.Children.Count > 0) (mPanel.Children[0] as RadioButton).IsChecked = true;
        }

        /// <summary>
        /// A property without a setter is read-only. Otherwise a LevelAttribute makes it read-only
        /// while the static user level is below the required level, e.g. a required level of 2
        /// against the starting sUserLevel of -1; without the attribute it is editable.
        /// </summary>
        bool IsReadOnly(PropertyInfo pi) {
            if (!pi.CanWrite) return true;

            var iRetVal = false;
            var attrLevel = pi.GetCustomAttribute<LevelAttribute>();
            if (attrLevel != null) iRetVal = sUserLevel < attrLevel.Level;

            return iRetVal;
        }

        /// <summary>
        /// Builds the grey unit caption used for unit strings taken from the property lists in
        /// MakeTextBox.
        /// </summary>
        System.Windows.FrameworkElement MakeAttribLabel(string unit) {
            var res = new TextBlock { Margin = new Thickness(2), VerticalAlignment = VerticalAlignment.Center, Foreground = UILib.MacSettingsUnitTxt, FontSize = 20 };
            res.Text = unit;
            return res;
        }

        /// <summary>
        /// Builds the trailing cell of a row from an attribute: null gives a blank spacer that
        /// keeps rows aligned, a MeasureAttribute gives the unit legend from Vulcan.Settings, and a
        /// LevelAttribute gives its required level as a number over a grey disc, placed beside
        /// controls the current user cannot edit. Any other attribute type returns null.
        /// </summary>
        System.Windows.FrameworkElement MakeAttribLabel(Attribute attr) {            
            if (attr == null) return new TextBlock { Text = " ", Margin = new Thickness(2), VerticalAlignment = VerticalAlignment.Center };
            var output = new TextBlock { Margin = new Thickness(2), VerticalAlignment = VerticalAlignment.Center, Foreground = UILib.MacSettingsUnitTxt, FontSize = 20 };
            if (attr is MeasureAttribute) {
                output.Text = Vulcan.Settings.GetUnitLegend(attr as MeasureAttribute);
                return output;
            }
            else if (attr is LevelAttribute) {
                output.Text = (attr as LevelAttribute).Level.ToString();
                output.TextAlignment = TextAlignment.Center;
                output.Width = output.Height = 30;
                output.Margin = new Thickness(2, 7, 2, 2);
                var panel = new Grid();
                panel.Children.Add(new Ellipse { Width = 25, Height = 25, Fill = Brushes.Gray });
                panel.Children.Add(output);
                return panel;
            }
            return null;
        }

        /// <summary>
        /// Creates the Advanced toggle handled by OnAdvancedBoxClick. Tag stores !iReadOnly and the
        /// handler negates it again, so advanced rows become clickable exactly when iReadOnly was
        /// true, as it is by default. The box is added straight to mContent, so it appears at the
        /// current end of the page.
        /// </summary>
        CheckBox MakeCheckBox(string name, double left = 4.0, bool iReadOnly = true, bool iChecked = false) {
            var panel = new StackPanel { Orientation = Orientation.Horizontal, Margin = new Thickness(left, 4, 4, 4), HorizontalAlignment = HorizontalAlignment.Left };

            var cb = new CheckBox { VerticalContentAlignment = VerticalAlignment.Center, Content = name.X(), Margin = new Thickness(5, 5, -Vulcan.Settings.ScreenSize.Width, 0), Background = UILib.CtrlBgrd, IsEnabled = true, Tag = !iReadOnly, Width = 430, HorizontalAlignment = HorizontalAlignment.Right, FontSize = 19, IsChecked = iChecked };
            panel.Add(cb);
            mContent.Add(panel);
            return cb;
        }

        /// <summary>
        /// Builds a row for a bool property. The 408 left margin takes the place of the 400-wide
        /// label other rows carry, and the check box shows the caption itself.
        /// </summary>
        void MakeCheckBox(object o, PropertyInfo pi, string name) {
            var panel = new StackPanel { Orientation = Orientation.Horizontal, Margin = new Thickness(408, 4, 4, 4), HorizontalAlignment = HorizontalAlignment.Left };

            // Rows of MachineSettings and the IsProductionPlan display flag respond to touch only
            // for the Setter role.
            if (o is MachineSettings || (o is DisplaySettings && pi.Name == "IsProductionPlan"))
                panel.IsHitTestVisible = Lib.UserRole == Lib.EUserRole.Setter;

            // These properties are advanced rows: tagged so OnAdvancedBoxClick and Regen can find
            // them, and collapsed until one of those shows them.
            string[] pNames = { "BackCutOpenPlines", "LimitSwitch", "Spindle", "MeasurementAxis", "Modulo360Axis", "Modulo360AxisShortWay", "GantryAxis", "Handwheel", "ReferenceSwitch", "Modulo360SyncAxis", "SyncAxisWithAbsEncoder", "SpeedLimitControl", "AxisLetter", "SystemControlledAxisReference" };
            if (pNames.Contains(pi.Name)) {
                panel.Tag = "AdvancedStkPanel";
                panel.Visibility = Visibility.Collapsed;
            }

            CheckBox cb = new CheckBox { VerticalContentAlignment = VerticalAlignment.Center, Content = name, Margin = new Thickness(10, 0, 0, 0), Background = UILib.CtrlBgrd, IsEnabled = !IsReadOnly(pi), HorizontalAlignment = HorizontalAlignment.Right, FontSize = 19 };
            panel.Add(cb);
            if(!cb.IsEnabled) {
                cb.Foreground = UILib.DimBrush;
                cb.Background = UILib.UIReadOnlyBgrd;
            }
            // The initial state is set before the Checked and Unchecked handlers are attached
            // below, so loading the value neither writes it back nor redraws.
            cb.IsChecked = (bool)pi.GetValue(o);

            // Only properties marked with RegenAttribute redraw the page after a toggle.
            bool regen = pi.GetCustomAttribute<RegenAttribute>() != null;
            // Writes true, then applies axis rules: for an AxisSettings, switching on
            // Modulo360AxisShortWay also switches on Modulo360Axis, and switching on
            // SystemControlledAxisReference sets HomingMode to HomeSwitch.
            void onChecked(object sender, RoutedEventArgs e) {
                SetValue(o, pi, true);

                var axisSetting = o as AxisSettings;
                // isAxisSetting is true when o is not an AxisSettings, so the !isAxisSetting
                // checks below apply only to axis settings.
                var isAxisSetting = axisSetting == null;

                if (pi.Name == "Modulo360AxisShortWay") {
                    if (!isAxisSetting && axisSetting.Modulo360AxisShortWay) axisSetting.Modulo360Axis = true;
                }
                else if (pi.Name == "SystemControlledAxisReference") {
                    if (!isAxisSetting && axisSetting.SystemControlledAxisReference) axisSetting.HomingMode = AxisSettings.EHomingMode.HomeSwitch;
                }

                Regen();
            }

            // Writes false and redraws; unticking IsProductionPlan also clears the global
            // Vulcan.Settings.IsProductionPlanActive flag, which MakeTextBox reads to decide
            // whether the X and Y start positions are shown.
            void onUnchecked(object sender, RoutedEventArgs e) {
                SetValue(o, pi, false);
                Regen();

                if (pi.Name == "IsProductionPlan") {
                    Vulcan.Settings.IsProductionPlanActive = false;
                }
            }

            cb.Checked += onChecked;
            cb.Unchecked += onUnchecked;
            cb.Unloaded += (s, t) => { cb.Checked -= onChecked; cb.Unchecked -= onUnchecked; };

            // Redraws only for RegenAttribute properties. For the four listed names Refresh is
            // called with iChecked true, so the rebuilt Advanced box starts ticked and the code
            // below makes the advanced rows match it. The panels are looked up after Refresh
            // because Refresh replaced every row in mContent.
            void Regen() {
                if (regen) {
                    bool redrawHomingMode = pi.Name == "Modulo360AxisShortWay" || pi.Name == "GantryAxis" || pi.Name == "SystemControlledAxisReference" || pi.Name == "IsCalibrationOn";
                    Refresh(o, redrawHomingMode);

                    if (redrawHomingMode) {
                        var stackPanels = mContent.Children.OfType<StackPanel>();
                        var expertPanels = stackPanels.Where(x => x.Tag?.ToString() == "AdvancedStkPanel").ToList();
                        // For MiscControlParams the advanced rows follow calibration: shown while
                        // IsCalibrationOn is false and hidden while it is true.
                        if(o is MiscControlParams miscParams) {
                            expertPanels.ForEach(x => x.Visibility = miscParams.IsCalibrationOn ? Visibility.Collapsed : Visibility.Visible);
                            return;
                        }
                        // For other objects all advanced rows become visible, but only the Setter
                        // role can touch them.
                        foreach (var expertModePanel in expertPanels) {
                            expertModePanel.Visibility = Visibility.Visible;
                            expertModePanel.IsHitTestVisible = Lib.UserRole == Lib.EUserRole.Setter;
                        }

                        // For an axis, HomingMode and DriveHomingMode are alternatives: a
                        // system-controlled axis reference shows the drive homing row and hides
                        // the homing row, and the reverse otherwise. Each lookup stops if its row
                        // was not built.
                        if (!(o is AxisSettings axisSettings)) return;

                        var homingModePanel = stackPanels.FirstOrDefault(x => x.Tag?.ToString() == "HomingModePanel");
                        if (homingModePanel == null) return;

                        homingModePanel.Visibility = axisSettings.SystemControlledAxisReference ? Visibility.Collapsed : Visibility.Visible;

                        var driveHomingModePanel = stackPanels.FirstOrDefault(x => x.Tag?.ToString() == "DriveHomingModePanel");
                        if (driveHomingModePanel == null) return;

                        driveHomingModePanel.Visibility = axisSettings.SystemControlledAxisReference ? Visibility.Visible : Visibility.Collapsed;
                    }
                }
            }
            // Disabled check boxes get the level badge showing which user level could change them.
            if(!cb.IsEnabled) panel.Add(MakeAttribLabel(pi.GetCustomAttribute<LevelAttribute>()));
            mContent.Add(panel);
        }

        /// <summary>
        /// Adds a button to the right-hand command column that invokes a parameterless Cmd method
        /// on the object, then redraws the page if the method carries RegenAttribute.
        /// </summary>
        void MakeCmdButton(object o, MethodInfo info, string name) {
            var btn = new Button() { Content = name.X(), Style = GetStyle("BtnStyle") };

            btn.Margin = new Thickness(10);
            mCmds.Add(btn);
            void onClick(object sender, RoutedEventArgs e) {
                info.Invoke(o, null);
                if (info.GetCustomAttribute<RegenAttribute>() != null) Refresh(o);
            }
            btn.Click += onClick;
            btn.Unloaded += ((s, t) => { btn.Click -= onClick; });
        }

        /// <summary>
        /// Builds a labelled combo box for an enum property. items holds the translated captions
        /// shown; when flag is set, lst holds the matching subset of enum values and SelectedIndex
        /// maps into lst, otherwise it maps straight into evals. The stored value picks the initial
        /// entry, a missing one falls back to a per-enum default, and a new pick writes back and
        /// may redraw the page or re-register axis addresses.
        /// </summary>
        void MakeComboBox(object o, PropertyInfo pi, string name) {
            var panel = new StackPanel { Orientation = Orientation.Horizontal, Margin = new Thickness(4) };

            var proppName = pi.Name;
            // In MachineSettings only the LoadingType combo responds to touch.
            if (o is MachineSettings) panel.IsHitTestVisible = proppName == "LoadingType";
            var isHomingMode = proppName == "HomingMode";
            var isDriveHomingMode = proppName == "DriveHomingMode";

            // Properties named in pNames are locked while a machine program is running, see below.
            string[] pNames = { "LoadingType", "DatabaseType" };
            // ElemSortStart and ElemSortDirection are advanced rows; the homing rows are tagged so
            // Regen can find and swap them.
            if (proppName == "ElemSortStart" || proppName == "ElemSortDirection") {
                panel.Tag = "AdvancedStkPanel";
                panel.Visibility = Visibility.Collapsed;
            }
            else if (isHomingMode) panel.Tag = "HomingModePanel";
            else if (isDriveHomingMode) panel.Tag = "DriveHomingModePanel";

            // A method named Get<Property>Values, e.g. GetHomingModeValues, can narrow the choices
            // at run time; its result replaces the full enum list only when IsVector reports an
            // element type equal to the property's enum type.
            System.Reflection.MethodInfo method = o.GetType().GetMethod("Get" + proppName + "Values");
            var evals = (IList)Enum.GetValues(pi.PropertyType);
            if (method != null && method.ReturnType.IsVector(out Type elType) && elType == pi.PropertyType)   // enum values decided at run-time
            {
                evals = method.Invoke(o, null) as IList;
            }
            var items = new List<string>();
            var lst = new List<object>();
            var flag = false;
            var axisSetting = o as AxisSettings;
            bool hasAxisSetting = axisSetting != null;
            var machineSetting = o as MachineSettings;
            var isAdmin = Lib.UserRole == Lib.EUserRole.Setter;

            // The LPC1 and LPC2 axes offer only the values at positions 0 and 2 of evals for their
            // connection.
            if(hasAxisSetting && proppName == "AxisConnection" && (axisSetting.AxisName == "LPC1" || axisSetting.AxisName == "LPC2")) {
                flag = true;
                items.Add(((AxisSettings.EAxisAddress)evals[0]).X());
                items.Add(((AxisSettings.EAxisAddress)evals[2]).X());
                lst.Add(evals[0]);
                lst.Add(evals[2]);
            }
            else if(hasAxisSetting && isHomingMode) {
                flag = true;
                for (int i = 0; i < evals.Count; i++) {
                    if (axisSetting.AxisConnection == 0 && i == 2) continue;
                    else {
                        items.Add(((AxisSettings.EHomingMode)evals[i]).X());
                        lst.Add(evals[i]);
                    }
                }
            }
            else if (hasAxisSetting && isDriveHomingMode) {
                flag = true;
                for (int i = 0; i < evals.Count; i++) {
                    var item = (AxisSettings.EHomingMode)evals[i];
                    if (i != 2 && i != 3) {
                        items.Add(item.X());
                        lst.Add(evals[i]);
                    }
                }
            }
            else if (hasAxisSetting && proppName == "HomingDirectionAndSequence") {
                for (int i = 0; i < evals.Count; i++) {
                    var item = (AxisSettings.EHomingSequence)evals[i];
                    if (i > 5) break;
                    items.Add(item.X());
                }
            }
            else if(proppName == "LoadingType" && machineSetting != null) {
                flag = true;
                for (int i = 0; i < evals.Count; i++) {
                    if (!isAdmin && (i == 1 || i == 3)) continue;

                    items.Add(((MachineSettings.ELoadingType)evals[i]).X());
                    lst.Add(evals[i]);
                }
            }
            else {
                for (int i = 0; i < evals.Count; i++) items.Add(((Enum)evals[i]).X());
            }

            // Read-only follows IsReadOnly, and LoadingType or DatabaseType are additionally
            // locked while a program runs.
            var cb = new ComboBox { ItemsSource = items, IsReadOnly = IsReadOnly(pi) };
            if ((Vulcan.Settings.Machine.IsProgramRunning) && pNames.Contains(proppName)) {
                cb.IsReadOnly = true;
            }

            // The initial visibility of the two homing rows mirrors what Regen sets after
            // SystemControlledAxisReference changes.
            if (isHomingMode) {
                if (hasAxisSetting && axisSetting.SystemControlledAxisReference) panel.Visibility = Visibility.Collapsed;
            }
            else if (isDriveHomingMode) {
                if (hasAxisSetting && !axisSetting.SystemControlledAxisReference) panel.Visibility = Visibility.Collapsed;
            }
            if (cb.IsReadOnly) {
                cb.IsEnabled = false;
                cb.Foreground = UILib.DimBrush;
                cb.Background = UILib.UIReadOnlyBgrd;
            }
            // indx is the stored value's position in the list the combo shows, or -1 if it is
            // absent. The homing sequence is looked up by absolute value, so a stored -3 selects
            // the same entry as 3.
            var indx = flag ? lst.IndexOf(pi.GetValue(o)) : evals.IndexOf(pi.GetValue(o));
            if (proppName == "HomingDirectionAndSequence") indx = evals.IndexOf((AxisSettings.EHomingSequence)Math.Abs((int)axisSetting.HomingDirectionAndSequence));
            // When the stored value is missing from a filtered list, the first entry's name picks
            // the enum family, tried in the order EAxisAddress, EHomingMode, ELoadingType. For
            // address and loading type the first entry is written only if it equals the stored
            // value, otherwise nothing is selected; a homing mode mismatch also shows an error
            // toast, while drive homing mode is forced to SetCurrentPosition at index 2.
            if (indx == -1 && flag) {
                indx = 0;
                var en1 = lst[0].ToString();
                if (Enum.TryParse(typeof(AxisSettings.EAxisAddress), en1, out object axisEnum)) {
                    if (axisSetting.AxisConnection == (AxisSettings.EAxisAddress)axisEnum) SetValue(o, pi, axisEnum);
                    else indx = -1;
                }
                else if (Enum.TryParse(typeof(AxisSettings.EHomingMode), en1, out object axisHomingMode)) {
                    if (isHomingMode) {
                        if (axisSetting.HomingMode == (AxisSettings.EHomingMode)axisHomingMode) {
                            SetValue(o, pi, axisHomingMode);
                        }
                        else indx = -1;

                        if (indx == -1) Toast.Error(CAMLib.EMsg.ErrorHomingMode.X(), 3000);
                    }
                    else if(isDriveHomingMode) {
                        indx = 2;
                        SetValue(o, pi, AxisSettings.EHomingMode.SetCurrentPosition);
                    }
                }
                else if (Enum.TryParse(typeof(MachineSettings.ELoadingType), en1, out object machineLoadingType)) {
                    if (machineSetting.LoadingType == (MachineSettings.ELoadingType)machineLoadingType) {
                        SetValue(o, pi, machineLoadingType);
                    }
                    else indx = -1;
                }
                else SetValue(o, pi, evals[0]);
            }
            // The selection is set before SelectionChanged is attached, so the initial pick does
            // not trigger a write.
            cb.SelectedIndex = indx;

            // Handles a user pick. Choosing VirtualAxis as an axis's connection first clears its
            // sync address to -1 and redraws. The pick is then written: a filtered pick is parsed
            // back by name into EAxisAddress, EHomingMode or ELoadingType, anything else is
            // written from evals. A PLCOptions pick that parses as EForRevMotion, or any
            // RegenAttribute property, redraws the page.
            void onSelectionChanged(object sender, SelectionChangedEventArgs e) {
                var setting = o as AxisSettings;
                if(setting != null) {
                    if(Enum.TryParse<AxisSettings.EAxisAddress>((flag ? lst : evals)[cb.SelectedIndex].ToString(), out AxisSettings.EAxisAddress connectionValue)) {
                        if(connectionValue == AxisSettings.EAxisAddress.VirtualAxis) {
                            setting.SyncConnection = -1;
                            o = setting;
                            Refresh(o);
                        }
                    }
                }
                if (flag) {
                    if (Enum.TryParse(typeof(AxisSettings.EAxisAddress), lst[cb.SelectedIndex].ToString(), out object axisEnum)) pi.SetValue(o, (AxisSettings.EAxisAddress)axisEnum);
                    else if(Enum.TryParse(typeof(AxisSettings.EHomingMode), lst[cb.SelectedIndex].ToString(), out object axisHomingMode)) pi.SetValue(o, (AxisSettings.EHomingMode)axisHomingMode);
                    else if(Enum.TryParse(typeof(MachineSettings.ELoadingType), lst[cb.SelectedIndex].ToString(), out object machineLoadingType)) pi.SetValue(o, (MachineSettings.ELoadingType)machineLoadingType);
                }
                else SetValue(o, pi, evals[cb.SelectedIndex]);
                var forRev = o as PLCOptions;
                if(forRev != null && Enum.TryParse<PLCOptions.EForRevMotion>(evals[cb.SelectedIndex].ToString(), out PLCOptions.EForRevMotion motion)) {
                    Refresh(o);
                }
                if (pi.GetCustomAttribute<RegenAttribute>() != null) Refresh(o);

                // After every change on an axis its address is re-registered, and its sync address
                // too unless that is -1.
                if (setting != null) {
                    string axisName = setting.AxisName;
                    int connection = (int)setting.AxisConnection;
                    AddAxisAddressToList(axisName, connection, setting.AxisAddress);
                    if (setting.SyncConnection != -1)
                        AddAxisAddressToList(axisName, connection, setting.SyncConnection, true);
                }
            }

            cb.SelectionChanged += onSelectionChanged;

            void AddAxisAddressToList(string axisName, int axisConnection, int axisAddress, bool iSync = false) {
                // The axis's old entries are removed first, so re-registering its own address
                // never counts as a clash. The sync address is added beside the axis address.
                if (!iSync) AxisAddressKeyboard.UsedAddresses.RemoveAll(x => x.Item1 == axisName);
                // hasAddress is true when no registered entry shares this connection and address,
                // e.g. a second axis at connection 1 and address 5 finds the first one and fails.
                var hasAddress = AxisAddressKeyboard.UsedAddresses.Where(x => x.Item2 == axisConnection && x.Item3 == axisAddress).Count() == 0;
                // Limits by connection: connection 0 accepts addresses up to 16 and connection 1
                // up to 48, so address 17 on connection 0 is rejected; other connections get no
                // upper check.
                if((axisConnection == 0 && axisAddress > 16) || (axisConnection == 1 && axisAddress > 48)) hasAddress = false;

                if(!hasAddress) {
                    // On a clash or an out-of-range value the address (or sync address) is reset
                    // to -1 and the page is redrawn to show it.
                    if (iSync) axisSetting.SyncConnection = -1;
                    else axisSetting.AxisAddress = -1;
                    Refresh(axisSetting);
                }
                else AxisAddressKeyboard.UsedAddresses.Add(new Tuple<string, int, int>(axisName, axisConnection, axisAddress));
            }

            cb.Unloaded += (s, t) => { cb.SelectionChanged -= onSelectionChanged; };

            // Row layout is label, combo, unit cell (a blank spacer when there is no
            // MeasureAttribute) and, for read-only combos, the level badge.
            panel.Add(MakeLabel(name)).Add(cb);
            panel.Add(MakeAttribLabel(pi.GetCustomAttribute<MeasureAttribute>()));
            if (cb.IsReadOnly) panel.Add(MakeAttribLabel(pi.GetCustomAttribute<LevelAttribute>()));
            mContent.Add(panel);
        }

        /// <summary>
        /// Picks the editor from the property type. Enums get a combo box. Vectors whose element
        /// type name is in sTypes become tables (AxisCorrection, FinishRule, exhaust sections with
        /// index 1 and splitters with index 2), a comma-separated text box for the two layer-name
        /// lists, or else a list box. Bools get a check box, PLCKeyType gets a key table, and
        /// everything else a text box.
        /// </summary>
        void MakeControl(object o, PropertyInfo pi, string name, int selPLCKeyExpanderIdx = -1, int selExhaustSysExpanderIdx = -1) {
            if (pi.PropertyType.IsEnum) MakeComboBox(o, pi, name);
            else {
                System.Type elType = null;
                if (pi.PropertyType.IsVector(out elType) && sTypes.IndexOf(elType.Name) >= 0) {
                    if(elType.Name == "AxisCorrection" || elType.Name == "FinishRule") MakeTable(o, pi);
                    else if (elType.Name == "Section") MakeTable(o, pi, -1, 1, -1, selExhaustSysExpanderIdx);
                    else if (elType.Name == "Splitter") MakeTable(o, pi, -1, 2, -1, selExhaustSysExpanderIdx);
                    else if (pi.Name == "AuxilaryLayerNames" || pi.Name == "MarkLayerNames") MakeLayerMappingCtrl(o, pi, name);
                    else MakeListBox(o, pi, name);
                }
                else if (pi.PropertyType.Name == "Boolean") MakeCheckBox(o, pi, name);
                else if (pi.PropertyType.Name == "PLCKeyType") {
                    // The PLC key number is the run of digits before the first underscore of the
                    // caption, e.g. "Key12_X" gives 12; a caption with no digits there leaves
                    // strId empty and int.Parse throws.
                    var strNum = name.Split('_')[0].ToCharArray();
                    var strId = "";
                    foreach(var num in strNum) {
                        if(char.IsDigit(num)) strId += num;
                    }
                    MakeTable(o, pi, int.Parse(strId), -1, selPLCKeyExpanderIdx, -1);
                }
                else MakeTextBox(o, pi, name);
            }
        }

        /// <summary>
        /// Adds a titled header Border to mContent and returns it, or returns null and adds nothing
        /// for a blank title. The first header on an empty page gets a top margin of 6 instead of
        /// 12. Headers titled CornerProcessing or ElementOrdering are tagged so the Advanced box
        /// can show or hide them.
        /// </summary>
        Border MakeGroupHeader(string pName) {
            if (string.IsNullOrWhiteSpace(pName)) return null;
            var iEmpty = mContent.Children.Count == 0;
            var lbl = new TextBlock { Text = pName, FontSize = 24, Foreground = UILib.TextBrush, Margin = new Thickness(6, 5, 6, 1) };
            var ht = lbl.StdMeasure().Height;
            var output = new Border { Child = lbl, Height = ht + 3, Margin = new Thickness(2, iEmpty ? 6 : 12, 12, 0), Background = UILib.SettingsHeader, Width = double.NaN };
            if (pName == Vulcan.EMsg.CornerProcessing.X() || pName == Vulcan.EMsg.ElementOrdering.X()) output.Tag = "AdvancedStkPanel";
            mContent.Children.Add(output);
            return output;
        }

        /// <summary>
        /// Only a property carrying GroupSettingsAttribute starts a group, titled by the
        /// attribute's translated StrID; without it null is returned and nothing is added.
        /// </summary>
        Border MakeGroupHeader(PropertyInfo pi) {
            var attr = pi.GetCustomAttribute<GroupSettingsAttribute>();
            if (attr == null) return null;
            var iEmpty = mContent.Children.Count == 0;
            var lbl = new TextBlock { Text = attr.StrID.XLTranslate(), FontSize = 24, Foreground = UILib.TextBrush, Margin = new Thickness(6, 5, 6, 1) };
            var ht = lbl.StdMeasure().Height;
            var output = new Border { Child = lbl, Height = ht + 3, Margin = new Thickness(2, iEmpty ? 6 : 12, 12, 0), Background = UILib.SettingsHeader, Width = double.NaN };
            mContent.Children.Add(output);
            return output;
        }

        /// <summary>
        /// Every row label has the same 400-unit width with right-aligned text, so the editors
        /// after it line up in one column.
        /// </summary>
        TextBlock MakeLabel(string text) {
            var output = new TextBlock { Text = text, Margin = new Thickness(0, 0, 10, 1), TextWrapping = System.Windows.TextWrapping.WrapWithOverflow };
            output.TextAlignment = TextAlignment.Right;
            output.FontSize = 19;
            output.Foreground = UILib.MacSettingsInnerTxt;
            output.Width = 400;
            output.VerticalAlignment = VerticalAlignment.Center;
            return output;
        }

        /// <summary>
        /// Shows a list property in a fixed 130 by 100 list box bound to the list itself; nothing
        /// is built for a null list, and no handler writes back, so it only displays the items.
        /// </summary>
        void MakeListBox(object o, PropertyInfo pi, string name) {
            var values = (IList)pi.GetValue(o, null);
            if (values == null) return;
            var panel = new StackPanel { Orientation = Orientation.Horizontal, Margin = new Thickness(4) };

            if (o is MachineSettings) panel.IsHitTestVisible = Lib.UserRole == Lib.EUserRole.Setter;

            var listBox = new ListBox {
                ItemsSource = values,
                IsEnabled = !IsReadOnly(pi),
                Width = 130,
                Height = 100,
                Margin = new Thickness(4),
                VerticalContentAlignment = VerticalAlignment.Center,
                Background = UILib.CtrlBgrd,
            };
            panel.Add(MakeLabel(name)).Add(listBox);
            if(!listBox.IsEnabled) panel.Add(MakeAttribLabel(pi.GetCustomAttribute<LevelAttribute>()));
            mContent.Add(panel);
        }

        #region LayerMappingHelpers
        /// <summary>
        /// Edits a string array property as one comma-joined line. The value is written back only
        /// when the box loses focus, split on commas with empty entries kept, so "A,,B" becomes
        /// three names with an empty middle one. A null array shows as an empty box, and the write
        /// goes through o as IOSettings.
        /// </summary>
        void MakeLayerMappingCtrl(object o, PropertyInfo pi, string name) {
            var panel = new StackPanel { Orientation = Orientation.Horizontal, Margin = new Thickness(4) };

            var edit = new TextBox {
                Width = 120,
                Margin = new Thickness(4),
                FontSize = 19,
                VerticalAlignment = VerticalAlignment.Center,
                Height = 27,
            };
            void onLostFocus(object sender, RoutedEventArgs e) {
                var io = o as IOSettings;
                if(pi.Name == "AuxilaryLayerNames") io.AuxilaryLayerNames = edit.Text.Split(new[] { "," }, StringSplitOptions.None);
                else if(pi.Name == "MarkLayerNames") io.MarkLayerNames = edit.Text.Split(new[] { "," }, StringSplitOptions.None);
            }
            edit.LostFocus += onLostFocus;
            edit.Unloaded += (s,t) => { edit.LostFocus -= onLostFocus; };

            edit.Text = string.Join(",", pi.GetValue(o) as string[] ?? []);
            panel.Add(MakeLabel(name)).Add(edit);
            mContent.Add(panel);
        }
        #endregion

        /// <summary>
        /// Builds a text, numeric or axis-address editor row for any remaining property, with range
        /// limits, validation, a unit cell and a level badge.
        /// </summary>
        void MakeTextBox(object o, PropertyInfo pi, string name) {
            var panel = new StackPanel { Orientation = Orientation.Horizontal, Margin = new Thickness(4) };
            var pName = pi.Name;

            // X and Y start positions appear only while a production plan is active; index also
            // picks their fallback axis limits below.
            var list = new[] { "XAxisStartPosition", "YAxisStartPosition" };
            var index = list.IndexOf(pName);
            if (!Vulcan.Settings.IsProductionPlanActive && index != -1) return;

            // MachineSettings rows respond to touch for the Setter role, and MachineId also does
            // on a simulated machine.
            if (o is MachineSettings) panel.IsHitTestVisible = (pi.Name == "MachineId" && Vulcan.Settings.Machine is SimMachine) || Lib.UserRole == Lib.EUserRole.Setter;

            // Listed names are advanced rows. They start visible only for MiscControlParams with
            // calibration off; for any other object the ?. yields null, which is not false, so
            // they start collapsed.
            string[] pNames = { "CornerRoundingTolerance", "MaxLoopingExtension", "MaxDipIntoSlats", "MaxMicrojoints", "Parameter0", "Parameter1", "Parameter2", "Parameter3", "Parameter4", "Parameter5", "Parameter6", "Parameter7", "Parameter8", "Parameter9", "Parameter10", "Parameter11", "Parameter12", "HP_Gas_Regulator_Command_Correction", "HP_Gas_Regulator_Feedback_Correction", "LP_Gas_Regulator_Command_Correction", "LP_Gas_Regulator_Feedback_Correction" };
            if (pNames.Contains(pName)) {
                panel.Tag = "AdvancedStkPanel";
                panel.Visibility = (o as MiscControlParams)?.IsCalibrationOn == false ? Visibility.Visible : Visibility.Collapsed;
            }

            var posNames1 = new[] { "ED_Stop1_Dist_Org_X", "ED_Stop1_Dist_Stop2_X", "ED_Stop2_Dist_Stop3_X" };
            var posNames2 = new[] { "ED_Stop1_Dist_Org_Y", "ED_Stop1_Dist_Stop2_Y", "ED_Stop2_Dist_Stop3_Y" };
            var val = pi.GetValue(o);
            var attrRange = pi.GetCustomAttribute<RangeAttribute>();
            double min = double.NaN, max = double.NaN;
            // The ED stop distances take the X or Y axis software limits as their range, replacing
            // any RangeAttribute, when an axis with that name exists.
            if(posNames1.Contains(pName)) {
                var settingX = MLib.AxisSettings.FirstOrDefault(x => x.AxisName == "X");
                if(settingX != null) attrRange = new RangeAttribute(settingX.SoftwareLimitNegative, settingX.SoftwareLimitPositive);
            }
            else if(posNames2.Contains(pName)) {
                var settingY = MLib.AxisSettings.FirstOrDefault(x => x.AxisName == "Y");
                if(settingY != null) attrRange = new RangeAttribute(settingY.SoftwareLimitNegative, settingY.SoftwareLimitPositive);
            }

            // Without a range, the two start positions fall back to the global X or Y limits, and
            // other properties keep NaN for both bounds.
            if (attrRange != null) {
                min = attrRange.Min;
                max = attrRange.Max;
            }
            else {
                switch (index) {
                    case 0: min = Vulcan.Settings.XLimitNeg; max = Vulcan.Settings.XLimitPos; break;
                    case 1: min = Vulcan.Settings.YLimitNeg; max = Vulcan.Settings.YLimitPos;break;
                }
            }

            TextBox edit = null;
            var axisSetting = o as AxisSettings;
            // Strings get a plain TextBox, AxisAddress and SyncConnection get an AxisAddressEdit
            // set up from the axis (virtual only for SyncConnection on a VirtualAxis connection),
            // and everything else gets a NumericEdit with five decimals and the bounds computed
            // above.
            edit = pi.PropertyType == typeof(string) ? (edit = new TextBox { Width = 190, BorderThickness = new Thickness(1) }) : pName == "AxisAddress" ?
                edit = new AxisAddressEdit(0) { Range = axisSetting.AxisAddrArr, IsVirtualAxis = false, AxisConnection = (int)axisSetting.AxisConnection, AxisName = axisSetting.AxisName }:
                pName == "SyncConnection" ?
                edit = new AxisAddressEdit(0) { Range = axisSetting.AxisAddrArr, IsVirtualAxis = (axisSetting.AxisConnection == AxisSettings.EAxisAddress.VirtualAxis), AxisConnection = (int)axisSetting.AxisConnection, AxisName = axisSetting.AxisName }:
                new NumericEdit(0) { Decimals = 5, Width = 190, Min = min, Max = max, BorderThickness = new Thickness(1) };

            // Long strings get a pop-up editor: releasing the mouse on a box holding more than 10
            // characters disables it and opens a text box to its right, 8 units wide per character
            // (25 characters give 200) and growing as text is typed. When the pop-up loses focus,
            // its text is copied back, it closes and the original box is re-enabled and focused.
            if (pi.PropertyType == typeof(string)) {
                void onPreviewMouseUp(object sender, MouseButtonEventArgs e) {
                    var length = edit.Text.Length;
                    if (length <= 10) return;

                    edit.IsEnabled = false;
                    var popUp = new Popup { PlacementTarget = edit, Placement = PlacementMode.Right, HorizontalOffset = 8 };
                    var txtBox = new TextBox { FontSize = 16, VerticalScrollBarVisibility = ScrollBarVisibility.Auto, AcceptsReturn = true };
                    txtBox.Text = edit.Text;
                    popUp.Width = 8 * length;
                    popUp.Height = 30;

                    void txtChange(object s, TextChangedEventArgs args) {
                        popUp.Width = 8 * txtBox.Text.Length;
                    }
                    void txtLostFocus(object s, RoutedEventArgs args) {
                        popUp.IsOpen = false;
                        edit.IsEnabled = true;
                        edit.Text = txtBox.Text;
                        edit.Focus();
                    }

                    txtBox.TextChanged += txtChange;
                    txtBox.Unloaded += (s, t) => { txtBox.TextChanged -= txtChange; txtBox.LostFocus -= txtLostFocus; };
                    popUp.Child = txtBox;
                    popUp.IsOpen = true;
                    txtBox.Focus();
                    popUp.StaysOpen = false;
                    txtBox.CaretIndex = txtBox.Text.Length;
                    txtBox.LostFocus += txtLostFocus;
                }
                edit.PreviewMouseLeftButtonUp += onPreviewMouseUp;
                edit.Unloaded += (s, t) => { edit.PreviewMouseLeftButtonUp -= onPreviewMouseUp; };
            }

            // The axis address is recorded with the axis name and connection so the address
            // keyboard can detect clashes; Tuple compares by value, so the same triple is not
            // added twice.
            if(edit is AxisAddressEdit && edit is AxisAddressEdit axisAddressEdit) {
                Tuple<string, int, int> tuple = new Tuple<string, int, int> (axisAddressEdit.AxisName, axisAddressEdit.AxisConnection, axisSetting.AxisAddress);
                if(!AxisAddressKeyboard.UsedAddresses.Contains(tuple)) AxisAddressKeyboard.UsedAddresses.Add(tuple);
            }

            edit.IsReadOnly = IsReadOnly(pi);
            edit.Margin = new Thickness(4);
            edit.FontSize = 19;
            edit.TextAlignment = TextAlignment.Center;
            if (edit.IsReadOnly) {
                edit.IsEnabled = false;
                edit.Foreground = UILib.DimBrush;
                edit.Background = UILib.UIReadOnlyBgrd;
            }
            edit.VerticalAlignment = VerticalAlignment.Center;
            edit.Height = 27;
            if (!(edit is NumericEdit)) edit.Width = 190;

            // Editable rows bind two-way to the property by name, so a typed value reaches the
            // object through its setter; exceptions from the setter become validation errors, and
            // NotifyOnValidationError raises the Validation.Error event that OnValidationError
            // handles. Range rules are added only when a range exists, chosen by type: int and
            // uint cast the bounds, and double also passes an optional Get<Property>Range method.
            if (!edit.IsReadOnly) {
                var binding = new System.Windows.Data.Binding { Path = new PropertyPath(pName), Source = o, Mode = BindingMode.TwoWay, ValidatesOnExceptions = true, NotifyOnValidationError = true };
                if(attrRange != null) {
                    if(pi.PropertyType == typeof(int)) { binding.ValidationRules.Add(new IntValidation() { Min = (int)min, Max = (int)max }); }
                    else if(pi.PropertyType == typeof(double)) {
                        MethodInfo methodInfo = o.GetType().GetMethod("Get" + pName + "Range");
                        binding.ValidationRules.Add(new DoubleValidation(min, max, o, methodInfo));
                    }
                    else if(pi.PropertyType == typeof(uint)) binding.ValidationRules.Add(new UIntValidation { Min = (uint)min, Max = (uint)max});
                }

                edit.SetBinding(TextBox.TextProperty, binding);
                edit.AddHandler(Validation.ErrorEvent, new RoutedEventHandler(this.OnValidationError));
            }
            else edit.Text = pi.GetValue(o).ToString();

            // IncrementsPerDistance is displayed without its sign, e.g. -2000 shows as 2000.
            if (pi.Name == "IncrementsPerDistance" && axisSetting != null) edit.Text = Math.Abs(axisSetting.IncrementsPerDistance).ToString();

            panel.Add(MakeLabel(name)).Add(edit);

            // A property listed in any of the six name tables takes its unit text from that table,
            // matched by passing the table key through X and comparing it with the property name;
            // the first match wins.
            List<List<Tuple<string, string>>> mList = new List<List<Tuple<string, string>>> { mLaserSeqPropertiesAdmin, mWorkSupportProperties, mSkeletonPropertiesAdmin, mImportSettingsProperties, mLaserCAMPropertiesAdmin, mCutCAMProperties };
            bool iAdded = false;
            foreach (var item in mList) {
                var user = item.FirstOrDefault(t => CUILib.Extensions.X(t.Item1) == pName);
                if(user != null) {
                    panel.Add(MakeAttribLabel(user.Item2));
                    iAdded = true;
                    break;
                }
            }
            // Otherwise, on a rotary axis the listed names get angle-based unit attributes in
            // place of their own; all other properties use their own MeasureAttribute, or a blank
            // spacer.
            if (!iAdded) {
                var iRotaryAxis = false;
                if (axisSetting != null && axisSetting.AxisType == AxisSettings.EAxisType.RotaryAxis) {
                    switch (pName) {
                        case "Distance":
                        case "SoftwareLimitPositive":
                        case "SoftwareLimitNegative":
                        case "ExactStopLagWindow":
                        case "HomingOffset":
                        case "BacklashCompensation":
                        case "SynchronousOffset":
                        case "SynchronousPositionDeviation":
                            panel.Add(MakeAttribLabel(new AngleAttribute()));
                            iRotaryAxis = true;
                            break;
                        case "Velocity":
                        case "HomingVelocity1":
                        case "HomingVelocity2":
                        case "ModalVelocity":
                            panel.Add(MakeAttribLabel(new SpeedInAngleAttribute()));
                            iRotaryAxis = true;
                            break;
                        case "Acceleration":
                        case "Deceleration":
                        case "HomingAcceleration1":
                        case "HomingAcceleration2":
                            panel.Add(MakeAttribLabel(new AccDecInAngleAttribute()));
                            iRotaryAxis = true;
                            break;
                    }
                }
                if (!iRotaryAxis)
                    panel.Add(MakeAttribLabel(pi.GetCustomAttribute<MeasureAttribute>()));
            }

            if (edit.IsReadOnly)
                panel.Add(MakeAttribLabel(pi.GetCustomAttribute<LevelAttribute>()));
            mContent.Add(panel);
        }

        /// <summary>
        /// Builds a bordered grid table for one of four inputs: a CutCAMSettings (its finish
        /// rules), a List&lt;PLCKeyType&gt;, a List&lt;Section&gt; or a List&lt;Splitter&gt;.
        /// Column 0 is an auto-width column and row 0 the header, so item i sits in row i+1 and
        /// property j in column j+1. plcKeysStd and exhaustSystem are the owning objects, used to
        /// redraw or write back after an edit.
        /// </summary>
        Grid CreateTable(object obj, PLCKeys plcKeysStd = null, ExhaustSystem exhaustSystem = null) {
            var grid = new Grid();
            var cutCAMSettings = obj as Flux.API.CutCAMSettings;
            var plcKeys = obj as List<PLCKeyType>;
            var sections = obj as List<Section>;
            var splitters = obj as List<Splitter>;

            //Make a generic table here
            //__column dimensions__//
            void addColumnDef(bool iAuto = false) {
                var colDef = new ColumnDefinition();
                if (iAuto) colDef.Width = GridLength.Auto;
                grid.ColumnDefinitions.Add(colDef);
            }
            //__row dimensions__//
            void addRowDef() {
                grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(40) });
            }

            void addText(string str, int row, int col) {
                var textBlock = new TextBlock {
                    Text = str + " ",
                    FontWeight = FontWeights.Bold,
                    FontSize = UILib.Size20,
                    TextAlignment = TextAlignment.Center,
                    MinWidth = 100,
                    VerticalAlignment = VerticalAlignment.Stretch,
                    Foreground = UILib.MacSettingsInnerTxt,
                };
                Grid.SetColumn(textBlock, col);
                Grid.SetRow(textBlock, row);
                grid.Children.Add(textBlock);
            }

            // Draws 1-unit grey lines on the right edge of each column across all rows and on the
            // bottom of each row across all columns; it runs after all cells exist so the spans
            // cover the whole table.
            void addLines() {
                int nColumns = grid.ColumnDefinitions.Count;
                int nRows = grid.RowDefinitions.Count;

                //grid lines
                for (int i = 0; i < nColumns; i++) {
                    var rectangle = new Rectangle {
                        Width = 1,
                        HorizontalAlignment = HorizontalAlignment.Right,
                        VerticalAlignment = VerticalAlignment.Stretch,
                        Fill = Brushes.Gray,
                        SnapsToDevicePixels = true,
                    };
                    Grid.SetColumn(rectangle, i);
                    Grid.SetRow(rectangle, 0);
                    Grid.SetRowSpan(rectangle, nRows);
                    grid.Children.Add(rectangle);
                }

                for (int i = 0; i < nRows; i++) {
                    var rectangle = new Rectangle {
                        Height = 1,
                        HorizontalAlignment = HorizontalAlignment.Stretch,
                        VerticalAlignment = VerticalAlignment.Bottom,
                        Fill = Brushes.Gray,
                        SnapsToDevicePixels = true,
                    };
                    Grid.SetColumn(rectangle, 0);
                    Grid.SetRow(rectangle, i);
                    Grid.SetColumnSpan(rectangle, nColumns);
                    grid.Children.Add(rectangle);
                }
            }

            // Lays out the section or splitter list with one translated header per property and
            // one row per item.
            void MakeExahustSystemTable(bool iSection) {
                var pis = iSection ? typeof(Section).GetProperties() : typeof(Splitter).GetProperties();
                var nColumns = pis.Length;
                for (int i = 0; i < pis.Length; i++) {
                    addColumnDef();
                    addText(pis[i].Name.X(), 0, i + 1);
                }
                for (int i = 0; i < (iSection ? sections.Count : splitters.Count); i++) {
                    addRowDef();
                    for (int j = 0; j < nColumns; j++) {
                        object item = iSection ? (object)sections[i] : splitters[i];
                        addValueToGrid(pis[j].GetValue(item), i + 1, j + 1, i, pis[j].Name);
                    }
                }
            }

            // Picks an editor cell from the runtime type of val; idx is the row's item index,
            // pName the property name, and plcKeyState and textId the PLC key row's state and text
            // id. A value of a type not matched below leaves the cell empty.
            void addValueToGrid(object val, int row, int col, int idx, string pName = "", PLCKeyType.EPLCKeyState plcKeyState = PLCKeyType.EPLCKeyState.None, int textId = -1) {
                UIElement c = null;
                var iAdmin = Lib.UserRole == Lib.EUserRole.Setter;
                if (val is Flux.API.Size2) {
                    var tb = new TextBox {
                        HorizontalAlignment = HorizontalAlignment.Stretch,
                        VerticalAlignment = VerticalAlignment.Stretch,
                        FontSize = UILib.Size17,
                        Text = val.ToString()
                    };
                    c = tb;
                    var textBox = c as TextBox;
                    // Rebuilds the finish-rule array with a new rule at idx holding the parsed
                    // size and assigns the whole array back through the property. Text is split on
                    // 'x': "3x5" gives 3 by 5, "4" gives 4 by 4, and three parts such as "3x5x7"
                    // fall to the square case, 3 by 3.
                    void tbChange(object sender, TextChangedEventArgs e) {
                        var finishRule = cutCAMSettings.FinishRules[idx];
                        var frsize = cutCAMSettings.FinishRules.ToList();
                        frsize.RemoveAt(idx);
                        var fr = new Flux.API.Size2();
                        const int kMaxFinishingRuleParams = 2; 
                        var sizes = tb.Text.Split('x').Select(a => a.ToDouble() / 1.0).ToArray();
                        if (sizes.Length == kMaxFinishingRuleParams) fr = new Flux.API.Size2(sizes[0], sizes[1]);
                        else if (sizes.Length > 0) fr = new Flux.API.Size2(sizes[0], sizes[0]);
                        frsize.Insert(idx, new Flux.API.FinishRule { Action = finishRule.Action, ContFlags = finishRule.ContFlags, Disabled = finishRule.Disabled, Size = fr });
                        cutCAMSettings.FinishRules = frsize.ToArray();
                    }

                    // The page is redrawn only when the box loses focus; a redraw on each
                    // keystroke would clear mContent and discard the box being typed in.
                    void tbLostFocus(object sender, RoutedEventArgs e) {
                        Refresh(cutCAMSettings);
                    }

                    textBox.TextChanged += tbChange;
                    textBox.LostFocus += tbLostFocus;
                    textBox.Unloaded += (s, t) => { textBox.TextChanged -= tbChange; textBox.LostFocus -= tbLostFocus; };
                }
                // exhaust core part
                else if (sections != null || splitters != null) {
                    // Exhaust rows: values starting with Section or Splitter, the names given by
                    // the add buttons in MakeTable, show as plain text; every other value is a
                    // NumericEdit that only a Setter outside demo mode can touch.
                    var splitVal = val == null ? "" : val.ToString();
                    if (splitVal.StartsWith("Section") || splitVal.StartsWith("Splitter")) c = new TextBlock { HorizontalAlignment = HorizontalAlignment.Center, VerticalAlignment = VerticalAlignment.Center, FontSize = UILib.Size17, Text = splitVal, Foreground = UILib.MacSettingsInnerTxt };
                    else {
                        var tb = new NumericEdit {
                            HorizontalAlignment = HorizontalAlignment.Stretch,
                            VerticalAlignment = VerticalAlignment.Stretch,
                            FontSize = UILib.Size17,
                            Text = splitVal,
                            Tag = new System.Tuple<bool,string>(sections != null, pName),
                            IsHitTestVisible = !miDemo && iAdmin,
                        };
                        c = tb;
                        var editTB = c as NumericEdit;
                        // Marks the exhaust system dirty, then sets the named property of the row
                        // item from the edited text. The item is removed from the local list at
                        // idx and inserted into the exhaust system's list at idx; when both refer
                        // to the same list, the item ends up back in its place.
                        void editTBChange(object sender, TextChangedEventArgs e) {
                            MLib.IsExhaustSystemDirty = true;
                            NumericEdit edit = sender as NumericEdit;
                            var tuple = edit.Tag as Tuple<bool, string>;
                            if (tuple.Item1) {
                                Section localSection = sections[idx];
                                PropertyInfo pi = localSection.GetType().GetProperty(tuple.Item2);
                                pi.SetValue(localSection, edit.Text);
                                sections.RemoveAt(idx);
                                exhaustSystem.Sections.Insert(idx, localSection);
                            }
                            else {
                                Splitter localSection = splitters[idx];
                                PropertyInfo pi = localSection.GetType().GetProperty(tuple.Item2);
                                pi.SetValue(localSection, edit.Text);
                                splitters.RemoveAt(idx);
                                exhaustSystem.Splitters.Insert(idx, localSection);
                            }
                        }

                        editTB.TextChanged += editTBChange;
                        editTB.Unloaded += (s, t) => { editTB.TextChanged -= editTBChange; };
                    }
                }
                else if(val is Flux.API.EAfterCut) {
                    // Maps translated captions to values so the combo shows captions and returns
                    // values; two values with the same caption would make Add throw. The selected
                    // item is a new KeyValuePair, which matches the list entry because struct
                    // equality compares key and value.
                    var afterCuts = new Dictionary<string, Flux.API.EAfterCut>();
                    foreach(var afterCut in (Flux.API.EAfterCut[])Enum.GetValues(typeof(Flux.API.EAfterCut))) {
                        afterCuts.Add(((Enum)afterCut).X(), afterCut);
                    }

                    Enum.TryParse<Flux.API.EAfterCut>(val.ToString(), out var afterCutVal);
                    var cb = new ComboBox {
                        HorizontalAlignment = HorizontalAlignment.Stretch,
                        VerticalAlignment = VerticalAlignment.Stretch,
                        FontSize = UILib.Size17,
                        ItemsSource = afterCuts,
                        DisplayMemberPath = "Key",
                        SelectedValuePath = "Value",
                        SelectedItem = new KeyValuePair<string, Flux.API.EAfterCut>(((Enum)afterCutVal).X(), afterCutVal),
                        Foreground = UILib.MacSettingsInnerTxt,
                    };
                    c = cb;
                    var afterCutCombo = c as ComboBox;
                    // Replaces the rule at idx with one built for the new after-cut action,
                    // copying contour flags, disabled state and size, then redraws.
                    void afterCutChange(object sender, SelectionChangedEventArgs e) {
                        var pair = (KeyValuePair<string, Flux.API.EAfterCut>)afterCutCombo.SelectedItem;
                        var afterCut = pair.Value;
                        var finishRule = cutCAMSettings.FinishRules[idx];
                        var frsize = cutCAMSettings.FinishRules.ToList();
                        frsize.RemoveAt(idx);
                        frsize.Insert(idx, new Flux.API.FinishRule (afterCut) { ContFlags = finishRule.ContFlags, Disabled = finishRule.Disabled, Size = finishRule.Size });
                        cutCAMSettings.FinishRules = frsize.ToArray();
                        Refresh(cutCAMSettings);
                    }

                    afterCutCombo.SelectionChanged += afterCutChange;
                    afterCutCombo.Unloaded += (s, t) => { afterCutCombo.SelectionChanged -= afterCutChange; };
                }
                else if(val is Flux.API.EContourFlags) {
                    var contourFlags = new Dictionary<string, Flux.API.EContourFlags>();
                    foreach(var contourFlag in (Flux.API.EContourFlags[])Enum.GetValues(typeof(Flux.API.EContourFlags))) {
                        contourFlags.Add(((Enum)contourFlag).X(), contourFlag);
                    }

                    Enum.TryParse<Flux.API.EContourFlags>(val.ToString(), out var contourFlagVal);
                    var cb = new ComboBox {
                        HorizontalAlignment = HorizontalAlignment.Stretch,
                        VerticalAlignment = VerticalAlignment.Stretch,
                        FontSize = UILib.Size17,
                        ItemsSource = contourFlags,
                        DisplayMemberPath = "Key",
                        SelectedValuePath = "Value",
                        SelectedItem = new KeyValuePair<string, Flux.API.EContourFlags>(((Enum)contourFlagVal).X(), contourFlagVal),
                        Foreground = UILib.MacSettingsInnerTxt,
                    };
                    c = cb;
                    var contourFlagsCombo = c as ComboBox;
                    // Replaces the rule at idx with new contour flags, keeping its action,
                    // disabled state and size, then redraws.
                    void contourFlagsChange(object sender, SelectionChangedEventArgs e) {
                        var pair = (KeyValuePair<string, Flux.API.EContourFlags>)contourFlagsCombo.SelectedItem;
                        var contourFlag = pair.Value;
                        var finishRule = cutCAMSettings.FinishRules[idx];
                        var frsize = cutCAMSettings.FinishRules.ToList();
                        frsize.RemoveAt(idx);
                        frsize.Insert(idx, new Flux.API.FinishRule { Action = finishRule.Action, ContFlags = contourFlag, Disabled = finishRule.Disabled, Size = finishRule.Size });
                        cutCAMSettings.FinishRules = frsize.ToArray();
                        Refresh(cutCAMSettings);
                    }

                    contourFlagsCombo.SelectionChanged += contourFlagsChange;
                    contourFlagsCombo.Unloaded += (s, t) => { contourFlagsCombo.SelectionChanged -= contourFlagsChange; };
                }
                else if (val is bool) {
                    // A bool in a finish-rule row is its Disabled flag; a click rebuilds the rule
                    // with the new state and redraws.
                    var cb = new CheckBox { HorizontalAlignment = HorizontalAlignment.Center, VerticalAlignment = VerticalAlignment.Stretch, IsChecked = Convert.ToBoolean(val) };
                    c = cb;
                    var cBox = c as CheckBox;
                    void cBoxClick(object sender, RoutedEventArgs e) {
                        var iChecked = (bool)cBox.IsChecked;
                        var finishRule = cutCAMSettings.FinishRules[idx];
                        var frsize = cutCAMSettings.FinishRules.ToList();
                        frsize.RemoveAt(idx);
                        frsize.Insert(idx, new Flux.API.FinishRule { Action = finishRule.Action, ContFlags = finishRule.ContFlags, Disabled = iChecked, Size = finishRule.Size });
                        cutCAMSettings.FinishRules = frsize.ToArray();
                        Refresh(cutCAMSettings);
                    }

                    cBox.Click += cBoxClick;
                    cBox.Unloaded += (s, t) => { cBox.Click -= cBoxClick; };
                }
                else if (val is string) {
                    // The Function column of a PLC key row is a combo whose choices come from the
                    // list for the key's state: machine control, program selection, pallet control
                    // or service program. Each entry holds a text id, a function and a second
                    // text; any other state leaves the list empty.
                    if (pName == "Function") {
                        var items = new List<Tuple<int, string, string>>();
                        if (plcKeyState == PLCKeyType.EPLCKeyState.MachineControl) {
                            items = mMachineControlInfo;
                        }
                        else if (plcKeyState == PLCKeyType.EPLCKeyState.ProgramSelection) {
                            items = mPgmSelectionInfo;
                        }
                        else if (plcKeyState == PLCKeyType.EPLCKeyState.PalletControl) {
                            items = mPalletControlInfo;
                        }
                        else if (plcKeyState == PLCKeyType.EPLCKeyState.ServiceProgram) {
                            items = mServicePrgInfo;
                        }

                        var combo = new ComboBox {
                            HorizontalAlignment = HorizontalAlignment.Stretch,
                            VerticalAlignment = VerticalAlignment.Stretch,
                            FontSize = UILib.Size17,
                            ItemsSource = items.Select(x => x.Item2.Trim('"')),
                            IsHitTestVisible = iAdmin,
                            Foreground = UILib.MacSettingsInnerTxt,
                        };
                        c = combo;
                        var plcKeyCombo = c as ComboBox;
                        var plcKeyComboItem = items.FirstOrDefault(x => x.Item1 == textId);
                        if (plcKeyComboItem != null) {
                            plcKeyCombo.SelectedItem = plcKeyComboItem.Item2;
                            // mPLCKeysInfo collects the functions already given to keys on this
                            // page, so other keys' drop-downs can leave them out.
                            mPLCKeysInfo.Add(plcKeyComboItem.Item2);
                        }
                        // On opening, this key's own function is released so it stays selectable
                        // and the list is narrowed to unassigned functions; on closing, the key's
                        // function is claimed again.
                        void ddOpen(object sender, EventArgs e) {
                            mPLCKeysInfo.Remove(plcKeys[idx].Function);
                            plcKeyCombo.ItemsSource = items.Where(x => !mPLCKeysInfo.Contains(x.Item2)).Select(x => x.Item2.Trim('"'));
                        }

                        void ddClose(object sender, EventArgs e) {
                            mPLCKeysInfo.Add(plcKeys[idx].Function);
                        }
                        // Stores the picked function, looks up its entry in the state's list to
                        // copy the second text and text id, and redraws the PLC keys page. The
                        // expander is reached through the combo's Grid and ScrollViewer parents,
                        // and its Tag is passed so the same table reopens.
                        void comboChange(object sender, SelectionChangedEventArgs e) {
                            if (plcKeyCombo.SelectedItem == null) return;
                            var text = plcKeyCombo.SelectedItem.ToString();
                            plcKeys[idx].Function = text.Trim('"');
                            Tuple<int, string, string> cond = null;
                            if (plcKeyState == PLCKeyType.EPLCKeyState.MachineControl) {
                                cond = mMachineControlInfo.FirstOrDefault(x => x.Item2 == text);
                            }
                            else if (plcKeyState == PLCKeyType.EPLCKeyState.ProgramSelection) {
                                cond = mPgmSelectionInfo.FirstOrDefault(x => x.Item2 == text);
                            }
                            else if (plcKeyState == PLCKeyType.EPLCKeyState.PalletControl) {
                                cond = mPalletControlInfo.FirstOrDefault(x => x.Item2 == text);
                            }
                            else if (plcKeyState == PLCKeyType.EPLCKeyState.ServiceProgram) {
                                cond = mServicePrgInfo.FirstOrDefault(x => x.Item2 == text);
                            }
                            if (cond != null) {
                                plcKeys[idx].Text2 = cond.Item3.Trim('"');
                                plcKeys[idx].TextId = cond.Item1;

                                var expander = (((plcKeyCombo.Parent as Grid).Parent as ScrollViewer).Parent as Expander);
                                Refresh(plcKeysStd, false, Convert.ToInt32(expander.Tag));
                            }
                        }

                        plcKeyCombo.DropDownOpened += ddOpen;
                        plcKeyCombo.DropDownClosed += ddClose;
                        plcKeyCombo.SelectionChanged += comboChange;

                        plcKeyCombo.Unloaded += (s, t) => { plcKeyCombo.DropDownOpened -= ddOpen; plcKeyCombo.DropDownClosed -= ddClose; plcKeyCombo.SelectionChanged -= comboChange; };
                    }
                    else {
                        // Other strings are read-only text with quotes trimmed; the Text2 column
                        // is shown disabled.
                        var textBox = new TextBlock {
                            HorizontalAlignment = HorizontalAlignment.Center,
                            VerticalAlignment = VerticalAlignment.Center,
                            FontSize = UILib.Size17,
                            Text = val.ToString().Trim('"'),
                            IsEnabled = (pName != "Text2"),
                            Foreground = UILib.MacSettingsInnerTxt
                        };
                        c = textBox;
                    }
                }
                else if (val is PLCKeyType.EPLCKeyState) {
                    Enum.TryParse<PLCKeyType.EPLCKeyState>(val.ToString(), out var plcKeyStateEnum);
                    var combo = new ComboBox {
                        HorizontalAlignment = HorizontalAlignment.Stretch,
                        VerticalAlignment = VerticalAlignment.Stretch,
                        FontSize = UILib.Size17,
                        ItemsSource = Enum.GetValues(typeof(PLCKeyType.EPLCKeyState)).Cast<PLCKeyType.EPLCKeyState>().Select(x => x.X()),
                        SelectedItem = plcKeyStateEnum.X(),
                        IsHitTestVisible = !miDemo && iAdmin,
                        Foreground = UILib.MacSettingsInnerTxt,
                    };
                    c = combo;
                    // The first still-unassigned function of each list is found when the combo is
                    // built, not when the state changes.
                    var info = mMachineControlInfo.FirstOrDefault(x => !mPLCKeysInfo.Contains(x.Item2));
                    var info2 = mPgmSelectionInfo.FirstOrDefault(x => !mPLCKeysInfo.Contains(x.Item2));
                    var info3 = mPalletControlInfo.FirstOrDefault(x => !mPLCKeysInfo.Contains(x.Item2));
                    var info4 = mServicePrgInfo.FirstOrDefault(x => !mPLCKeysInfo.Contains(x.Item2));
                    var plcKeyStateCombo = c as ComboBox;
                    // Maps the picked caption back to its state by comparing translations and
                    // stores it. The key then gets the first free function of that state with its
                    // second text and text id, or null and 0 when none is free or the state has no
                    // list. The page is redrawn with the same expander open.
                    void plcKeyStateChange(object sender, SelectionChangedEventArgs e) {
                        var type = PLCKeyType.EPLCKeyState.None;
                        var selectedItem = plcKeyStateCombo.SelectedItem.ToString().X();
                        foreach (var state in Enum.GetValues(typeof(PLCKeyType.EPLCKeyState)).Cast<PLCKeyType.EPLCKeyState>()) {
                            if (selectedItem == state.X()) {
                                type = state;
                                break;
                            }
                        }
                        plcKeys[idx].Type = type;
                        if (type == PLCKeyType.EPLCKeyState.MachineControl) {
                            plcKeys[idx].Function = info == null ? null : info.Item2.Trim('"');
                            plcKeys[idx].Text2 = info == null ? null : info.Item3.Trim('"');
                            plcKeys[idx].TextId = info == null ? 0 : info.Item1;
                        }
                        else if(type == PLCKeyType.EPLCKeyState.ProgramSelection) {
                            plcKeys[idx].Function = info2 == null ? null : info2.Item2.Trim('"');
                            plcKeys[idx].Text2 = info2 == null ? null : info2.Item3.Trim('"');
                            plcKeys[idx].TextId = info2 == null ? 0 : info2.Item1;
                        }
                        else if(type == PLCKeyType.EPLCKeyState.PalletControl) {
                            plcKeys[idx].Function = info3 == null ? null : info3.Item2.Trim('"');
                            plcKeys[idx].Text2 = info3 == null ? null : info3.Item3.Trim('"');
                            plcKeys[idx].TextId = info3 == null ? 0 : info3.Item1;
                        }
                        else if(type == PLCKeyType.EPLCKeyState.ServiceProgram) {
                            plcKeys[idx].Function = info4 == null ? null : info4.Item2.Trim('"');
                            plcKeys[idx].Text2 = info4 == null ? null : info4.Item3.Trim('"');
                            plcKeys[idx].TextId = info4 == null ? 0 : info4.Item1;
                        }
                        else {
                            plcKeys[idx].Function = null;
                            plcKeys[idx].Text2 = null;
                            plcKeys[idx].TextId = 0;
                        }

                        var expanderParent = (((plcKeyStateCombo.Parent as Grid).Parent as ScrollViewer).Parent as Expander);
                        Refresh(plcKeysStd, false, Convert.ToInt32(expanderParent.Tag));
                    }

                    plcKeyStateCombo.SelectionChanged += plcKeyStateChange;
                    plcKeyStateCombo.Unloaded += (s, t) => { plcKeyStateCombo.SelectionChanged -= plcKeyStateChange; };
                }
                // Every matched cell loses its border and is placed at its row and column.
                if (c != null) {
                    if(c is ComboBox) (c as ComboBox).BorderThickness = new Thickness(0);
                    if(c is TextBox) (c as TextBox).BorderThickness = new Thickness(0);
                    Grid.SetColumn(c, col);
                    Grid.SetRow(c, row);
                    grid.Children.Add(c);
                }
            }
            #region Make Table
            // The auto-width column 0 and the 40-unit header row come first, so every later column
            // and row index is shifted by one.
            addColumnDef(true);
            addRowDef();
            //make table from list of properties of an object
            if (cutCAMSettings == null) {
                if (plcKeys != null) {
                    // PLC key headers use raw property names, while finish-rule and exhaust
                    // headers are translated.
                    var nRows = plcKeys.Count;
                    var pis = typeof(PLCKeyType).GetProperties();
                    var nColumns = pis.Length;
                    for (int i = 0; i < pis.Length; i++) {
                        addColumnDef();
                        addText(pis[i].Name, 0, i + 1); //set to row 0 since this is the header
                    }
                    for (int i = 0; i < nRows; i++) {
                        addRowDef();
                        for (int j = 0; j < nColumns; j++) {
                            addValueToGrid(pis[j].GetValue(plcKeys[i]), i + 1, j + 1, i, pis[j].Name, plcKeys[i].Type, (int)plcKeys[i].TextId);
                        }
                    }
                }
                else if (sections != null) MakeExahustSystemTable(true);
                else if (splitters != null) MakeExahustSystemTable(false);
            }
            else {
                // One row per finish rule and one column per FinishRule property.
                var nRows = cutCAMSettings.FinishRules.Length;
                var pis = typeof(Flux.API.FinishRule).GetProperties();
                var nColumns = pis.Length;
                for (int i = 0; i < pis.Length; i++) {
                    addColumnDef();
                    addText(pis[i].Name.X(), 0, i + 1); //set to row 0 since this is the header
                }
                for (int i = 0; i < nRows; i++) {
                    addRowDef();
                    for (int j = 0; j < nColumns; j++) {
                        addValueToGrid(pis[j].GetValue(cutCAMSettings.FinishRules[i]), i + 1, j + 1, i);
                    }
                }
            }
            addLines();
            #endregion
            return grid;
        }

        void MakeTable(object o, PropertyInfo pi, int idx = -1, int exhaustSysIdx = -1, int selPLCKeyExpanderIdx = -1, int selExhaustSysExpanderIdx = -1) {
            object val = pi.GetValue(o);
            if (val == null) return;
            var panel = new StackPanel { Orientation = Orientation.Horizontal, Margin = new Thickness(4) };

            var cutCAMSettings = o as Flux.API.CutCAMSettings;
            var exhaustSystem = o as ExhaustSystem;

            if(cutCAMSettings != null && pi.Name == "FinishRules") { // this is specific for finishing rule MM
                var finishRule = new StackPanel { Orientation = Orientation.Horizontal, Margin = new Thickness(4) };
                var scv = new ScrollViewer { Content = CreateTable(cutCAMSettings), Margin = new Thickness(4) };
                finishRule.Children.Add(scv);

                var okCancel = new DockPanel { LastChildFill = false, Margin = new Thickness(10), VerticalAlignment = VerticalAlignment.Bottom };
                var cntrls = new[] { Vulcan.ECmd.Minus.ToS(), Vulcan.ECmd.Plus.ToS() };
                for (int i = 0; i < cntrls.Length; i++) {
                    var img = new Image { HorizontalAlignment = HorizontalAlignment.Center, Stretch = Stretch.Uniform, Height = 35, Width = 35, Source = ResUtils.GetImage(ResUtils.GetImageName(cntrls[i])) };
                    var btn = new Button { Content = img, Padding = new Thickness(0), Style = ResUtils.GetResource("Res_ExpandOnClick") as Style, Tag = cntrls[i] };
                    // Plus appends a rule with the default after-cut action. Minus asks for a
                    // 1-based rule number, so choosing 2 of 3 removes index 1. In both cases the
                    // array is assigned back and the page redrawn, including when the dialog is
                    // cancelled.
                    void onAdd_RemoveClick(object sender, RoutedEventArgs e) {
                        var button = sender as Button;
                        var str = button.Tag.ToString();
                        var rList = cutCAMSettings.FinishRules.ToList();
                        if (str == Vulcan.ECmd.Plus.ToS()) {
                            rList.Add(new Flux.API.FinishRule(default(Flux.API.EAfterCut)));
                        }
                        else {
                            var wnd = new DeleteIndexWnd(Vulcan.EMsg.DeleteFinishRule.X(), Vulcan.EMsg.FinishRuleIndex.X(), Enumerable.Range(1, cutCAMSettings.FinishRules.Length)) { Owner = CUILib.Settings.WindowOwner };
                            if ((bool)wnd.ShowDialog()) rList.RemoveAt(wnd.SelectedIndex - 1);
                        }
                        cutCAMSettings.FinishRules = rList.ToArray();
                        Refresh(cutCAMSettings);
                    }
                    btn.Click += onAdd_RemoveClick;
                    btn.Unloaded += (s,t) => { btn.Click -= onAdd_RemoveClick; };
                    okCancel.Add(btn);
                    DockPanel.SetDock(btn, Dock.Right);
                }
                finishRule.Children.Add(okCancel);
                panel.Add(finishRule);
            }
            else if(o is PLCKeys) {
                // Each PLC key table takes the next counter value as its expander Tag, starting at
                // 1 because Refresh resets the counter to 0; the cell handlers in CreateTable read
                // this Tag to reopen the expander.
                mPLCKeyExpanderIdx++;
                var plcKeyCmds = new StackPanel { Orientation = Orientation.Horizontal, Margin = new Thickness(4) };
                var expdr = new Expander() { Style = ResUtils.GetResource("ExpanderStyle") as Style, Tag = mPLCKeyExpanderIdx };
                var lbl = new TextBlock {
                    Text = $"PLCKey{idx}",
                    FontSize = 24,
                    Foreground = UILib.TextBrush,
                    Margin = new Thickness(6, 5, 6, 1)
                };
                var ht = lbl.StdMeasure().Height;
                Border header = new Border { Child = lbl, Height = ht + 3, Margin = new Thickness(2, 6, 12, 0), Background = UILib.SettingsHeader, Width = Vulcan.Settings.ScreenSize.Width - 340 };
                expdr.Header = header;

                // The table shows the keys GetPLCKeys returns for this key number, and the owning
                // PLCKeys is passed so edits can redraw it.
                var scv = new ScrollViewer { Content = CreateTable((o as PLCKeys).GetPLCKeys(idx), o as PLCKeys), Margin = new Thickness(4), HorizontalAlignment = HorizontalAlignment.Left };
                expdr.Content = scv;

                // After a redraw only the expander whose key number equals the requested index
                // opens; on a fresh page key 1 is open.
                expdr.IsExpanded = selPLCKeyExpanderIdx != -1 ? selPLCKeyExpanderIdx == idx : idx == 1;
                plcKeyCmds.Children.Add(expdr);

                panel.Add(plcKeyCmds);
            }
            else if(exhaustSystem != null) {
                var cmds = new StackPanel() { Orientation = Orientation.Vertical };
                mExhaustSysExpanderIdx++;

                if(val is List<Section>) cmds.Add(MakeExpander(true));
                else if(val is List<Splitter>) cmds.Add(MakeExpander(false));
                panel.Add(cmds);
            }
            else {
                // Any other collection goes to a DataGrid with generated columns and no sorting.
                var dg = new DataGrid() { ItemsSource = val as IEnumerable, RowHeaderWidth = 0, CanUserSortColumns = false, Margin = new Thickness(4), AutoGenerateColumns = true, Background = Brushes.Transparent, BorderThickness = new Thickness(0) };
                panel.Add(dg);
                if (dg.IsReadOnly)
                    panel.Add(MakeAttribLabel(pi.GetCustomAttribute<LevelAttribute>()));
            }

            mContent.Add(panel);

            // Builds the collapsible section or splitter table with its minus and plus buttons.
            StackPanel MakeExpander(bool iSection = true) {
                var panel = new StackPanel { Orientation = Orientation.Horizontal, Margin = new Thickness(4) };

                var expander = new Expander() { Style = ResUtils.GetResource("ExpanderStyle") as Style, Tag = mExhaustSysExpanderIdx };
                // A requested index opens the matching table (1 for sections, 2 for splitters);
                // without one the sections table opens.
                expander.IsExpanded = selExhaustSysExpanderIdx != -1 ? selExhaustSysExpanderIdx == exhaustSysIdx : exhaustSysIdx == 1;
                var lbl = new TextBlock() {
                    Text = iSection ? 5027.X() : 5028.X(),
                    FontSize = 24,
                    Foreground = UILib.TextBrush,
                    Margin = new Thickness(6, 5, 6, 1)
                };
                var ht = lbl.StdMeasure().Height;
                Border header = new Border { Child = lbl, Height = ht + 3, Margin = new Thickness(2, 6, 12, 0), Background = UILib.SettingsHeader, Width = Vulcan.Settings.ScreenSize.Width - 340 };
                expander.Header = header;

                var cmds = new StackPanel();
                var scv = new ScrollViewer { Content = CreateTable(iSection ? exhaustSystem.Sections : exhaustSystem.Splitters, null, exhaustSystem), Margin = new Thickness(4), HorizontalAlignment = HorizontalAlignment.Left };
                cmds.Add(scv);
                var okCancel = new DockPanel { LastChildFill = false, VerticalAlignment = VerticalAlignment.Bottom, HorizontalAlignment = HorizontalAlignment.Left, IsHitTestVisible = Lib.UserRole == Lib.EUserRole.Setter };
                // Once the table has been laid out, the buttons move to just right of it, 5 units
                // past its width and 35 units up.
                scv.Loaded += (s, t) => { okCancel.Margin = new Thickness(scv.ActualWidth + 5, -35, 10, 10); };
                var cntrls = new[] { Vulcan.ECmd.Minus.ToS(), Vulcan.ECmd.Plus.ToS() };
                for (int i = 0; i < cntrls.Length; i++) {
                    var img = new Image { HorizontalAlignment = HorizontalAlignment.Center, Stretch = Stretch.Uniform, Height = 35, Width = 35, Source = ResUtils.GetImage(ResUtils.GetImageName(cntrls[i])) };
                    var btn = new Button { Content = img, Padding = new Thickness(0), Style = ResUtils.GetResource("Res_ExpandOnClick") as Style, Tag = new System.Tuple<string, bool>(cntrls[i], iSection) };
                    // Plus appends an item named after the new count, e.g. "Section 3" when two
                    // exist, which CreateTable then shows as read-only text; minus removes the
                    // last item if there is one. The list is assigned back and the page redrawn
                    // with this table open.
                    void onAdd_RemoveClick(object sender, RoutedEventArgs e) {
                        var button = sender as Button;
                        MLib.IsExhaustSystemDirty = true;
                        var tuple = button.Tag as Tuple<string, bool>;
                        List<Section> localSection = exhaustSystem.Sections;
                        List<Splitter> localSplitter = exhaustSystem.Splitters;
                        var isSection = tuple.Item2;
                        if (tuple.Item1 == Vulcan.ECmd.Plus.ToS()) {
                            if (isSection) localSection.Add(new Section { SectionName = $"Section {localSection.Count + 1}" });
                            else localSplitter.Add(new Splitter { SplitterName = $"Splitter {localSplitter.Count + 1}" });
                        }
                        else {
                            if (isSection && localSection.Count > 0) localSection.RemoveAt(localSection.Count - 1);
                            else if (!isSection && localSplitter.Count > 0) localSplitter.RemoveAt(localSplitter.Count - 1);
                        }
                        if (isSection) {
                            exhaustSystem.Sections = localSection;
                            Refresh(exhaustSystem, false, -1, 1);
                        }
                        else {
                            exhaustSystem.Splitters = localSplitter;
                            Refresh(exhaustSystem, false, -1, 2);
                        }
                    }
                    btn.Click += onAdd_RemoveClick;
                    btn.Unloaded += (s,t) => { btn.Click -= onAdd_RemoveClick; };
                    okCancel.Add(btn);
                    DockPanel.SetDock(btn, Dock.Right);
                }
                cmds.Add(okCancel);

                expander.Content = cmds;

                panel.Add(expander);

                return panel;
            }
        }

        /// <summary>
        /// Selecting a tab rebuilds the page for the object stored in its Tag.
        /// </summary>
        void OnTabControlSelectionChanged(object sender, RoutedEventArgs e) {
            var rbtn = (RadioButton)sender;
            var o = rbtn.Tag;
            if (o == null) return;

            Refresh(o);
        }

        /// <summary>
        /// Replaces any earlier error label in the row with a red label holding the first
        /// validation error, or an empty one once the box has no error, since Validation.Error
        /// fires both when an error is added and when it is removed.
        /// </summary>
        void OnValidationError(object sender, RoutedEventArgs e) {
            var edit = sender as TextBox;
            var panel = edit.Parent as StackPanel;
            var label = panel.Children.OfType<Label>().Where((a) => a.Name == "ErrLbl").FirstOrDefault();
            if (label != null) panel.Children.Remove(label);
            var lbl = new Label { Name = "ErrLbl", Height = 35, Margin = new Thickness(2), VerticalAlignment = VerticalAlignment.Center, Foreground = Brushes.Red, VerticalContentAlignment = VerticalAlignment.Center };
            if (!Validation.GetHasError(edit))
                lbl.Content = String.Empty;
            else
                lbl.Content = ((System.Windows.Controls.ValidationError)Validation.GetErrors(edit).First()).ErrorContent.ToString();

            panel.Add(lbl);
        }

        /// <summary>
        /// Rebuilds the whole page for o. It clears rows and commands and resets mPLCKeysInfo and
        /// the expander counters, so PLC key assignments and expander Tags are recomputed for the
        /// new rows. iChecked sets the initial state of the Advanced box, and the two sel arguments
        /// pick the expander to reopen.
        /// </summary>
        void Refresh(object o, bool iChecked = false, int selPLCKeyExpanderIdx = -1, int selExhaustSysExpanderIdx = -1) {
            mCmds.Children.Clear();
            mContent.Children.Clear();
            mPLCKeysInfo = new List<string>();

            mPLCKeyExpanderIdx = 0;
            mExhaustSysExpanderIdx = 0;

            var isAdmin = Lib.UserRole == Lib.EUserRole.Setter;
            // Only these types stay editable for the Operator role.
            var ifAbleToEdit = o is MachineSettings || o is DisplaySettings || o is Flux.API.IOSettings || o is Flux.API.CutCAMSettings || o is Flux.API.LaserCAMSettings || o is Flux.API.LaserSeqSettings || o is Flux.API.WorkSupportSettings || o is Flux.API.SkeletonSettings || o is PLCKeys || o is ExhaustSystem;
            var userRole = Lib.UserRole;
            var isAdvanced = userRole == Lib.EUserRole.Programmer;
            var isOperator = userRole == Lib.EUserRole.Operator;
            // Demo mode keeps rows clickable; otherwise an Operator can touch only the types
            // listed above (AxisSettings, for example, is locked), and other roles can touch every
            // type.
            mContent.IsHitTestVisible = miDemo || ((!ifAbleToEdit) && isOperator ? false : true);

            // An optional public Filter(string) method on the object decides, per property and
            // command name, whether it is shown.
            var method = o.GetType().GetMethod("Filter");
            var pis = o.GetType().GetPropertiesByOrder(BindingFlags.Instance | BindingFlags.Public).ToArray();

            // Returns the named properties in the given order, skipping names the object lacks, so
            // the lists below replace both the set and the order of properties shown.
            PropertyInfo[] GetProperties(string[] properties) {
                var result = new List<PropertyInfo>();
                foreach (var propName in properties) {
                    var prop = pis.FirstOrDefault(t => t.Name == propName);
                    if (prop != null) result.Add(prop);
                }
                return result.ToArray();
            }

            var bMade = false;
            var mGrpHdr = (Border)null;
            var lastGrpHdr = (Border)null;
            var ifLaserSeqSettings = (o is Flux.API.LaserSeqSettings);
            var ifWorkSupport = (o is Flux.API.WorkSupportSettings);
            var ifSkeletonSettings = (o is Flux.API.SkeletonSettings);
            var ifIOSettings = (o is Flux.API.IOSettings);
            var ifLaserCAMSettings = (o is Flux.API.LaserCAMSettings);
            var ifCutCAMSettings = (o is Flux.API.CutCAMSettings);
            var ifPLCKeys = o is PLCKeys;
            var ifExhaustSystem = o is ExhaustSystem;
            var ifAxisSetting = o is AxisSettings;

            // For these six types only the listed properties are shown, in list order, so the
            // fixed j positions below refer to that order.
            if(ifLaserSeqSettings) pis = GetProperties(mLaserSeqPropertiesAdmin.Select(s => s.Item1).ToArray());
            if(ifWorkSupport) pis = GetProperties(mWorkSupportProperties.Select(s => s.Item1).ToArray());
            if(ifSkeletonSettings) pis = GetProperties(mSkeletonPropertiesAdmin.Select(s => s.Item1).ToArray());
            if(ifIOSettings) pis = GetProperties(mImportSettingsProperties.Select(s => s.Item1).ToArray());
            if(ifLaserCAMSettings) pis = GetProperties(mLaserCAMPropertiesAdmin.Select(s => s.Item1).ToArray());
            if(ifCutCAMSettings) pis = GetProperties(mCutCAMProperties.Select(s => s.Item1).ToArray());

            var advancedBox = (CheckBox)null;
            var advancedBox2 = (CheckBox)null;
            for (var j = 0; j < pis.Length; j++) {
                var pi = pis[j];
                // Headers start at fixed positions in the filtered list: with every listed
                // property present, admin headers open before LaserProcessSeq, MovePiercePts and
                // CutWithSingleHead. Operators get the route header one entry earlier and see only
                // the operator subset; a header made at a skipped property is removed later if no
                // row follows it.
                if (ifLaserSeqSettings) {
                    if (j == 0) mGrpHdr = MakeGroupHeader(Vulcan.EMsg.LaserSequence.X());
                    if (isAdmin || isAdvanced) {
                        if (j == 3) mGrpHdr = MakeGroupHeader(Vulcan.EMsg.RouteTraverse.X());
                        else if (j == 13) mGrpHdr = MakeGroupHeader(Vulcan.EMsg.LaserHeads.X());
                        if(mLaserSeqPropertiesAdmin.FirstOrDefault(t => t.Item1 == pi.Name) is null) continue;
                    }
                    else if(isOperator) {
                        if (j == 2) mGrpHdr = MakeGroupHeader(Vulcan.EMsg.RouteTraverse.X());
                        else if (j == 13) mGrpHdr = MakeGroupHeader(Vulcan.EMsg.LaserHeads.X());
                        if(!mLaserSeqPropertiesOperator.Contains(pi.Name)) continue;
                    }
                }
                else if(ifWorkSupport) {
                    if (j == 0) mGrpHdr = MakeGroupHeader(Vulcan.EMsg.WorkSupportConfiguation.X());
                    else if (j == 3) mGrpHdr = MakeGroupHeader(Vulcan.EMsg.SheetLoadingTolerance.X());
                    if(mWorkSupportProperties.FirstOrDefault(t => t.Item1 == pi.Name) is null) continue;
                }
                else if(ifSkeletonSettings) {
                    if (j == 0) mGrpHdr = MakeGroupHeader(Vulcan.EMsg.SheetCuttingRules.X());
                    if (isAdmin || isAdvanced) {
                        if (j == 7) mGrpHdr = MakeGroupHeader(Vulcan.EMsg.SheetCutParams.X());
                        if(mSkeletonPropertiesAdmin.FirstOrDefault(t => t.Item1 == pi.Name) is null) continue;
                    }
                    else if(isOperator && !mSkeletonPropertiesOperator.Contains(pi.Name)) continue;
                }
                else if (ifIOSettings) {
                    if (j == 0) mGrpHdr = MakeGroupHeader(Vulcan.EMsg.ImportSettings.X());
                    else if (j == 7) mGrpHdr = MakeGroupHeader(Vulcan.EMsg.DXFSettings.X());
                    else if (j == 8) mGrpHdr = MakeGroupHeader(Vulcan.EMsg.SplineConversion.X());
                    else if (j == 9) mGrpHdr = MakeGroupHeader(Vulcan.EMsg.LayerMapping.X());
                    if(mImportSettingsProperties.FirstOrDefault(t => t.Item1 == pi.Name) is null) continue;
                }
                else if(ifLaserCAMSettings) {
                    // The first LaserCAM row is the Advanced box; the corner processing header
                    // starts in the box's state and is tagged by MakeGroupHeader so the box can
                    // toggle it.
                    if (j == 0) {
                        advancedBox = MakeCheckBox("Advanced");
                        advancedBox.Click += OnAdvancedBoxClick;
                        advancedBox.Unloaded += (s, t) => { advancedBox.Click -= OnAdvancedBoxClick; };
                        mGrpHdr = MakeGroupHeader(Vulcan.EMsg.Cutting.X());
                    }
                    if(isAdmin || isAdvanced) {
                        if (j == 4) mGrpHdr = MakeGroupHeader(Vulcan.EMsg.PierceSettings.X());
                        else if (j == 5) {
                            mGrpHdr = MakeGroupHeader(Vulcan.EMsg.CornerProcessing.X());
                            mGrpHdr.Visibility = (advancedBox != null && advancedBox.IsChecked == true) ? Visibility.Visible : Visibility.Collapsed;
                        }
                        else if (j == 7) mGrpHdr = MakeGroupHeader(Vulcan.EMsg.ScrapCutting.X());
                        if(mLaserCAMPropertiesAdmin.FirstOrDefault(t => t.Item1 == pi.Name) is null) continue;
                    }
                    else if(isOperator) {
                        if (j == 3) {
                            mGrpHdr = MakeGroupHeader(Vulcan.EMsg.CornerProcessing.X());
                            mGrpHdr.Visibility = (advancedBox != null && advancedBox.IsChecked == true) ? Visibility.Visible : Visibility.Collapsed;
                        }
                        if(!mLaserCAMPropertiesOperator.Contains(pi.Name)) continue;
                    }
                }
                else if(ifCutCAMSettings) {
                    // CutCAM gets its own Advanced box before the finishing rules, and the element
                    // ordering header starts in that box's state.
                    if (j == 0) {
                        advancedBox2 = MakeCheckBox("Advanced");
                        advancedBox2.Click += OnAdvancedBoxClick;
                        advancedBox2.Unloaded += (s, t) => { advancedBox2.Click -= OnAdvancedBoxClick; };
                        mGrpHdr = MakeGroupHeader(Vulcan.EMsg.FinishingRules.X());
                    }
                    else if (j == 1) mGrpHdr = MakeGroupHeader(Vulcan.EMsg.MicrojointSettings.X());
                    else if (j == 4) {
                        mGrpHdr = MakeGroupHeader(Vulcan.EMsg.ElementOrdering.X());
                        mGrpHdr.Visibility = (advancedBox2 != null && advancedBox2.IsChecked == true) ? Visibility.Visible : Visibility.Collapsed;
                    }
                    if(mCutCAMProperties.FirstOrDefault(t => t.Item1 == pi.Name) is null) continue;
                }
                // Other objects take headers from GroupSettingsAttribute; this also replaces a
                // positional header chosen above with the property's own header, or with null.
                if (!ifPLCKeys && !ifExhaustSystem) mGrpHdr = MakeGroupHeader(pi);
                // A new header removes the previous one if no row was built since it, so empty
                // groups are not shown.
                if (mGrpHdr != null) {
                    if (!bMade) mContent.Children.Remove(lastGrpHdr);
                    lastGrpHdr = mGrpHdr;
                    bMade = false;
                }
                // Axis settings skip dependent properties: a zero homing sequence skips the next 8
                // and SetCurrentPosition homing skips the next 6. The current property is still
                // shown and j++ then steps past the gap, e.g. j 10 becomes 18 and the loop resumes
                // at 19.
                if(ifAxisSetting) {
                    var settings = o as AxisSettings;
                    if(pi.Name == "HomingDirectionAndSequence" && (int)settings.HomingDirectionAndSequence == 0)
                        j = j + 8;
                    else if(pi.Name == "HomingMode" && settings.HomingMode == AxisSettings.EHomingMode.SetCurrentPosition)
                        j += 6;
                }
                if (pi.GetCustomAttribute<SkipAttribute>() == null) {
                    if (method == null || (bool)method.Invoke(o, new object[] { pi.Name })) {
                        bMade = true; //don't show group headers with nothing in them
                        // The Advanced box goes before the third AxisSettings row or the second
                        // PLCOptions row; only a Setter gets clickable advanced rows, and iChecked
                        // carries the ticked state across a Regen redraw.
                        if ((o is AxisSettings && j == 2) || (o is PLCOptions && j == 1)) {
                            advancedBox = MakeCheckBox("Advanced", -225, isAdmin, iChecked);
                            advancedBox.Click += OnAdvancedBoxClick;
                            advancedBox.Unloaded += (s,t) => { advancedBox.Click -= OnAdvancedBoxClick; };
                        }

                        MakeControl(o, pi, Translate(pi.Name), selPLCKeyExpanderIdx, selExhaustSysExpanderIdx);
                        // With j++ the next property visited is eleven positions on, e.g. 0 then
                        // 11.
                        if (ifPLCKeys) j = j + 10; // to iterate to next element
                    }
                }
            }

            // A trailing header with no rows after it is removed too.
            if (!bMade && lastGrpHdr != null) mContent.Children.Remove(lastGrpHdr);
            // Demo mode shows no command buttons.
            if (miDemo) return;

            // Commands are public void methods without parameters marked with CmdAttribute; each
            // must pass Filter, need no level above UserLevel and lack SkipAttribute.
            var mInfos = o.GetType().GetMethods().Where(a => a.GetCustomAttribute<CmdAttribute>() != null && a.ReturnType == typeof(void) && a.GetParameters().Length == 0).ToList();
            for (var j = 0; j < mInfos.Count; j++) {
                var info = mInfos[j];
                if (method == null || (bool)method.Invoke(o, new object[] { info.Name })) {
                    var attrLevel = info.GetCustomAttribute<LevelAttribute>();
                    if (attrLevel == null || attrLevel.Level <= UserLevel) {
                        if (info.GetCustomAttribute<SkipAttribute>() == null) MakeCmdButton(o, info, Translate(info.Name));
                    }
                }
            }
        }
        
        /// <summary>
        /// Shows or hides every advanced row and the first advanced header together. Clickability
        /// is the negated Tag, which equals the iReadOnly argument MakeCheckBox received.
        /// </summary>
        void OnAdvancedBoxClick(object sender, RoutedEventArgs e) {
            var box = sender as CheckBox;
            var isChecked = (bool)box.IsChecked;
            var iAdmin = !(bool)box.Tag;
            var advanceStkPanels = mContent.Children.OfType<StackPanel>().Where(x => x.Tag?.ToString() == "AdvancedStkPanel");
            foreach (var stkPanel in advanceStkPanels) {
                stkPanel.Visibility = isChecked ? Visibility.Visible : Visibility.Collapsed;
                stkPanel.IsHitTestVisible = iAdmin;
            }
            var advancedBrdr = mContent.Children.OfType<Border>().FirstOrDefault(x => x.Tag?.ToString() == "AdvancedStkPanel");
            if(advancedBrdr != null) {
                advancedBrdr.Visibility = isChecked ? Visibility.Visible : Visibility.Collapsed;
                advancedBrdr.IsHitTestVisible = iAdmin;
            }
        }

        internal static void OnManipulationBoundaryFeedback(object sender, ManipulationBoundaryFeedbackEventArgs e) {
            e.Handled = true;
        }

        static void SetValue(object s, PropertyInfo pi, object value) {
            pi.SetValue(s, value);
        }

        /// <summary>
        /// Type names treated as leaf values: AddTabItem does not turn properties of these types
        /// into tabs, and MakeControl renders vectors of these element types inside the page. Names
        /// are compared without namespace.
        /// </summary>
        static string[] sTypes = new string[] { "Double", "Int64", "Byte", "String", "Boolean", "Int32", "Double[]", "Int16", "Single", "String[]", "AxisCorrection", "FinishRule", "Section", "Splitter"};

        /// <summary>
        /// Static, so every instance shares one level; IsReadOnly and the command filter in Refresh
        /// compare against it, and it starts at -1.
        /// </summary>
        internal static int UserLevel {
            get {
                return sUserLevel;
            }
            set {
                sUserLevel = value;
            }
        }

        /// <summary>
        /// Names that parse as SC use the enum's own translation and others the string translation;
        /// when the result equals the input, the name is passed through UnCamel instead.
        /// </summary>
        internal static string Translate(string name) {
            var res = name;
            if (Enum.TryParse(name, out SC eStr)) res = eStr.X();
            else res = name.X();
            if (res == name) res = name.UnCamel();

            return res;
        }

        public enum EMeasure {
            Length,
            Speed,
            Time,
            Force,
            Percent,
            Valve,
            Pressure,
            StiffnessForce,
            Resolution,
            Time5,
            Acceleration,
            DA,
            Current,
            LengthMicron,
            Voltage,
            Tonnage,
            TimeInS,
            TorqueConstant,
            RotationalSpeed,
            TimeInH,
            TimeInMin,
            CurrentInA,
            RotationalDisplacement,
            VolumeInCC,
            Torque,
            VoltageInmV,
            BaudRate,
            Angle,
            None,
            TimeInMS,
            Power,
            AccDec,
            DegreeInCelsius,
            SpeedInM,
            SpeedInAngle,
            AccDecInAngle,
            PressureInMilli,
            StorageInGB,
            Frequency,
            TimeInMicroS
        }
        /// <summary>
        /// Names listed here are translated through the enum overload of X in Translate.
        /// </summary>
        public enum SC {
            ColorTheme,
            AllowTablePgm
        }

        /// <summary>
        /// Shared by every instance, so unnamed tabs keep counting from one page to the next.
        /// </summary>
        static int mIncrement = 0;
        /// <summary>
        /// Adds a top-level tab; iAdd true makes the button always appear and lets AddTabItem
        /// replace the caption with the object's Name property.
        /// </summary>
        void lb(object obj, string name = "") {
            AddTabItem(obj, (name == "" ? (++mIncrement).ToString() : name), null, true);
        }

        static int sUserLevel = -1;
        Dictionary<string, Style> mStyles = new Dictionary<string, Style>();
        object mObject = null;
        DockPanel mDockPanel = new DockPanel();
        DockPanel mContentPanel = new DockPanel { Margin = new Thickness(0, 8, 8, 8) };
        Border mContentBorder = new Border { CornerRadius = new CornerRadius(6, 12, 12, 12) };
        StackPanel mPanel = new StackPanel();
        /// <summary>
        /// Running counters used as expander Tags; Refresh resets both to 0 and each table
        /// increments its counter before use, so the first expander gets 1.
        /// </summary>
        int mPLCKeyExpanderIdx = 0;
        int mExhaustSysExpanderIdx = 0;
        bool miDemo = false;
        StackPanel mCmds = new StackPanel { Orientation = Orientation.Vertical, VerticalAlignment = VerticalAlignment.Center };
        StackPanel mContent = new StackPanel();
        /// <summary>
        /// Each entry pairs a property name with its unit text. The order sets display order and
        /// the fixed header positions in Refresh, and MakeTextBox reads the unit.
        /// </summary>
        private List<Tuple<string, string>> mLaserSeqPropertiesAdmin = new List<Tuple<string, string>> {
            new Tuple<string, string>("LaserProcessSeq", ""),
            new Tuple<string, string>("LaserSeq", ""),
            new Tuple<string, string>("PrePiercePartwise", ""),
            new Tuple<string, string>("MovePiercePts", ""),
            new Tuple<string, string>("MovePiercePtsForTipping", ""),
            new Tuple<string, string>("MicrojointNestedHoles", ""),
            new Tuple<string, string>("RouteSmallHoleThreshold", "mm"),
            new Tuple<string, string>("OvershootHeight", "mm"),
            new Tuple<string, string>("RouteAroundHoles", ""),
            new Tuple<string, string>("RouteAllowance", "mm"),
            new Tuple<string, string>("RouteMaxPenalty", "mm"),
            new Tuple<string, string>("RouteAllowanceTipping", "mm"),
            new Tuple<string, string>("MaxHeadDownTraverseDist", "mm"),
            new Tuple<string, string>("CutWithSingleHead", ""),
        };
        /// <summary>
        /// The subset of laser sequence properties shown to the Operator role.
        /// </summary>
        string[] mLaserSeqPropertiesOperator = new string[] { "LaserSeq", "MovePiercePts", "MovePiercePtsForTipping", "MicrojointNestedHoles", "RouteAroundHoles", "CutWithSingleHead" };
        /// <summary>
        /// Used for every role; there is no operator subset.
        /// </summary>
        List<Tuple<string, string>> mWorkSupportProperties = new List<Tuple<string, string>>
        {
            new Tuple<string, string>("SlatDistance", "mm"),
            new Tuple<string, string>("FirstSlatOffset", "mm"),
            new Tuple<string, string>("SupportPinDistance", "mm"),
            new Tuple<string, string>("ShtLoadErrorX", "mm"),
            new Tuple<string, string>("ShtLoadErrorY", "mm"),
            new Tuple<string, string>("ShtLoadErrorAng", "°"),
        };
        /// <summary>
        /// Skeleton rows for Setter and Programmer; the header position j == 7 refers to this
        /// order.
        /// </summary>
        private List<Tuple<string, string>> mSkeletonPropertiesAdmin = new List<Tuple<string, string>> {
            new Tuple<string, string>("SliceSheet", ""),
            new Tuple<string, string>("SliceSheetXSpacing", "mm"),
            new Tuple<string, string>("SliceSheetYSpacing", "mm"),
            new Tuple<string, string>("CreateRemnantSheet", ""),
            new Tuple<string, string>("MinRemnantSheetWidth", "mm"),
            new Tuple<string, string>("FinalCutXOffset", "mm"),
            new Tuple<string, string>("SliceAtEnd", ""),
            new Tuple<string, string>("SliceJointGapSheet", "mm"),
            new Tuple<string, string>("SliceJointGapPart", "mm"),
            new Tuple<string, string>("SlicePierceDistFromPart", "mm"),
            new Tuple<string, string>("SliceMeasureDist", "mm"),
            new Tuple<string, string>("SliceOvertravel", "mm"),
        };
        /// <summary>
        /// The subset of skeleton properties shown to the Operator role.
        /// </summary>
        string[] mSkeletonPropertiesOperator = new string[] { "SliceSheet", "SliceSheetXSpacing", "SliceSheetYSpacing", "CreateRemnantSheet", "MinRemnantSheetWidth", "FinalCutXOffset", "SliceAtEnd" };
        /// <summary>
        /// Import rows for every role; the header positions 0, 7, 8 and 9 in Refresh refer to this
        /// order, and the two layer-name lists get the comma-separated editor.
        /// </summary>
        List<Tuple<string, string>> mImportSettingsProperties = new List<Tuple<string, string>> {
            new Tuple<string, string>("DXFUnit",""),
            new Tuple<string, string>("StitchThreshold","mm"),
            new Tuple<string, string>("MaxThickness","mm"),
            new Tuple<string, string>("IgnoreLayers",""),
            new Tuple<string, string>("ExplodeBlock2D",""),
            new Tuple<string, string>("DXFWhiteToBlack",""),
            new Tuple<string, string>("DarkenColors",""),
            new Tuple<string, string>("DXFInteriorAngle",""),
            new Tuple<string, string>("SplineConvert",""),
            new Tuple<string, string>("AuxilaryLayerNames",""),
            new Tuple<string, string>("MarkLayerNames",""),
        };
        private List<Tuple<string, string>> mLaserCAMPropertiesAdmin = new List<Tuple<string, string>> {
            new Tuple<string, string>("ChooseCCBy", ""),
            new Tuple<string, string>("OpenPlineProcess", ""),
            new Tuple<string, string>("BackCutOpenPlines", ""),
            new Tuple<string, string>("StitchCutDist","mm"),
            new Tuple<string, string>("ApproachOverCenter", ""),
            new Tuple<string, string>("CornerRoundingTolerance", ""),
            new Tuple<string, string>("MaxLoopingExtension", ""),
            new Tuple<string, string>("ScrapGridSize", "mm"),
            new Tuple<string, string>("ScrapGridAppLength", "mm"),
        };
        /// <summary>
        /// Operator subset of LaserCAM rows; CornerRoundingTolerance and MaxLoopingExtension are
        /// also advanced rows in MakeTextBox.
        /// </summary>
        string[] mLaserCAMPropertiesOperator = new string[] { "OpenPlineProcess", "BackCutOpenPlines", "CornerRoundingTolerance", "MaxLoopingExtension" };
        /// <summary>
        /// CutCAM rows for every role; FinishRules is shown as a table, and ElemSortStart and
        /// ElemSortDirection are advanced rows.
        /// </summary>
        private List<Tuple<string, string>> mCutCAMProperties = new List<Tuple<string, string>> {
            new Tuple<string, string>("FinishRules", ""),
            new Tuple<string, string>("WirejointWidth", "mm"),
            new Tuple<string, string>("MaxDipIntoSlats", "mm"),
            new Tuple<string, string>("MaxMicrojoints", ""),
            new Tuple<string, string>("ElemSortStart", ""),
            new Tuple<string, string>("ElemSortDirection", "")
        };

        /// <summary>
        /// Function lists for PLC keys per key state; CreateTable uses Item1 as the text id, Item2
        /// as the function and Item3 as the second text.
        /// </summary>
        private List<Tuple<int, string, string>> mMachineControlInfo = Lib.MachineControlInfo;
        private List<Tuple<int, string, string>> mPgmSelectionInfo = Lib.ProgramSelectionInfo;
        private List<Tuple<int, string, string>> mPalletControlInfo = Lib.PalletControlInfo;
        private List<Tuple<int, string, string>> mServicePrgInfo = Lib.ServicePrgInfo;
        /// <summary>
        /// Functions already assigned to keys on the current page; Refresh empties it and the
        /// function combos fill it again as they are built.
        /// </summary>
        private List<string> mPLCKeysInfo = new List<string>();
    }
}

/*
 * Provides a full-screen editor for two laser condition books: the laser book opened from
 * laserPath and the DCA book opened from dcaPath. A main tab control switches between the laser
 * book, the DCA book and the ramp cycle control, and DBData and DBBook follow whichever tab is
 * selected. On the laser tab, six to eight combo boxes narrow the pages step by step: material,
 * thickness, nozzle diameter, gas, treatment and film. Each step filters the previous step's
 * pages, and setting CurrentPage redraws that page's tables as nested tabs built from their dotted
 * names. Value edits come back as "page:table:field" keys and set iDBModified. The Done command
 * renumbers page ids, saves both books and closes the window, and OnClosed detaches every handler
 * recorded in mHandlers.
 */
using CAMLib;
using CUILib;
using LaserTableConfigurator;
using PelbeRex;
using static PelbeRex.PLCOptions;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using static PelbeRex.DisplaySettings;

namespace Vulcan
{
    /// <summary>
    /// A window that is the only writer of iDBModified and of the page selection state below; all
    /// editing runs on the UI thread through event handlers.
    /// </summary>
    internal class LaserDBView : Window
    {
        /// <summary>
        /// Every ConditionsTable, button and tab control that gets an event handler in this class
        /// is added here, so OnClosed can find it and detach the matching handler by type and Tag.
        /// </summary>
        List<UIElement> mHandlers = new List<UIElement>();
        /// <summary>
        /// Backing field for CurrentPage; assign through the property so the tables are redrawn.
        /// </summary>
        private LaserDBPage mPage;
        /// <summary>
        /// Loaded on first read of DefaultDBBook and set back to null after SaveAsDefaults, so the
        /// next read loads the file again from disk.
        /// </summary>
        private LaserDBData mDefaultDBBook;
        /// <summary>
        /// Loaded on first read of TrumpfDefaultDBBook; this class never saves or resets it.
        /// </summary>
        private LaserDBData mTrumpfDefaultDBBook;
        /// <summary>
        /// Created by DrawPageInfo in ELaserMsg order; they stay null when the laser book has no
        /// pages, which is why OnClosed checks each one.
        /// </summary>
        private ComboBox mFilm;
        private ComboBox mGasType;
        private ComboBox mMaterial;
        private ComboBox mNozzleDia;
        private ComboBox mThickness;
        private ComboBox mTreatment;
        /// <summary>
        /// mFocusDiameter and mVarimode exist only when DrawPageInfo draws seven or eight columns;
        /// miFocusDiameter and miVarimode record that.
        /// </summary>
        private ComboBox mFocusDiameter;
        private ComboBox mVarimode;
        /// <summary>
        /// Cascade of deferred LINQ queries, each filtering the one above: material, then
        /// thickness, nozzle diameter, gas and treatment. They are re-evaluated whenever
        /// enumerated, so they follow later changes to DBBook.Pages.
        /// </summary>
        private IEnumerable<LaserDBPage> mGasPages;
        private IEnumerable<LaserDBPage> mMaterialPages;
        private IEnumerable<LaserDBPage> mNozzleDiaPages;
        private IEnumerable<LaserDBPage> mThicknessPages;
        private IEnumerable<LaserDBPage> mTreatmentPages;
        /// <summary>
        /// The two books edited by this window. Done saves both, whichever one was changed.
        /// </summary>
        private LaserDBData mLaserdb, mDCAdb;
        /// <summary>
        /// Page id to open first. DrawPageInfo falls back to the first page when it is 0 or matches
        /// no page.
        /// </summary>
        private int mPageId;
        /// <summary>
        /// mMainTab holds index 0 laser book, 1 DCA book and 2 ramp cycles. mLaserTab and mDCATab
        /// are cleared and refilled by DrawPage.
        /// </summary>
        private TabControl mDCATab, mLaserTab, mMainTab;
        private RampCycleCtrl mRampCycleCtrl;
        private VerticalToolbar mToolbar;
        /// <summary>
        /// Set by every edit path in this class; only Done reads it, to decide whether to offer
        /// saving.
        /// </summary>
        private bool iDBModified;
        /// <summary>
        /// miTMMTheme skips the child tab style and widens editor margins. miKL59 adds the focus
        /// diameter column and, with Varimode on, the varimode column.
        /// </summary>
        private bool miTMMTheme, miKL59, miFocusDiameter, miVarimode;
        private string mDCAPath;
        private string mLaser = "laser"; // required to create Laser Tab.
        /// <summary>
        /// The full toolbar command set. OnMainTabSelectionChanged puts it back when the laser tab
        /// is selected again.
        /// </summary>
        private string[] mLaserCmds;
        /// <summary>
        /// Tables captured by the Copy button. They are only read when Paste runs, and only if
        /// their names still start with mTable.
        /// </summary>
        private TableData[] mRefTables;
        /// <summary>
        /// Last selected index of a deep tab control. DrawPage applies it to every new tab control,
        /// so a redraw keeps the same sub-tab open.
        /// </summary>
        private int mSelIdx;
        /// <summary>
        /// Dotted prefix of the table group in view, such as an owner name or "owner.subtab". The
        /// selection handlers set it, and Copy and Paste match table names against it.
        /// </summary>
        private string mTable;

        /// <summary>
        /// Both books must be loaded and the KL59 flags set before SetContent, because SetContent
        /// reads DBBook and draws the info bar from these values.
        /// </summary>
        public LaserDBView(string laserPath, string dcaPath)
        {
            mLaserdb = new LaserDBData(laserPath);
            mDCAPath = dcaPath;
            mDCAdb = new LaserDBData(dcaPath); 
            mPageId = CAMLib.Lib.DBPageId;
            Style = ResUtils.GetResource("VulcanDialog") as Style;
            Top = Left = 0;
            Background = UILib.MacInfoTabBgrd;
            Foreground = UILib.MacSettingsInnerTxt;

            miTMMTheme = Settings.ThemeType == EThemeType.OBVIBEX;
            miKL59 = MLib.PLCOptions.LaserCutHeadType == ELaserCutHeadType.TrumpfKL59;
            // LaserDBBook is used here as a type name, so this flag belongs to the type and not to
            // either book. It is set before any table is drawn.
            LaserDBBook.IsTrumpfKL59 = miKL59;
            mRampCycleCtrl = new RampCycleCtrl();
            // Builds the whole window content. It is also called again by ExecuteCmd when the
            // laser book goes from zero pages to one, or from one page to zero.
            SetContent();
        }

        /// <summary>
        /// Detaches every handler this window attached, so the combos, toolbar and tables no longer
        /// call back into a closed window.
        /// </summary>
        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);
            Owner?.Activate();
            if (mMaterial != null) mMaterial.SelectionChanged -= OnMaterialChanged;
            if (mThickness != null) mThickness.SelectionChanged -= OnThicknessChanged;
            if (mNozzleDia != null) mNozzleDia.SelectionChanged -= OnNozzleDiaChanged;
            if (mGasType != null) mGasType.SelectionChanged -= OnGasTypeChanged;
            if (mTreatment != null) mTreatment.SelectionChanged -= OnTreatmentChanged;
            if (mFilm != null) mFilm.SelectionChanged -= OnFilmChanged;
            if (mFocusDiameter != null) mFocusDiameter.SelectionChanged -= OnFocusDiameterChanged;
            if (mVarimode != null) mVarimode.SelectionChanged -= OnVarimodeChanged;
            if (mToolbar != null) mToolbar.Click -= OnToolbarClick;
            if (mMainTab != null) mMainTab.SelectionChanged -= OnMainTabSelectionChanged;

            // The handler to remove is chosen by type and Tag. Buttons tagged with an ECmd are
            // copy/paste buttons, and other buttons are table settings buttons. A tab control
            // tagged with mLaser is mLaserTab, and any other tab control got
            // OnTabCtrlSelectionChanged in DrawPage.
            mHandlers.ForEach(a =>
            {
                if (a is ConditionsTable table) { table.ValueChanged -= OnValueChanged; table.Detach(); }
                if (a is Button b)
                {
                    if (b.Tag is ECmd) b.Click -= OnCopyPasteClick;
                    else b.Click -= OnTableSettingsClick;
                }

                if (a is TabControl ctrl)
                {
                    if (ctrl.Tag?.ToString() == mLaser) ctrl.SelectionChanged -= OnLaserSelectionChanged;
                    else ctrl.SelectionChanged -= OnTabCtrlSelectionChanged;
                }
            });
        }

        /// <summary>
        /// Every assignment redraws through DrawPage, including assigning the same page again.
        /// Assigning null leaves the tabs as they were, because DrawPage returns at once.
        /// </summary>
        private LaserDBPage CurrentPage
        {
            get { return mPage; }
            set
            {
                mPage = value;
                DrawPage();
            }
        }

        /// <summary>
        /// Resolves through DBData, so it switches books when the main tab moves between index 0
        /// and 1.
        /// </summary>
        private LaserDBBook DBBook => DBData.LaserDBBook;

        private LaserDBData DBData
        {
            // Any main tab index other than 1, including the ramp cycle tab, resolves to the laser
            // book.
            get { return !IsDCA ? mLaserdb : mDCAdb; }
        }

        /// <summary>
        /// Defaults file used by RestoreDefaults in EDefaultsMode.Vulcan and by SaveAsDefaults. If
        /// it does not exist yet, it is first created as a copy of lasermaster.config from the same
        /// CNC folder.
        /// </summary>
        private LaserDBData DefaultDBBook
        {
            get
            {
                if (mDefaultDBBook == null)
                {
                    var pdPath = Path.Combine(Lib.ProgramDataPath, Lib.CNCName);
                    var defPath = Path.Combine(pdPath, "defaults.config");
                    // File.Copy throws if lasermaster.config is not there either, so the first
                    // restore or save needs that file.
                    if (!File.Exists(defPath)) File.Copy(Path.Combine(pdPath, "lasermaster.config"), defPath);
                    mDefaultDBBook = new LaserDBData(defPath);
                }
                return mDefaultDBBook;
            }
        }

        /// <summary>
        /// Same lazy pattern as DefaultDBBook, with its own file "TrumpfDefaults.config", seeded
        /// from lasermaster.config when missing.
        /// </summary>
        private LaserDBData TrumpfDefaultDBBook
        {
            get
            {
                if (mTrumpfDefaultDBBook == null)
                {
                    var pdPath = Path.Combine(Lib.ProgramDataPath, Lib.CNCName);
                    var trumpfDefPath = Path.Combine(pdPath, "TrumpfDefaults.config");
                    if (!File.Exists(trumpfDefPath)) File.Copy(Path.Combine(pdPath, "lasermaster.config"), trumpfDefPath);
                    mTrumpfDefaultDBBook = new LaserDBData(trumpfDefPath);
                }
                return mTrumpfDefaultDBBook;
            }
        }

        /// <summary>
        /// Reads mMainTab, so it must not be evaluated before SetContent has created mMainTab.
        /// DBBook, DrawPage and the toolbar handler all depend on it.
        /// </summary>
        private bool IsDCA => mMainTab.SelectedIndex == 1;

        /// <summary>
        /// Draws a table whose name ends in "common". With isTable it becomes an extra full-width
        /// row under the existing grid. Otherwise its fields become a strip of labelled editors
        /// docked above the tab's existing content.
        /// </summary>
        private void DrawCommonTables(int pageId, TableData tData, TabItem tabItem, bool isTable)
        {
            var tabContent = tabItem.Content as UIElement;
            WrapPanel conditions;
            if (isTable)
            {
                // Expects the tab's content to be a ScrollViewer whose content is a Grid, which is
                // the form MakeTables gives with iScrollable set.
                var grid = (((tabContent as ScrollViewer).Content as Grid));
                // The row count is read before a row is added, so it is the index of the new row.
                // For example, a 3-row, 4-column grid gets the table in row 3, spanning 4 columns.
                var row = grid.RowDefinitions.Count;
                var col = grid.ColumnDefinitions.Count;
                grid.RowDefinitions.Add(new RowDefinition());
                // Not scrollable, because it already sits inside the tab's ScrollViewer.
                var tb = MakeTables(pageId, new List<TableData>() { tData }, false);
                tb.Margin = new Thickness(0);
                grid.Children.Add(tb);
                Grid.SetRow(tb, row);
                Grid.SetColumnSpan(tb, col);
                return;
            }

            conditions = new WrapPanel() { Margin = new Thickness(-3, 0, -3, 10), HorizontalAlignment = HorizontalAlignment.Stretch, Background = UILib.CtrlsPageBgrd };
            // Fields[i] and Values[i] are paired by position, so both lists must have the same
            // order and length.
            for (int i = 0; i < tData.S.Fields.Count; i++)
            {
                Field field = tData.S.Fields[i];
                conditions.Children.Add
                    (
                        new TextBlock()
                        {
                            Margin = new Thickness(10, 0, 0, 0),
                            Text = field.F.DisplayName + " : ",
                            FontWeight = FontWeights.Bold,
                            FontSize = 17
                        }
                    );
                var tConditions = new ConditionsTable();
                // Key format read back by OnValueChanged. For example, page 4, table 12 and field
                // 3 give "4:12:3", and the ids must be integers for that parse.
                var key = $"{CurrentPage.Id}:{tData.S.Id}:{field.F.Id}";
                // Each field gets its own ConditionsTable instance to make its editor. Each
                // instance is hooked to OnValueChanged and recorded in mHandlers.
                var tb = tConditions.MakeControl(field.F.Type, tData.Values[i].ToString(), key, false);
                if (miTMMTheme) tb.Margin = new Thickness(5, 0, 30, 0);
                tConditions.ValueChanged += OnValueChanged;
                mHandlers.Add(tConditions);
                conditions.Children.Add(tb);
            }

            // The tab content is replaced by a DockPanel. The conditions strip is docked on top,
            // and the previous content, added last, fills the rest of the space.
            var tabCtrl = new DockPanel();
            tabItem.Content = tabCtrl;
            tabCtrl.Children.Add(conditions);
            DockPanel.SetDock(conditions, Dock.Top);
            tabCtrl.Children.Add(tabContent);
        }

        /// <summary>
        /// Builds the Copy and Paste buttons, each tagged with its ECmd so OnCopyPasteClick and
        /// OnClosed can tell them apart.
        /// </summary>
        private StackPanel DrawCopyPasteBtns()
        {
            // The -45 bottom margin lets the element docked below move up under these buttons.
            // SetContent sets their ZIndex to 1 so they stay on top and clickable.
            var panel = new StackPanel() { Orientation = Orientation.Horizontal, Margin = new Thickness(5, 0, 5, -45), HorizontalAlignment = HorizontalAlignment.Right };
            ECmd[] modes = new ECmd[] { ECmd.Copy, ECmd.Paste };
            foreach (var m in modes)
            {
                var image = new Image() { HorizontalAlignment = HorizontalAlignment.Center, Stretch = Stretch.Uniform, Height = 40, Width = 40, Source = ResUtils.GetImage(ResUtils.GetImageName(m.ToS())) };
                var button = new Button() { Content = image, Style = ResUtils.GetResource("Res_ExpandOnClick") as Style, Margin = new Thickness(10, 0, 0, 0), Tag = m, ToolTip = (m == ECmd.Copy ? EMsg.CopyTableValues : EMsg.PasteTableValues).X() };
                button.Click += OnCopyPasteClick;
                mHandlers.Add(button);
                panel.Children.Add(button);
            }
            return panel;
        }

        /// <summary>
        /// Rebuilds the tabs of CurrentPage into mDCATab or mLaserTab. Table names are split on
        /// '.', and the first part (owner) gives a top tab. Owners with at most two parts share one
        /// scroll viewer. Deeper owners get nested tab controls, one level per name part, with the
        /// last part naming a group of tables.
        /// </summary>
        private void DrawPage()
        {
            if (CurrentPage == null) return;
            var ctrl = IsDCA ? mDCATab : mLaserTab;
            // The top-level selection is saved before Items.Clear and put back at the end, so a
            // redraw keeps the same owner tab.
            var index = ctrl.SelectedIndex;
            ctrl.Items.Clear();
            var pages = CurrentPage.Tables.Select(a => a.S.Name.Split('.'));
            var owners = pages.GroupBy(a => a[0]);
            foreach (var names in owners)
            {
                // Names are sorted with the deepest first, so max is the depth of the owner. For
                // example, "Cutting.Contour.Normal.Common" gives max 4.
                var owner = names.OrderByDescending(a => a.Count()).ToArray();
                var max = owner[0].Length;
                var deepTab = max > 2;
                var tmTab = new TabItem() { Header = names.Key.X(), Tag = names.Key };
                
                ctrl.Items.Add(tmTab);
                // On the DCA tab the owner headers are collapsed and only their content is shown.
                if (IsDCA) tmTab.Visibility = Visibility.Collapsed;
                else if(!IsDCA && !miTMMTheme) tmTab.Style = ResUtils.GetResource("ChildTabItemStyle") as Style;
                FocusManager.SetIsFocusScope(tmTab, true);
                if (!deepTab)
                {
                    // Shallow owner: all tables whose names start with the owner name are drawn on
                    // one scroll viewer.
                    var tab = CurrentPage.Tables.Where(a => a.S.Name.StartsWith(names.Key)).ToList();
                    tmTab.Content = MakeTables(CurrentPage.Id, tab, true);
                    continue;
                }

                var tabCtrl = MakeTabControl();
                tabCtrl.Margin = new Thickness(-3);
                mHandlers.Add(tabCtrl);
                // The "cutting" owner, compared case-insensitively, also gets a table settings
                // button docked above its tab control.
                var isCutTab = names.Key.ToLower() == "cutting";
                DockPanel tabCutGrp = new DockPanel();
                var btnImg = new Image() { HorizontalAlignment = HorizontalAlignment.Center, Stretch = Stretch.Uniform, Height = 35, Width = 35, Source = ResUtils.GetImage(ResUtils.GetImageName(ECmd.LaserPageSettings.ToS())) };
                // The button's Tag points to the tab control it belongs to, for
                // OnTableSettingsClick. It stays collapsed until OnTabCtrlSelectionChanged shows
                // it.
                var btnTableSettings = new Button() { Content = btnImg, HorizontalAlignment = HorizontalAlignment.Right, VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(0, 0, 0, -17), Visibility = Visibility.Collapsed, Style = ResUtils.GetResource("Res_ExpandOnClick") as Style, Tag = tabCtrl };
                Panel.SetZIndex(btnTableSettings, 1);
                btnTableSettings.Click += OnTableSettingsClick;
                DockPanel.SetDock(btnTableSettings, Dock.Top);

                if (isCutTab)
                {
                    tabCutGrp.Children.Add(btnTableSettings);
                    mHandlers.Add(btnTableSettings);
                    tabCutGrp.Children.Add(tabCtrl);
                    // A Button in the tab control's Tag is how OnTabCtrlSelectionChanged and
                    // OnLaserSelectionChanged recognise the cutting group.
                    tabCtrl.Tag = btnTableSettings;
                    tmTab.Content = tabCutGrp;
                }
                else tmTab.Content = tabCtrl;
               
                TabItem lastTab = null;
                // The outer loop walks the names of this owner. The inner loop walks name parts
                // from index 1, building tab levels and drawing the tables at the last part.
                for (int k = 0; k < owner.Length; k++)
                {
                    var o = owner[k];
                    for (int i = 1; i < o.Length; i++)
                    {
                        var add = ".";
                        // When the name is of full depth and i is the last level, the last part is
                        // dropped, so it names a group. For example, with max 4 the name [Cutting,
                        // Contour, Normal, Common] gives "Cutting.Contour.Normal". A shorter name
                        // such as [Cutting, Pierce, Common] keeps all parts:
                        // "Cutting.Pierce.Common".
                        var tableName = string.Join(add, i + 1 == max ? o.Take(o.Length - 1) : o);
                        // Skips this exact group name when Lib.IsNanoJointNotSupported is set;
                        // other names are not affected.
                        if (tableName == "Cutting.Special" && Lib.IsNanoJointNotSupported) continue; 
                        var header = o[i];
                        
                        // Intermediate level. Level 1 adds to the owner's tab control, and deeper
                        // levels create a new tab control inside the TabItem made one level above.
                        if (i + 1 < max)
                        {
                            TabControl tab = null;
                            if (i == 1) tab = tabCtrl;
                            else
                            {
                                tab = MakeTabControl();
                                lastTab.Content = tab;
                            }
                            var tabItem = new TabItem() { Header = header.X(), Tag = header };
                            if(!miTMMTheme) tabItem.Style = ResUtils.GetResource("ChildTabItemStyle") as Style;
                            // Only the owner's top tab control is searched. Header.ToString() is
                            // compared with the raw name part.
                            var pSameItem = tabCtrl.Items.OfType<TabItem>().FirstOrDefault(a => a.Header.ToString() == header);
                            // If an item with this header exists, its inner tab control is reused,
                            // and i moves one part further so the new item is headed by the next
                            // name part.
                            if (pSameItem != null)
                            {
                                lastTab = pSameItem;
                                tab = (lastTab.Content) as TabControl;
                                tabItem.Header = o[++i];
                            }
                            tab.Items.Add(tabItem);
                            lastTab = tabItem;
                        }

                        // Last part reached: all tables starting with tableName are drawn together
                        // on lastTab.
                        if (i == o.Length - 1)
                        {
                            var lTab = CurrentPage.Tables.Where(a => a.S.Name.StartsWith(tableName)).ToList();
                            // k is advanced by lTab.Count - 1, so the outer loop skips that many
                            // further entries of owner.
                            k += lTab.Count - 1;
                            var restList = lTab.ToList();
                            var commonStr = "common";
                            TableData common = null;
                            // The first table whose name ends in "common" (case-insensitive) is
                            // taken out of the list and drawn by DrawCommonTables instead.
                            for (int iList = 0; iList < restList.Count; iList++)
                            {
                                var t = restList[iList];
                                if (t.S.Name.ToLower().EndsWith(commonStr))
                                {
                                    common = t;
                                    restList.RemoveAt(iList);
                                    break;
                                }
                            }
                            // Avoid creating a blank tab.
                            if (restList.Count > 0)
                                lastTab.Content = MakeTables(CurrentPage.Id, restList, true, tableName);

                            if (common != null)
                            {
                                var tag = lastTab;
                                // If the leaf tab itself is named "common", it is hidden and the
                                // common table goes on its parent TabItem. In the cutting group
                                // the tab control's parent is a DockPanel, so one more level is
                                // climbed.
                                if (lastTab.Tag.ToString().ToLower() == commonStr)
                                {
                                    // hide "common" table
                                    lastTab.Visibility = Visibility.Collapsed;
                                    tag = (lastTab.Parent as TabControl).Parent as TabItem;
                                    if (tag == null && isCutTab)
                                    {
                                        var dockPanel = (lastTab.Parent as TabControl).Parent as DockPanel;
                                        tag = dockPanel.Parent as TabItem;
                                    }
                                }
                                // Names with more than two parts get the common table as a grid
                                // row; two-part names get it as a strip of fields.
                                DrawCommonTables(CurrentPage.Id, common, tag, o.Length > 2);
                            }
                        }
                        
                    }
                }
                // The handler is attached after SelectedIndex is set, so restoring mSelIdx here
                // does not run it.
                tabCtrl.SelectedIndex = mSelIdx;
                tabCtrl.SelectionChanged += OnTabCtrlSelectionChanged;
            }
            // Restores the owner tab selected before Items.Clear.
            ctrl.SelectedIndex = index;
        }

        /// <summary>
        /// Builds the info bar with one labelled combo per ELaserMsg value, stopping after col
        /// columns. Then it starts the filter cascade from the first page to show.
        /// </summary>
        private Grid DrawPageInfo()
        {
            var grid = new Grid() { Background = UILib.CtrlsPageBgrd };
            DockPanel.SetDock(grid, Dock.Top);
            var cols = 0;
            // 6 columns normally. With miKL59 there are 7, or 8 when MachineDatabase.Varimode is
            // set, adding the focus diameter and then the varimode combos.
            var col = miKL59 ? (MLib.TechnologySettings.MachineDatabase.Varimode ? 8 : 7) : 6;
            // The switch below ties each column index to a combo, so the ELaserMsg order must
            // match: material, thickness, nozzle diameter, gas, treatment, film, focus diameter,
            // varimode.
            foreach (ELaserMsg category in Enum.GetValues(typeof(ELaserMsg)))
            {
                var columnDef = new ColumnDefinition();
                grid.ColumnDefinitions.Add(columnDef);

                var stackPanel = new StackPanel() { Margin = miKL59 ? new Thickness(0, 10, 0, 20) : new Thickness(10, 10, 10, 20) };
                stackPanel.Children.Add(new TextBlock() { Text = $"{category.X()} :", Margin = new Thickness(1, 0, 0, 5), FontSize = 17 });
                // While a program runs, the first six combos ignore the mouse, so the page cannot
                // be changed. The focus diameter and varimode combos stay usable.
                var comboBox = new ComboBox() { MinWidth = miKL59 ? 130 : 150, FontSize = 17, HorizontalAlignment = HorizontalAlignment.Left, IsHitTestVisible = !(cols < 6 && Settings.Machine.IsProgramRunning) };
                stackPanel.Children.Add(comboBox);

                Grid.SetColumn(stackPanel, cols);
                grid.Children.Add(stackPanel);
                switch (cols)
                {
                    case 0:
                        {
                            mMaterial = comboBox;
                            mMaterial.SelectionChanged += OnMaterialChanged;
                            break;
                        }
                    case 1:
                        {
                            mThickness = comboBox;
                            mThickness.SelectionChanged += OnThicknessChanged;
                            break;
                        }
                    case 2:
                        {
                            mNozzleDia = comboBox;
                            mNozzleDia.SelectionChanged += OnNozzleDiaChanged;
                            break;
                        }
                    case 3:
                        {
                            mGasType = comboBox;
                            // Gas and treatment combos are bound to dictionaries from
                            // UpdateGasTypes and UpdateTreatment: Key is the display text and
                            // Value is the enum kept in SelectedValue.
                            mGasType.DisplayMemberPath = "Key";
                            mGasType.SelectedValuePath = "Value";
                            mGasType.SelectionChanged += OnGasTypeChanged;
                            break;
                        }
                    case 4:
                        {
                            mTreatment = comboBox;
                            mTreatment.DisplayMemberPath = "Key";
                            mTreatment.SelectedValuePath = "Value";
                            mTreatment.SelectionChanged += OnTreatmentChanged;
                            break;
                        }
                    case 5:
                        {
                            mFilm = comboBox;
                            mFilm.SelectionChanged += OnFilmChanged;
                            break;
                        }
                    case 6:
                        {
                            // Item order follows Enum.GetNames. OnFocusDiameterChanged casts
                            // SelectedIndex back to EFocusDiameters, so the two orders must agree.
                            comboBox.ItemsSource = Enum.GetNames(typeof(EFocusDiameters)).Select(x => x.X());
                            mFocusDiameter = comboBox;
                            miFocusDiameter = true;
                            break;
                        }
                    case 7:
                        {
                            comboBox.ItemsSource = Enum.GetNames(typeof(EVarimode)).Select(x => x.X());
                            mVarimode = comboBox;
                            miVarimode = true;
                            break;
                        }
                }
                if (++cols == col)
                    break;
            }
            // Falls back to Pages[0] when mPageId is 0 or matches no page. SetContent only calls
            // this method when the book has pages.
            var page = DBBook.Pages.FirstOrDefault(a => a.Id == mPageId);
            var firstPage = mPageId == 0 || page == null ? DBBook.Pages[0] : page;
            UpdateMaterial(firstPage);

            // Attached after UpdateMaterial, so the selections it makes while filling the combos
            // do not run these handlers.
            if (miFocusDiameter) mFocusDiameter.SelectionChanged += OnFocusDiameterChanged;
            if (miVarimode) mVarimode.SelectionChanged += OnVarimodeChanged;

            return grid;
        }
       
        /// <summary>
        /// Copy records the tables of the group named by mTable on the current page. Paste replaces
        /// every table of the current page under the same prefix with the recorded table of the
        /// same full name. This also works across pages, for example from "Cutting.Contour" on one
        /// page to the same group on another.
        /// </summary>
        private void OnCopyPasteClick(object sender, RoutedEventArgs e)
        {
            var btn = sender as Button;
            // Copy only captures references. Paste then makes new TableData objects with copied
            // Values arrays and Settings; only the table definition S is shared with the source.
            if ((ECmd)btn.Tag == ECmd.Copy)
            {
                if (!string.IsNullOrEmpty(mTable)) mRefTables = CurrentPage.Tables.Where(a => a.S.Name.StartsWith(mTable)).ToArray();
            }
            else if ((ECmd)btn.Tag == ECmd.Paste)
            {
                // Paste is refused when no group is selected, nothing was copied, or the copied
                // tables belong to a different group than the one in view.
                if (string.IsNullOrEmpty(mTable) || mRefTables == null || !mRefTables.First().S.Name.StartsWith(mTable))
                {
                    PromptBox.Alert(EMsg.InvalidTable.X(), this);
                    Log.Info(Log.EModule.LaserDB, $"Invalid table of name : {mTable}");
                }
                else
                {
                    iDBModified = true;
                    for (int i = 0; i < CurrentPage.Tables.Count; i++)
                    {
                        var table = CurrentPage.Tables[i];
                        if (table.S.Name.StartsWith(mTable))
                        {
                            // The source table is matched by exact full name, not by position.
                            var def = mRefTables.FirstOrDefault(a => a.S.Name == table.S.Name);
                            CurrentPage.Tables[i] = new TableData() { S = def.S, Settings = new Dictionary<ESettings, string>(def.Settings), Values = def.Values.ToArray() };
                        }
                    }
                    // Redrawn so the editors show the pasted values.
                    DrawPage();
                }
            }
        }

        /// <summary>
        /// IsMouseOver limits this to changes made by the user. The Update* chain also sets
        /// SelectedItem, but those programmatic changes are ignored here. The other combo handlers
        /// use the same guard.
        /// </summary>
        private void OnFilmChanged(object sender, SelectionChangedEventArgs e)
        {
            // Picks the first page of the current treatment set whose film text matches the
            // selection.
            if (mFilm.IsMouseOver) CurrentPage = mTreatmentPages.FirstOrDefault(a => a.Film.X() == mFilm.SelectedItem.ToString());
        }

        /// <summary>
        /// Only pages that already have an entry in the FocusDiameters map are updated; other pages
        /// ignore the combo.
        /// </summary>
        private void OnFocusDiameterChanged(object sender, SelectionChangedEventArgs e)
        {
            int id = CurrentPage.Id;
            if (LaserDBBook.FocusDiameters.ContainsKey(id))
            {
                EFocusDiameters ed = (EFocusDiameters)mFocusDiameter.SelectedIndex;
                // iDBModified is set only when the stored value actually changes, and an earlier
                // change is never cleared.
                iDBModified |= LaserDBBook.FocusDiameters[id] != ed;
                LaserDBBook.FocusDiameters[id] = ed;
            }
        }

        /// <summary>
        /// Same pattern as OnFocusDiameterChanged, for the Varimodes map.
        /// </summary>
        private void OnVarimodeChanged(object sender, SelectionChangedEventArgs e)
        {
            int id = CurrentPage.Id;
            if (LaserDBBook.Varimodes.ContainsKey(id))
            {
                EVarimode em = (EVarimode)mVarimode.SelectedIndex;
                iDBModified |= LaserDBBook.Varimodes[id] != em;
                LaserDBBook.Varimodes[id] = em;
            }
        }

        /// <summary>
        /// Updates mTable and mSelIdx when a sub-tab of an owner is selected. A null Tag means the
        /// tab control has not been tagged yet, so the call is ignored.
        /// </summary>
        private void OnTabCtrlSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            TabControl control = sender as TabControl;
            object tag = control.Tag;
            if (tag == null) return; // signifies init call
            Button btn = tag as Button;
            mSelIdx = control.SelectedIndex;
            // A Button in the Tag marks the cutting group. Other tab controls carry the owner name
            // set by OnLaserSelectionChanged.
            var owner = btn != null ? "Cutting" : tag.ToString();
            mTable = owner + "." + (control.SelectedItem as TabItem).Header;
            // Note: This is for special case where there is parent-child table structure directly avl. 
            if (btn != null) btn.Visibility = (mSelIdx < 3 ? Visibility.Visible : Visibility.Collapsed);
            // SelectionChanged bubbles, so marking it handled keeps it from reaching
            // OnLaserSelectionChanged on the enclosing tab control.
            e.Handled = true;
        }

        /// <summary>
        /// Opens the settings of the "Cutting.&lt;sub-tab&gt;.Common" table as a modeless window
        /// below the button. When that window closes, the table's settings are compared with a
        /// snapshot taken before it opened.
        /// </summary>
        private void OnTableSettingsClick(object sender, RoutedEventArgs e)
        {
            Button btn = sender as Button;
            var tabCtrl = (btn.Tag as TabControl);
            // Built from the displayed Header of the selected sub-tab, while DrawPage builds names
            // from the raw name parts.
            var tName = "Cutting." + (tabCtrl.SelectedItem as TabItem).Header + ".Common";
            var tables = CurrentPage.Tables.Where(a => a.S.Name.StartsWith(tName)).ToList();
            // Mixes EMsg texts with ESettings names and is passed to LaserSettings in this order.
            var s = new List<string>() { EMsg.ApproachEscapeSettings.X(), ESettings.AppLength.ToString(), ESettings.AppRadius.ToString(), ESettings.AppAngle.ToString(), EMsg.PierceSettings.X(), ESettings.Pierce.ToString(), ESettings.NoPierceZone.ToString(), EMsg.CornerProcessing.X(), ESettings.NoCornerProcAngle.ToString(), ESettings.CornerRoundingRadiusMin.ToString(), ESettings.CornerRoundingRadiusIdeal.ToString(), ESettings.CornerLoopingRadiusMin.ToString(), ESettings.CornerLoopingRadiusIdeal.ToString() };
            var pos = btn.PointToScreen(new Point(0, 0));
            var tmp = new TableData();
            // The snapshot is copied before the window opens, so the edits made through
            // tables[0].Settings can be detected afterwards.
            tables[0].Settings.ForEach(x => tmp.Settings.Add(x.Key, x.Value));
            LaserSettings settings = new LaserSettings(s, mLaserdb.LaserDBBook.Settings, tables[0].Settings) { Owner = this, Left = pos.X, Top = pos.Y + 100 };
            settings.Show();
            settings.Closed += delegate (object slf, EventArgs t)
            {
                var mod = tmp.Settings;
                // A changed key count, or any key whose value differs from the snapshot, sets
                // iDBModified. Nothing ever clears it.
                if (mod.Count != tables[0].Settings.Count)
                {
                    iDBModified = true;
                    return;
                }

                foreach (var c in mod)
                {
                    tables[0].Settings.TryGetValue(c.Key, out var val);
                    if (val != c.Value)
                    {
                        iDBModified = true;
                        return;
                    }
                }
            };
        }

        private void OnTreatmentChanged(object sender, SelectionChangedEventArgs e)
        {
            // SelectedValue holds the ETreatment from the dictionary's Value, so the cast works.
            if (mTreatment.IsMouseOver) UpdateTreatmentPages((ETreatment)mTreatment.SelectedValue);
        }

        private void OnGasTypeChanged(object sender, SelectionChangedEventArgs e)
        {
            if (mGasType.IsMouseOver) UpdateGasTypePages((EGasTypes)mGasType.SelectedValue);
        }

        private void OnNozzleDiaChanged(object sender, SelectionChangedEventArgs e)
        {
            if (mNozzleDia.IsMouseOver) UpdateNozzleDiaPages(mNozzleDia.SelectedItem.ToString());
        }

        private void OnThicknessChanged(object sender, SelectionChangedEventArgs e)
        {
            // SelectedItem is a boxed float from the thickness list, so it is unboxed directly.
            if (mThickness.IsMouseOver) UpdateThicknessPages((float)mThickness.SelectedItem);
        }

        private void OnMaterialChanged(object sender, SelectionChangedEventArgs e)
        {
            if (mMaterial.IsMouseOver) UpdateMaterialPages(mMaterial.SelectedItem.ToString());
        }

        /// <summary>
        /// Runs a toolbar command. Page commands change DBBook in memory and set iDBModified; only
        /// Done, SaveAsDefaults and Export write to disk.
        /// </summary>
        private void ExecuteCmd(ECmd e)
        {
            // Copies the tables of a default page into new TableData objects with their own Values
            // arrays and Settings. On KL59 it also moves the combos to the Img Ratio and BMI No. values found
            // in those tables.
            List<TableData> GetTables(LaserDBPage page)
            {
                var cur = new List<TableData>();
                foreach (var pData in page.Tables)
                {
                    if (miKL59)
                    {
                        var imgRatioIndex = pData.S.Fields.FindIndex(add => add.F.DisplayName == "Img Ratio");
                        // FindIndex returns -1 when the table has no such field. The float value
                        // at that index is then cast to the enum.
                        if (imgRatioIndex != -1 && LaserDBBook.FocusDiameters.ContainsKey(page.Id))
                            mFocusDiameter.SelectedItem = ((EFocusDiameters)pData.Values[imgRatioIndex]).X();
                        var valIndex = pData.S.Fields.FindIndex(and => and.F.DisplayName == "BMI No.");
                        if (valIndex != -1 && miVarimode && LaserDBBook.Varimodes.ContainsKey(page.Id))
                            mVarimode.SelectedItem = ((EVarimode)pData.Values[valIndex]).X();
                    }
                    cur.Add(new TableData() { S = pData.S, Settings = new Dictionary<ESettings, string>(pData.Settings), Values = pData.Values.ToArray() });
                }
                return cur;
            }

            switch (e)
            {
                case ECmd.AddPage:
                case ECmd.ClonePage:
                    {
                        // AddPage passes a null template. ClonePage passes the current page and
                        // needs one to exist.
                        var addNew = e == ECmd.AddPage;
                        if (!addNew && CurrentPage == null) break;
                        // The mask window is shown first and owns the dialog, and it is closed
                        // once the dialog returns.
                        var mask = new Mask(); mask.Show();
                        var dlg = new AddLaserPage(addNew ? ECmd.AddPage.X() : ECmd.ClonePage.X(), DBBook) { Owner = mask };
                        if (dlg.ShowDialog().GetValueOrDefault())
                        {
                            var clone = addNew ? null : CurrentPage;
                            var newP = DBBook.Add(dlg.Material, dlg.Thickness, dlg.GasType, dlg.SurfaceTreatment, dlg.Film, dlg.NozzleDiameter, dlg.IsStitchCutEnabled, clone);
                            iDBModified = true;
                            // With one page the info bar does not exist yet, because SetContent
                            // returned early for an empty book, so the whole content is rebuilt.
                            // Otherwise the cascade is restarted from the new page.
                            if (DBBook.Pages.Count == 1) SetContent();
                            else UpdateMaterial(newP);
                        }
                        Activate();             // raise the existing main window.
                        mask.Close();
                    }
                    break;
                case ECmd.DeletePage:
                    {
                        if (CurrentPage == null || !PromptBox.AskYesNo(EMsg.ConfirmDelete.X())) return;
                        Log.Info(Log.EModule.LaserDB, "Deleted page : " + CurrentPage.Name);
                        DBBook.Delete(CurrentPage);
                        iDBModified = true;
                        // An empty book is rebuilt without the info bar. CurrentPage is then set
                        // to null, so DrawPage draws nothing.
                        if (DBBook.Pages.Count == 0)
                        {
                            SetContent();
                            CurrentPage = null;
                            break;
                        }
                        UpdateMaterial(DBBook.Pages.First());
                    }
                    break;
                case ECmd.Import:
                    {
                        // Import passes the chosen file to ImportVulcanLaserDB. This window then
                        // closes and a new one opens on that file, keeping the DCA book path.
                        var pd = new FileOpenDlg(CUILib.EMsg.ImportPage.X(), Path.Combine(Lib.ProgramDataPath, Lib.CNCName ?? ""), "*.config", false) { MultiSelect = false };

                        if (pd.ShowDialog().GetValueOrDefault())
                        {
                            var sel = pd.SelectedFiles.First();
                            Settings.CutMac.ImportVulcanLaserDB(sel);
                            Log.Info(Log.EModule.LaserDB, "Imported file: " + sel);
                            Close();
                            new LaserDBView(sel, mDCAPath).Show();
                        }
                    }
                    break;
                case ECmd.Export:
                    {
                        var localPath = Path.Combine(Lib.ProgramDataPath, Lib.CNCName ?? "");
                        var pd = new FileOpenDlg(CUILib.EMsg.ExportPage.X(), localPath, "", true);
                        if (!pd.ShowDialog().GetValueOrDefault()) break;
                        // Export copies the top-level files of the CNC folder into "<chosen
                        // folder>\<CNCName>". It stops without copying when that is the source
                        // folder or it already exists.
                        var dir = new DirectoryInfo(localPath);
                        var files = dir.GetFiles();
                        var folder = pd.SelectedFolder + "\\" + Lib.CNCName;
                        if (folder == localPath || Directory.Exists(folder)) break;
                        Directory.CreateDirectory(folder);
                        foreach (var file in files)
                        {
                            var path = Path.Combine(folder, file.Name);
                            file.CopyTo(path);
                            Log.Info(Log.EModule.LaserDB, "Exported file : " + path);
                        }
                        PromptBox.Alert(EMsg.LaserDBExported.X(folder), null, false, PromptBox.EType.Success);
                        Log.Info(Log.EModule.LaserDB, "Laser DB exported");
                    }
                    break;
                // Restore asks for a password; a blank entry gets its own alert. The
                // RestoreOrSaveDefaultsWnd choice then picks the defaults book by DefaultMode, and
                // either the current page or all pages by SelectionMode.
                case ECmd.RestoreDefaults:
                    {
                        var authWnd = new AuthenticationDlg(ETxt.RestoreAuthentication.X()) { Owner = this };
                        if (!authWnd.ShowDialog().GetValueOrDefault()) break;
                        var pwd = authWnd.Password;
                        if(string.IsNullOrWhiteSpace(pwd)) 
                        {
                            PromptBox.Alert(ETxt.SavePwd.X());
                            break;
                        }
                        // Only a password equal to this constant goes on; any other non-blank
                        // entry gets the wrong-password alert.
                        if (pwd == "DEFAULTS_PASSWORD")
                        {
                            var mask = new Mask(); mask.Show();
                            var restoreWnd = new RestoreOrSaveDefaultsWnd(ETxt.Restore.X(), true) { Owner = mask };
                            if (restoreWnd.ShowDialog().GetValueOrDefault())
                            {
                                if(restoreWnd.DefaultMode == TrumpfLaserDBView.EDefaultsMode.Vulcan)
                                {
                                    Toast.Show(EMsg.RestoringDefaults.X());

                                    // bring default for Vulcan based LTT pages
                                    if (restoreWnd.SelectionMode == TrumpfLaserDBView.ELTTSelectionMode.CurrentLTT)
                                    {
                                        // The matching default page is found by its attributes,
                                        // not by id. If there is none, the current page is left
                                        // unchanged.
                                        var defPage = GetDefaultPage();
                                        if (defPage != null)
                                        {
                                            // The page keeps its id and attributes and gets copies
                                            // of the default tables. On KL59 the focus diameter
                                            // and varimode combos move as well.
                                            CurrentPage.Tables = GetTables(defPage);
                                            Log.Info(Log.EModule.LaserDB, "Restore to Vulcan defaults - Current LTT page : " + CurrentPage.Name);
                                        }
                                    }
                                    else
                                    {
                                        // Restoring all pages puts copies of the default pages
                                        // into this book. The current page is then looked up
                                        // again by id and can become null.
                                        DBBook.Pages.Clear();
                                        DefaultDBBook.LaserDBBook.Pages.ForEach(x => DBBook.Pages.Add(CopyPage(x)));
                                        CurrentPage = DBBook.Pages.FirstOrDefault(x => x.Id == CurrentPage.Id);
                                        Log.Info(Log.EModule.LaserDB, "Restore to Vulcan defaults - ALL LTT pages of file : " + Lib.LTTDefaultsDataPath);
                                    }
                                }
                                else
                                {
                                    Toast.Show(EMsg.RestoringDefaults.X());

                                    // bring default for Trumpf based LTT pages
                                    if (restoreWnd.SelectionMode == TrumpfLaserDBView.ELTTSelectionMode.CurrentLTT)
                                    {
                                        var defPage = GetTrumpfDefaultPage();
                                        if (defPage != null)
                                        {
                                            CurrentPage.Tables = GetTables(defPage);
                                            Log.Info(Log.EModule.LaserDB, "Restore to Trumpf defaults - Current LTT page : " + CurrentPage.Name);
                                        }
                                    }
                                    else
                                    {
                                        DBBook.Pages.Clear();
                                        TrumpfDefaultDBBook.LaserDBBook.Pages.ForEach(x => DBBook.Pages.Add(CopyPage(x)));
                                        CurrentPage = DBBook.Pages.FirstOrDefault(x => x.Id == CurrentPage.Id);
                                        Log.Info(Log.EModule.LaserDB, "Restore to Trumpf defaults - ALL LTT pages of file : " + Lib.LTTDefaultsDataPath);
                                    }
                                }

                                // The restore only changes the books in memory; it reaches the
                                // file only if the user saves on Done.
                                DrawPage();
                                iDBModified = true;
                                Toast.Kill();
                            }
                            Activate();
                            mask.Close();
                        }
                        else PromptBox.Alert(ETxt.SaveWrongPwd.X(), null, false, PromptBox.EType.Error);
                    }
                    break;
                // Writes the current page, or all pages, of this book into DefaultDBBook and saves
                // that file at once. TrumpfDefaultDBBook is not written by this command.
                case ECmd.SaveAsDefaults:
                    {
                        var authWnd = new AuthenticationDlg(ETxt.SaveAuthentication.X()) { Owner = this };
                        if (!authWnd.ShowDialog().GetValueOrDefault()) break;
                        var pwd = authWnd.Password;
                        if(string.IsNullOrWhiteSpace(pwd))
                        {
                            PromptBox.Alert(ETxt.SavePwd.X());
                            break;
                        }

                        if (pwd == "DEFAULTS_PASSWORD")
                        {
                            var mask = new Mask(); mask.Show();
                            var saveWnd = new RestoreOrSaveDefaultsWnd(ETxt.Save.X(), false) { Owner = mask };
                            if (saveWnd.ShowDialog().GetValueOrDefault())
                            {
                                Toast.Show(EMsg.SaveChanges.X());
                                // update default for some or all Vulcan-based pages
                                if (saveWnd.SelectionMode == TrumpfLaserDBView.ELTTSelectionMode.CurrentLTT)
                                {
                                    var defPage = GetDefaultPage();
                                    if (defPage == null)
                                        DefaultDBBook.LaserDBBook.Add(CurrentPage.Material, CurrentPage.Thickness, CurrentPage.GasType, CurrentPage.SurfaceTreatment, CurrentPage.Film, CurrentPage.NozzleDiameter, CurrentPage.IsStitchCutEnabled, CurrentPage);
                                    else
                                    {
                                        defPage.Tables = CurrentPage.Tables.ToList();
                                    }
                                    Log.Info(Log.EModule.LaserDB, "Save to Vulcan defaults - Current LTT page : " + CurrentPage.Name);

                                }
                                else
                                {
                                    // Saving all pages puts copies of this book's pages into
                                    // the defaults book.
                                    DefaultDBBook.LaserDBBook.Pages.Clear();
                                    DBBook.Pages.ForEach(x => DefaultDBBook.LaserDBBook.Pages.Add(CopyPage(x)));
                                    Log.Info(Log.EModule.LaserDB, "Save to Vulcan defaults - ALL LTT pages");
                                }

                                // Saved, then set to null, so the next DefaultDBBook read loads
                                // the saved file fresh.
                                DefaultDBBook.Save(false);
                                mDefaultDBBook = null;
                                Toast.Kill();
                                PromptBox.Alert(EMsg.SavedAsDefaults.X(), this);
                            }
                            Activate();             // raise the existing main window.
                            mask.Close();
                        }
                        else PromptBox.Alert(ETxt.SaveWrongPwd.X(), null, false, PromptBox.EType.Error);
                    }
                    break;
                // Opens the page-level settings as a modeless window at the toolbar. On close it
                // compares them, and the stitch-cut flag, against a snapshot to set iDBModified.
                case ECmd.LaserPageSettings:
                    var pos = mToolbar.Position;
                    List<string> s = new List<string>()
                        { EMsg.Cutting.X(), ESettings.InnerCCW.ToString(), ESettings.OuterCCW.ToString(), EMsg.CornerProcessing.X(), ESettings.CornerDwellTime.ToString(), EMsg.MicrojointSettings.X(), ESettings.WirejointWidth.ToString(), EMsg.OtherSettings.X(), ESettings.PartGap.ToString() };
                    // The snapshot page is only used to hold the old values and is never added to
                    // a book.
                    var tmp = new LaserDBPage() { IsStitchCutEnabled = CurrentPage.IsStitchCutEnabled }; CurrentPage.Settings.ForEach(x => tmp.Settings.Add(x.Key, x.Value));
                    var settings = new LaserSettings(s, DBBook.Settings, CurrentPage.Settings) { Owner = this, Left = pos.X, Top = pos.Y, DBPage = CurrentPage };
                    settings.Show();
                    settings.Closed += delegate (object slf, EventArgs t)
                    {
                        var mod = tmp.Settings;
                        if (mod.Count != CurrentPage.Settings.Count || tmp.IsStitchCutEnabled != CurrentPage.IsStitchCutEnabled)
                        {
                            iDBModified = true;
                            return;
                        }

                        foreach (var c in mod)
                        {
                            CurrentPage.Settings.TryGetValue(c.Key, out var val);
                            if (val != c.Value)
                            {
                                iDBModified = true;
                                return;
                            }
                        }
                    };

                    break;
                case ECmd.WriteFields:
                    // On the DCA tab the fields are written from the first DCA page, otherwise
                    // from CurrentPage.
                    var page = IsDCA ? DBBook.Pages.First() : CurrentPage;
                    Extensions.WritePfields(page, this, IsDCA, true);
                    break;

                case ECmd.Done:
                    {
                        if (NumericKeyboard.IsKeyboardVisible)
                            NumericKeyboard.It.Hide();
                        // Nothing is saved unless something changed and the user confirms. The
                        // window closes either way.
                        if (iDBModified && PromptBox.AskYesNo(EMsg.ConfirmSaveChanges.X()))
                        {
                            // Page ids are renumbered 1..n before saving. Ids are also used as
                            // keys in the FocusDiameters and Varimodes maps, so these move with
                            // their pages; editor keys are only valid within one session.
                            var focus = new Dictionary<int, EFocusDiameters>(); var vari = new Dictionary<int, EVarimode>();
                            // For example, pages with ids 3, 7 and 9 become 1, 2 and 3, and
                            // FocusDiameters[7] moves to key 2.
                            for (int i = 0; i < DBBook.Pages.Count; i++)
                            {
                                if (LaserDBBook.FocusDiameters.TryGetValue(DBBook.Pages[i].Id, out var fd)) focus[i + 1] = fd;
                                if (LaserDBBook.Varimodes.TryGetValue(DBBook.Pages[i].Id, out var vm)) vari[i + 1] = vm;
                                DBBook.Pages[i].Id = i + 1;
                            }
                            // On the DCA tab DBBook is the DCA book, so its pages are renumbered
                            // and the maps are left unchanged.
                            if (!IsDCA) { LaserDBBook.FocusDiameters = focus; LaserDBBook.Varimodes = vari; }
                            mLaserdb.Save(false);

                            // The saved laser book becomes the one in Settings, and the CNC
                            // folder's LaserMaster.config is then imported.
                            Settings.LaserBook = mLaserdb.LaserDBBook;

                            mDCAdb.Save(false);
                            Log.Info(Log.EModule.LaserDB, "Saved to DB file");

                            Settings.CutMac.ImportVulcanLaserDB(Path.Combine(Lib.ProgramDataPath, Lib.CNCName + "\\LaserMaster.config"));
                        }
                        Close();
                    }
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// A page with tables, values and settings of its own, so this book and a defaults book
        /// never share what the editor changes.
        /// </summary>
        private static LaserDBPage CopyPage(LaserDBPage p) => new()
        {
            Id = p.Id, Name = p.Name, Factory = p.Factory, Material = p.Material, NozzleDiameter = p.NozzleDiameter, Thickness = p.Thickness,
            SurfaceTreatment = p.SurfaceTreatment, Film = p.Film, GasType = p.GasType, LaserSetupId = p.LaserSetupId, IsStitchCutEnabled = p.IsStitchCutEnabled,
            Settings = new(p.Settings), Tables = p.Tables.Select(t => new TableData() { S = t.S, Settings = new(t.Settings), Values = t.Values.ToArray() }).ToList()
        };

        /// <summary>
        /// First default page that matches the current page's material, thickness, gas, treatment,
        /// film and nozzle diameter. The stitch-cut flag and id are not compared.
        /// </summary>
        private LaserDBPage GetDefaultPage()
        {
            return DefaultDBBook.LaserDBBook.Pages.FirstOrDefault(a => a.Material == CurrentPage.Material && a.Thickness.EQ(CurrentPage.Thickness) && a.GasType == CurrentPage.GasType && a.SurfaceTreatment == CurrentPage.SurfaceTreatment && a.Film == CurrentPage.Film && a.NozzleDiameter == CurrentPage.NozzleDiameter);
        }
        /// <summary>
        /// Same match as GetDefaultPage, searched in TrumpfDefaultDBBook.
        /// </summary>
        private LaserDBPage GetTrumpfDefaultPage()
        {
            return TrumpfDefaultDBBook.LaserDBBook.Pages.FirstOrDefault(a => a.Material == CurrentPage.Material && a.Thickness.EQ(CurrentPage.Thickness) && a.GasType == CurrentPage.GasType && a.SurfaceTreatment == CurrentPage.SurfaceTreatment && a.Film == CurrentPage.Film && a.NozzleDiameter == CurrentPage.NozzleDiameter);
        }

        /// <summary>
        /// Common look for every tab control here; callers change only Margin and Tag.
        /// </summary>
        private TabControl MakeTabControl()
        {
            var ctrl = new TabControl()
            {
                Background = UILib.MacSettingsInnerBgrd,
                BorderThickness = new Thickness(1),
                BorderBrush = UILib.Level2Bgrd,
                Foreground = UILib.MacSettingsInnerTxt,
                Margin = new Thickness(-3, 0, -3, -3),
                HorizontalAlignment = HorizontalAlignment.Stretch,
                VerticalAlignment = VerticalAlignment.Stretch
            };
            return ctrl;
        }

        /// <summary>
        /// Every ConditionsTable is hooked to OnValueChanged and recorded in mHandlers. With
        /// iScrollable false the bare table is returned, for DrawCommonTables to put into an
        /// existing grid.
        /// </summary>
        private FrameworkElement MakeTables(int pageId, List<TableData> tableData, bool iScrollable = true, string tableName = "")
        {
            var conditionsTable = new ConditionsTable(pageId, tableData, tableName);
            conditionsTable.ValueChanged += OnValueChanged;
            mHandlers.Add(conditionsTable);
            if (!iScrollable) return conditionsTable;

            var scrollViewer = new ScrollViewer() { Content = conditionsTable };
            scrollViewer.Style = ResUtils.GetResource("ScrollViewerStyle") as Style;
            return scrollViewer;
        }

        /// <summary>
        /// Writes one edited value back into DBBook. The key "page:table:field" from
        /// ConditionsTable is split on ':' and each part parsed as an int. Page and table are found
        /// by id, then the field by id.
        /// </summary>
        private void OnValueChanged(string id, float value)
        {
            var keys = id.Split(':').Select(a => int.Parse(a)).ToArray();
            // Looks up the page in DBBook, so the edit goes to whichever book the main tab
            // currently shows.
            var page = DBBook.Pages.First(a => a.Id == keys[0]);
            var table = page.Tables.First(b => b.S.Id == keys[1]);
            for (int i = 0; i < table.S.Fields.Count; i++)
            {
                if (table.S.Fields[i].F.Id == keys[2])
                {
                    // Stops at the first field with that id and writes the value at the same index
                    // in Values.
                    table.Values[i] = value;
                    break;
                }
            }
            iDBModified = true;
        }

        /// <summary>
        /// Builds the window content: toolbar, then main tab with the laser, DCA and ramp cycle
        /// tabs. The DCA page is drawn first while index 1 is selected, then index 0 is selected
        /// and the laser side is built.
        /// </summary>
        private void SetContent()
        {
            var win = new DockPanel() { Width = Settings.ScreenSize.Width, Height = Settings.ScreenSize.Height, Background = UILib.MacInfoTabBgrd };
            Content = win;

            // On a SimMachine this placeholder takes the WriteFields slot, so the toolbar keeps
            // ten entries.
            var dummy = ECmd._unused_.ToS();
            mLaserCmds = new string[]
            {
                    ECmd.AddPage.ToS(),
                    ECmd.ClonePage.ToS(),
                    ECmd.DeletePage.ToS(),
                    ECmd.Import.ToS(),
                    ECmd.Export.ToS(),
                    ECmd.LaserPageSettings.ToS(),
                    ECmd.RestoreDefaults.ToS(),
                    ECmd.SaveAsDefaults.ToS(),
                    Settings.Machine is SimMachine ? dummy : ECmd.WriteFields.ToS(),
                    ECmd.Done.ToS()
            };

            mToolbar = new VerticalToolbar() { HorizontalAlignment = HorizontalAlignment.Right, Width = 70, Cmds = mLaserCmds, Margin = new Thickness(8), VerticalAlignment = VerticalAlignment.Bottom };
            mToolbar.Click += OnToolbarClick;
            win.Children.Add(mToolbar);
            DockPanel.SetDock(mToolbar, Dock.Right);

            mMainTab = MakeTabControl();
            mMainTab.Margin = new Thickness(10, 10, 0, 10);
            win.Children.Add(mMainTab);

            TabItem dbPage = new TabItem() { Header = EMsg.LaserDatabase.X(), Width = 150 };
            mMainTab.Items.Add(dbPage);

            TabItem dcaPage = new TabItem() { Header = EMsg.DCAPage.X() };
            mMainTab.Items.Add(dcaPage);

            dcaPage.Content = mDCATab = MakeTabControl();
            mDCATab.Margin = new Thickness(-3, -5, -3, -3);
            // While index 1 is selected, IsDCA is true, so the CurrentPage assignment below draws
            // into mDCATab.
            mMainTab.SelectedIndex = 1;             // To avoid Laser Tab firing selection event at the initialization

            TabItem rampCyclePage = new TabItem() { Header = EMsg.RampCycles.X() };
            mMainTab.Items.Add(rampCyclePage);

            rampCyclePage.Content = mRampCycleCtrl;

            // The first DCA page, or null for an empty DCA book, in which case nothing is drawn.
            CurrentPage = mDCAdb.LaserDBBook.Pages.FirstOrDefault();

            DockPanel pnl = new DockPanel();
            dbPage.Content = pnl;

            // Laser side from here on. mLaserTab is created after the DCA draw, because DrawPage
            // on the DCA side does not read it.
            mMainTab.SelectedIndex = 0;
            mLaserTab = MakeTabControl();
            mLaserTab.Tag = mLaser;
            mHandlers.Add(mLaserTab);
            mLaserTab.SelectionChanged += OnLaserSelectionChanged;

            // Attached only after the index changes above, so the build does not run the toolbar
            // switch.
            mMainTab.SelectionChanged += OnMainTabSelectionChanged;

            // An empty laser book gets no info bar and no table tab, so the combos stay null until
            // a page is added.
            if (DBBook.Pages.Count == 0) return;
           
            var infoBar = DrawPageInfo();
            pnl.Children.Add(infoBar);
            DockPanel.SetDock(infoBar, Dock.Top);

            var otherTab = DrawCopyPasteBtns();
            Panel.SetZIndex(otherTab, 1);
            DockPanel.SetDock(otherTab, Dock.Top);
            pnl.Children.Add(otherTab);

            pnl.Children.Add(mLaserTab);
        }

        /// <summary>
        /// Toolbar set per main tab: DCA gets WriteFields (or the placeholder) and Done, ramp
        /// cycles get Done only, and the laser tab gets mLaserCmds.
        /// </summary>
        private void OnMainTabSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            mToolbar.Cmds = IsDCA ? new string[] { Settings.Machine is SimMachine ? ECmd._unused_.ToS() : ECmd.WriteFields.ToS(), ECmd.Done.ToS() } : mMainTab.SelectedIndex == 2 ? new string[] { ECmd.Done.ToS() } : mLaserCmds;
        }
        /// <summary>
        /// Sets mTable when an owner tab is selected, from the owner Tag and the selected sub-tab's
        /// Tag. It also tags the inner tab control with the owner name for
        /// OnTabCtrlSelectionChanged.
        /// </summary>
        private void OnLaserSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            TabControl ctrl = sender as TabControl;
            if (ctrl.Items.Count == 0 || ctrl.SelectedItem == null) return;
            var item = ctrl.SelectedItem as TabItem;
            var content = item.Content;
            var innerCtrl = content as TabControl;
            // A shallow owner's tables all sit on one scroll viewer, so the owner name alone names
            // them.
            if (content is ScrollViewer)
            {
                mTable = item.Tag.ToString();
                e.Handled = true;
                return;
            }
            // A DockPanel is the content when a common strip or the cutting settings button was
            // added. The inner tab control is either a direct child or inside a nested DockPanel.
            if (innerCtrl == null)
            {
                foreach (var child in (content as DockPanel).Children)
                {
                    if (child is TabControl childTab)
                    {
                        innerCtrl = childTab;
                        break;
                    }
                    if (child is DockPanel childPanel)
                    {
                        innerCtrl = childPanel.Children.OfType<TabControl>().First();
                        break;
                    }
                }
            }

            var ownerTag = item.Tag.ToString();
            // Uses the selected sub-tab, or the first one when none is selected yet.
            var tableTag = (innerCtrl.SelectedItem ?? innerCtrl.Items[0] as TabItem).As<TabItem>().Tag;
            // The cutting tab control keeps its Button tag, which OnTabCtrlSelectionChanged needs.
            if (!(innerCtrl.Tag is Button)) innerCtrl.Tag = ownerTag;       // no need to change if we are in table settings user input
            mTable = $"{ownerTag}.{tableTag}";
            e.Handled = true;
        }

        /// <summary>
        /// id indexes the current Cmds. The command name is the second '.'-separated part of that
        /// string, parsed back to ECmd.
        /// </summary>
        private void OnToolbarClick(int id)
        {
            var ecmd = (ECmd)(Enum.Parse(typeof(ECmd), mToolbar.Cmds[id].Split('.')[1]));
            ExecuteCmd(ecmd);
        }

        /// <summary>
        /// Last step of the cascade: lists the films of the treatment set and selects the current
        /// page's film. It then shows the page's focus diameter and varimode when the static maps
        /// hold them; otherwise those combos keep their previous selection.
        /// </summary>
        private void UpdateFilm()
        {
            mFilm.ItemsSource = mTreatmentPages.Select(a => a.Film.X()).Distinct();
            mFilm.SelectedItem = CurrentPage.Film.X();
            var pageId = CurrentPage.Id;
            if (miFocusDiameter && LaserDBBook.FocusDiameters.ContainsKey(pageId)) mFocusDiameter.SelectedItem = LaserDBBook.FocusDiameters[pageId].X();
            if (miVarimode && LaserDBBook.Varimodes.ContainsKey(pageId)) mVarimode.SelectedItem = LaserDBBook.Varimodes[pageId].X();
        }

        /// <summary>
        /// Gas types of the nozzle set, keyed by display text. The first page with each text gives
        /// the stored enum, so the list has no duplicates.
        /// </summary>
        private void UpdateGasTypes()
        {
            var dict = new Dictionary<string, object>();
            foreach (var p in mNozzleDiaPages)
            {
                if (!dict.ContainsKey(p.GasType.X()))
                    dict.Add(p.GasType.X(), p.GasType);
            }
            mGasType.ItemsSource = dict;
            var gasType = CurrentPage.GasType;
            mGasType.SelectedValue = gasType;
            UpdateGasTypePages(gasType, false);
        }

        /// <summary>
        /// With iUpdatePage false the page stays as it is and only the sets below are recomputed. A
        /// user choice makes the first matching page current.
        /// </summary>
        private void UpdateGasTypePages(EGasTypes gasType, bool iUpdatePage = true)
        {
            mGasPages = mNozzleDiaPages.Where(a => a.GasType == gasType);
            if (iUpdatePage) CurrentPage = mGasPages.First();
            UpdateTreatment();
        }

        /// <summary>
        /// Entry point of the cascade. The page is set and drawn first, then each combo is filled
        /// from the level above and set to that page's value, down to the film.
        /// </summary>
        private void UpdateMaterial(LaserDBPage page)
        {
            CurrentPage = page;
            var thisPages = DBBook.Pages;
            // Materials are listed once each, ignoring case; filtering below also compares in
            // lower case.
            mMaterial.ItemsSource = thisPages.Select(a => a.Material).Distinct(StringComparer.CurrentCultureIgnoreCase);
            mMaterial.SelectedItem = CurrentPage.Material;
            UpdateMaterialPages(CurrentPage.Material, false);
        }

        /// <summary>
        /// For example, choosing a material makes its first page current. The thickness, nozzle,
        /// gas, treatment and film combos then show that page's values and list only what that
        /// material offers.
        /// </summary>
        private void UpdateMaterialPages(string material, bool iUpdatePage = true)
        {
            mMaterialPages = DBBook.Pages.Where(a => a.Material.ToLower() == material.ToLower());
            if (iUpdatePage) CurrentPage = mMaterialPages.First();
            UpdateThickness();
        }

        private void UpdateNozzleDiameter()
        {
            mNozzleDia.ItemsSource = mThicknessPages.Select(a => a.NozzleDiameter).Distinct();
            var dia = CurrentPage.NozzleDiameter;
            mNozzleDia.SelectedItem = dia;
            UpdateNozzleDiaPages(dia, false);
        }

        /// <summary>
        /// Nozzle diameters are strings compared in lower case.
        /// </summary>
        private void UpdateNozzleDiaPages(string dia, bool iUpdatePage = true)
        {
            mNozzleDiaPages = mThicknessPages.Where(a => a.NozzleDiameter.ToLower() == dia.ToLower());
            if (iUpdatePage) CurrentPage = mNozzleDiaPages.First();
            UpdateGasTypes();
        }

        private void UpdateThickness()
        {
            mThickness.ItemsSource = mMaterialPages.Select(b => b.Thickness).Distinct();
            var thickness = CurrentPage.Thickness;
            mThickness.SelectedItem = thickness;
            UpdateThicknessPages(thickness, false);
        }

        /// <summary>
        /// Thickness matches use EQ on the float value.
        /// </summary>
        private void UpdateThicknessPages(float thickness, bool iUpdatePage = true)
        {
            mThicknessPages = mMaterialPages.Where(a => a.Thickness.EQ(thickness));
            if (iUpdatePage) CurrentPage = mThicknessPages.First();
            UpdateNozzleDiameter();
        }

        /// <summary>
        /// Treatments of the gas set, keyed by display text, with the first enum kept per text.
        /// </summary>
        private void UpdateTreatment()
        {
            var dict = new Dictionary<string, object>();
            foreach (var p in mGasPages)
            {
                if (!dict.ContainsKey(p.SurfaceTreatment.X()))
                    dict.Add(p.SurfaceTreatment.X(), p.SurfaceTreatment);
            }

            mTreatment.ItemsSource = dict;
            var treatment = CurrentPage.SurfaceTreatment;
            mTreatment.SelectedValue = treatment;
            UpdateTreatmentPages(treatment, false);
        }

        /// <summary>
        /// Narrows to the chosen treatment, then fills the film combo.
        /// </summary>
        private void UpdateTreatmentPages(ETreatment treatment, bool iUpdatePage = true)
        {
            mTreatmentPages = mGasPages.Where(a => a.SurfaceTreatment == treatment);
            if (iUpdatePage) CurrentPage = mTreatmentPages.First();
            UpdateFilm();
        }
    }
}

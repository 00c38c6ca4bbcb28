/*
 * Browses and edits laser parameter pages held in two books taken from the comm object: the laser
 * book and the DCA book. Laser pages are narrowed through a cascade of combo boxes: material,
 * thickness, gas type, treatment, film, nozzle diameter. Each Update method fills one box from the
 * page set of the level above, selects the current page's value, narrows the set and calls the
 * next level. Assigning SelectedPage redraws that page's tables as nested tabs built from the
 * dot-separated table names, and edits in those tables are written back into the page's value
 * arrays. Pages can be added, cloned, deleted, saved, or written to P-fields with an
 * acknowledgement check.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace LaserTableConfigurator
{
    public partial class LaserDBView : UserControl
    {
        #region Vars

        /// <summary>
        /// Backing field for SelectedPage; only assign through the property so the ID box and tabs
        /// are redrawn.
        /// </summary>
        LaserDBPage mSelPage;
        LaserDBData mDCAData;
        LaserDBData mLaserData;
        /// <summary>
        /// Filtered page sets for each cascade level. Each is a deferred LINQ query over the level
        /// above, so it is evaluated again every time it is enumerated.
        /// </summary>
        IEnumerable<LaserDBPage> mFilmPages;
        IEnumerable<LaserDBPage> mGasPages;
        IEnumerable<LaserDBPage> mMaterialPages;
        IEnumerable<LaserDBPage> mThicknessPages;
        IEnumerable<LaserDBPage> mTreatmentPages;
        /// <summary>
        /// Gates SetSelectedPage. It stays false until UpdatePageInfo first runs, and it is cleared
        /// whenever code rather than the user fills the gas/treatment/film/nozzle boxes.
        /// </summary>
        bool mUpdateSelPage = false;
        /// <summary>
        /// Gates the thickness handler while UpdateThickness refills the thickness box.
        /// </summary>
        bool mUpdateThickness = false;

        #endregion Vars

        public LaserDBView(NCRXComm ncrxComm)
        {
            InitializeComponent();
            NCRXComm = ncrxComm;
            mLaserData = ncrxComm.LaserDBData;
            mDCAData = ncrxComm.DCADBData;
            // Without a connection the P-field panels are hidden, so no write can be attempted.
            if (!ncrxComm.IsConnected)
                mLaserPfields.Visibility = mDCAPFields.Visibility = Visibility.Collapsed;

            // Handlers are attached only after the first fill, so populating the boxes here does
            // not fire them.
            Loaded += (s, e) =>
            {
                var pages = mLaserData.LaserDBBook.Pages;
                // Shows a page assigned before loading if there is one, otherwise the first page
                // of the laser book.
                UpdateMaterial(SelectedPage ?? pages.FirstOrDefault());

                // The DCA tab shows only the first page of the DCA book. DrawPage returns without
                // drawing when that book is empty.
                DrawPage(mDCAData.LaserDBBook.Pages.FirstOrDefault(), mDCADBTab);
                mDCADBTab.SelectedIndex = 0;

                mMaterials.SelectionChanged += (a, b) =>
                {
                    var selItem = mMaterials.SelectedItem;
                    // UpdateMaterial selects the material of the page it shows (an added or cloned
                    // one); that must not switch to the first page of the material.
                    if (selItem == null || string.Equals(selItem.ToString(), SelectedPage?.Material, StringComparison.OrdinalIgnoreCase)) return;
                    // Lower-casing both sides matches the case-insensitive Distinct that
                    // UpdateMaterial uses to build the list.
                    mMaterialPages = pages.Where(x => x.Material.ToLower() == selItem.ToString().ToLower());
                    // Jumps to the first page of the chosen material; UpdateThickness then refills
                    // every lower level from that page.
                    SelectedPage = mMaterialPages.First();
                    UpdateThickness();
                };

                mThickness.SelectionChanged += (a, b) =>
                {
                    if (!mUpdateThickness) return;
                    // Thickness items are floats shown as text. The selected text is parsed back
                    // to a float and compared with EQ.
                    mThicknessPages = mMaterialPages.Where(x => x.Thickness.EQ(float.Parse(mThickness.SelectedItem.ToString())));
                    SelectedPage = mThicknessPages.First();
                    UpdatePageInfo();
                };

                // All four boxes go through SetSelectedPage, which picks its branch by the
                // control's Name.
                mFilm.SelectionChanged += (a, b) => SetSelectedPage(mFilm);
                mGasTypes.SelectionChanged += (a, b) => SetSelectedPage(mGasTypes);
                mTreatment.SelectionChanged += (a, b) => SetSelectedPage(mTreatment);
                mNozzleDia.SelectionChanged += (a, b) => SetSelectedPage(mNozzleDia);
            };
        }

        #region Page display

        /// <summary>
        /// Adds a "common" table to an existing tab. When isTable is true, the tab content must be
        /// a ScrollViewer holding a Grid. The table is appended as a new bottom row that spans
        /// every column. Otherwise a gray strip with one label and one editor per field is docked
        /// above the tab's current content.
        /// </summary>
        private void DrawCommonTables(int pageId, TableData tData, TabItem tabItem, bool isTable)
        {
            var content = tabItem.Content as UIElement;
            if (isTable)
            {
                var grid = (content as ScrollViewer).Content as Grid;
                // The current row count is the index of the row added next, so the new table lands
                // below every existing row.
                var i = grid.RowDefinitions.Count;
                var j = grid.ColumnDefinitions.Count;
                grid.RowDefinitions.Add(new RowDefinition());
                var elem = MakeTables(pageId, new List<TableData> { tData }, false);
                elem.Margin = new Thickness(0);
                grid.Children.Add(elem);
                Grid.SetRow(elem, i);
                Grid.SetColumnSpan(elem, j);
            }
            else
            {
                var topPanel = new WrapPanel { Margin = new Thickness(0, 5, 0, 5), Background = Brushes.LightGray };
                for (int i = 0; i < tData.S.Fields.Count; i++)
                {
                    var f = tData.S.Fields[i];
                    topPanel.Children.Add(new TextBlock() { Text = f.F.DisplayName + " : ", Margin = new Thickness(5, 0, 0, 0), VerticalAlignment = VerticalAlignment.Center });
                    var ui = new UIElem(f.F.Type, tData.Values[i].ToString(), false);
                    var elem = ui.Element;
                    // Tag keeps the field index for the handler. For example, editing field 2 to
                    // 1.5 sets tData.Values[2] = 1.5.
                    elem.Tag = i;
                    elem.Width = 100;
                    elem.Height = 25;
                    elem.Margin = new Thickness(0, 5, 40, 5);
                    ui.ValueChanged += (float val) =>
                    {
                        tData.Values[(int)elem.Tag] = val;
                    };
                    topPanel.Children.Add(elem);
                }
                var panel = new DockPanel();
                tabItem.Content = panel;
                panel.Children.Add(topPanel);
                DockPanel.SetDock(topPanel, Dock.Top);
                panel.Children.Add(content);
            }
        }

        /// <summary>
        /// Rebuilds every tab of tabControl from the page's table names, grouped by their first dot
        /// segment. Groups whose names have two segments become one flat table view. Deeper names
        /// become nested tab controls.
        /// </summary>
        private void DrawPage(LaserDBPage page, TabControl tabControl)
        {
            if (page == null) return;
            tabControl.Items.Clear();
            var name = page.Tables.Select(a => a.S.Name.Split('.'));
            var names = name.GroupBy(a => a[0]);

            foreach (var group in names)
            {
                // Names are sorted by segment count, deepest first, so mL is the depth of the
                // deepest name in the group. For example, "Cutting.Thin.Speeds" gives mL = 3,
                // which is multilevel.
                var l = group.OrderByDescending(a => a.Count()).ToArray();
                var mL = l[0].Length;
                bool isMultilevelTable = mL > 2;
                // "technology" tables are never shown. WritePfields skips them too.
                if (group.Key.ToLower() == "technology") continue;

                var tabItem = new TabItem { Header = group.Key, Width = 100, Height = 25 };
                tabControl.Items.Add(tabItem);

                if (!isMultilevelTable)
                {
                    // Every table whose name starts with the group key goes into a single
                    // scrollable ConditionsTable.
                    var tables = page.Tables.Where(a => a.S.Name.StartsWith(group.Key)).ToList();
                    tabItem.Content = MakeTables(page.Id, tables);
                }
                else
                {
                    var childTabCtrl = MakeTabControl();
                    childTabCtrl.Margin = new Thickness(-3);

                    var isCuttingTab = group.Key.ToLower() == "cutting";
                    var dpanel1 = new DockPanel();
                    // The negative bottom margin lets the docked tab control rise into the
                    // button's row, and ZIndex 1 keeps the button drawn over it.
                    var btn = new Button { Content = "Settings", Width = 120, HorizontalAlignment = HorizontalAlignment.Right, Margin = new Thickness(0, -3, 0, -22), Visibility = Visibility.Collapsed };
                    Panel.SetZIndex(btn, 1);
                    btn.Click += (s, t) =>
                    {
                        var tabH = ((childTabCtrl.SelectedItem as TabItem)?.Header);
                        // Opens the "<group>.<selected child tab>.Common" table of the current
                        // page. The dialog edits that table's Settings against the book-wide
                        // settings.
                        var table = SelectedPage.Tables.Where(a => a.S.Name.StartsWith(group.Key + "." + tabH + ".Common")).ToList();
                        if (table == null || table.Count == 0) return;
                        var header = new List<string> { "Approach/Escape settings", ESettings.AppLength.ToString(), ESettings.AppRadius.ToString(), ESettings.AppAngle.ToString(),
                                            "Pierce settings", ESettings.Pierce.ToString(), ESettings.NoPierceZone.ToString(),
                                            "Corner processing", ESettings.NoCornerProcAngle.ToString(), ESettings.CornerRoundingRadiusMin.ToString(), ESettings.CornerRoundingRadiusIdeal.ToString(), ESettings.CornerLoopingRadiusMin.ToString(),ESettings.CornerLoopingRadiusIdeal.ToString()
                        };
                        var laserSettings = new LaserSettings("Laser table settings", header, mLaserData.LaserDBBook.Settings, table[0].Settings);
                        laserSettings.ShowDialog();
                    };
                    DockPanel.SetDock(btn, Dock.Top);

                    if (isCuttingTab)
                    {
                        dpanel1.Children.Add(btn);
                        dpanel1.Children.Add(childTabCtrl);

                        childTabCtrl.SelectionChanged += (s, t) =>
                        {
                            int ind = childTabCtrl.SelectedIndex;
                            // The button is shown only for the first three child tabs.
                            btn.Visibility = ind == 0 || ind == 1 || ind == 2 ? Visibility.Visible : Visibility.Collapsed;
                        };
                        tabItem.Content = dpanel1;
                    }
                    else
                        tabItem.Content = childTabCtrl;

                    // The tab created or reused most recently. Deeper tab controls and the tables
                    // themselves are placed in its content.
                    TabItem? prevB = null;

                    for (int a = 0; a < l.Length; a++)
                    {
                        var b = l[a];
                        for (int c = 1; c < b.Length; c++)
                        {
                            var header = b[c];

                            // Every segment above the deepest level becomes a tab. Level 1 goes
                            // into childTabCtrl, and deeper levels go into a new TabControl set as
                            // prevB's content.
                            if (c + 1 < mL)
                            {
                                TabControl? ctrl = null;

                                if (c == 1) ctrl = childTabCtrl;
                                else
                                {
                                    ctrl = MakeTabControl();
                                    prevB.Content = ctrl;
                                }
                                var tabI = new TabItem { Header = header, Width = 100, Height = 25 };
                                // Looks for a tab with the same header among childTabCtrl's direct
                                // items only. When one is found, its inner TabControl is reused
                                // and the next segment becomes the new tab's header.
                                var found = childTabCtrl.Items.OfType<TabItem>().FirstOrDefault(a => a.Header.ToString() == header);

                                if (found != null)
                                {
                                    prevB = found;
                                    ctrl = prevB.Content as TabControl;
                                    tabI.Header = b[++c];
                                }
                                ctrl.Items.Add(tabI);
                                prevB = tabI;
                            }
                            if (c != b.Length - 1) continue;

                            // When the name has the full depth, its last segment names the table
                            // and is dropped, so the prefix also gathers its sibling tables.
                            // Traced with mL = 3: "Cutting.Thin.Speeds" yields the prefix
                            // "Cutting.Thin". That prefix also matches "Cutting.Thin.Common", so
                            // tables.Count is 2.
                            var tableName = string.Join(".", c + 1 == mL ? b.Take(b.Length - 1) : b);

                            var tables = page.Tables.Where(a => a.S.Name.StartsWith(tableName)).ToList();
                            // Advances a past the other names that the prefix already gathered. In
                            // the example above, a moves ahead by 1.
                            a += tables.Count - 1;

                            var tableC = tables.ToList();

                            // The first table whose name ends in "common" (case-insensitive) is
                            // taken out and drawn separately with DrawCommonTables.
                            var name2 = "common";
                            TableData paramTable = null;
                            for (int j = 0; j < tableC.Count; j++)
                            {
                                var ti = tableC[j];
                                if (ti.S.Name.ToLower().EndsWith(name2))
                                {
                                    paramTable = ti;
                                    tableC.RemoveAt(j);
                                    break;
                                }
                            }
                            if (tableC.Count > 0)
                                prevB.Content = MakeTables(page.Id, tableC);

                            if (paramTable != null)
                            {
                                var parentTab = prevB;
                                // A tab named "common" is hidden, and its table goes to the tab
                                // that holds its tab control. On the cutting tab that control sits
                                // in a DockPanel, so the lookup climbs one level more.
                                if (prevB.Header.ToString().ToLower() == name2)
                                {
                                    prevB.Visibility = Visibility.Collapsed;
                                    parentTab = (prevB.Parent as TabControl)?.Parent as TabItem;
                                    if (parentTab == null && isCuttingTab)
                                    {
                                        var dpanel = (prevB.Parent as TabControl)?.Parent as DockPanel;
                                        parentTab = dpanel.Parent as TabItem;
                                    }
                                }
                                // Names with more than two segments get the grid-row layout;
                                // shorter names get the header strip.
                                DrawCommonTables(page.Id, paramTable, parentTab, b.Length > 2);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Reads the acknowledgement field and then resets it to 0, even when the read fails.
        /// Success needs a zero result code and a read value equal to ackValue.
        /// </summary>
        bool IsPFieldWriteSuccess(int ackValue)
        {
            var ret = -1.0;
            var res = NCRXComm.ReadPField(mAckPField, ref ret);
            NCRXComm.WritePField(mAckPField, 0);
            return res == 0 && ret == ackValue;
        }

        private TabControl MakeTabControl() => new TabControl { Margin = new Thickness(-3, 0, -3, -3), HorizontalAlignment = HorizontalAlignment.Stretch, VerticalAlignment = VerticalAlignment.Stretch };

        /// <summary>
        /// Builds a ConditionsTable whose edits are written back into the book model. The scroll
        /// viewer is left out when the table is embedded in another grid, as DrawCommonTables does.
        /// </summary>
        private FrameworkElement MakeTables(int pageId, List<TableData> tableData, bool iScrollable = true)
        {
            var conds = new ConditionsTable(pageId, tableData, false);
            conds.ValueChanged += (string id, float value) =>
            {
                // The id is colon-separated integers: page Id, table Id, field Id. For example,
                // "3:7:12" updates field 12 of table 7 on page 3.
                var ids = id.Split(':').Select(a => int.Parse(a)).ToArray();
                // The book is chosen by the outer tab: index 1 means DCA, anything else means the
                // laser book.
                var pages = mTab.SelectedIndex == 1 ? mDCAData.LaserDBBook.Pages : mLaserData.LaserDBBook.Pages;
                var refTableData = pages.First(a => a.Id == ids[0]).Tables.First(b => b.S.Id == ids[1]);
                var refFields = refTableData.S.Fields;

                for (int i = 0; i < refFields.Count; i++)
                    if (refFields[i].F.Id == ids[2])
                    {
                        refTableData.Values[i] = value;
                        break;
                    }
            };

            FrameworkElement retElem;
            if (!iScrollable) retElem = conds;
            else
            {
                retElem = new ScrollViewer { Content = conds };
            }
            return retElem;
        }

        #endregion Page display

        #region Clicks

        /// <summary>
        /// A Button with a non-null Tag creates a page with all values set to zero. Otherwise the
        /// page copies the values of SelectedPage, and then SelectedPage must exist.
        /// </summary>
        private void OnAddPage(object sender, RoutedEventArgs e)
        {
            var isNew = (sender as Button).Tag != null;
            if (!isNew && SelectedPage == null) return;

            var book = mLaserData.LaserDBBook;
            var addPage = new AddPage(book) { Owner = Window.GetWindow(this) };
            if (addPage.ShowDialog() == true)
            {
                var selPage = addPage.LaserPage;

                var tableData = new List<TableData>();
                for (int i = 0; i < book.PageTableDefs.Count; i++)
                {
                    var pageTableDef = book.PageTableDefs[i];
                    var tableData2 = new TableData() { S = pageTableDef };
                    // Clone values are matched to table definitions by index, and ToArray gives
                    // the new page its own arrays.
                    var vals = isNew ? new float[pageTableDef.Fields.Count] : SelectedPage.Tables[i].Values.ToArray();
                    tableData2.Values = vals;
                    tableData.Add(tableData2);
                }
                selPage.Tables = tableData;
                var pages = book.Pages;
                // The Id is one more than the Id of the last page in the list, or 1 for an empty
                // book. For example, if the last Id is 41, the new page gets 42.
                selPage.Id = pages.Count == 0 ? 1 : pages.Last().Id + 1;

                book.Pages.Add(selPage);
                // Shows the new page and rebuilds all filter boxes around it.
                UpdateMaterial(selPage);
            }
        }

        private void OnDeletePage(object sender, RoutedEventArgs e)
        {
            if (SelectedPage == null) return;
            if (MessageBox.Show("About to delete selected page. Are you sure?", "Alert", MessageBoxButton.YesNo) != MessageBoxResult.Yes) return;
            var book = mLaserData.LaserDBBook;
            book.Pages.Remove(SelectedPage);
            // With the last page gone there is no page to show; the deleted one stays on screen.
            if (book.Pages.Count > 0) UpdateMaterial(book.Pages.First());
        }

        private void OnSaveClick(object sender, RoutedEventArgs e)
        {
            // Saves whichever book belongs to the visible outer tab.
            if (mTab.SelectedIndex == 0) mLaserData.Save(true);
            else mDCAData.Save(true);
        }

        /// <summary>
        /// Opens the page-level settings dialog for SelectedPage, which must not be null.
        /// </summary>
        private void OnSettingsClick(object sender, RoutedEventArgs e)
        {
            var header = new List<string> { "Cutting", ESettings.InnerCCW.ToString(), ESettings.OuterCCW.ToString(),
                                            "Corner processing", ESettings.CornerDwellTime.ToString(),
                                            "Microjoint settings", ESettings.WirejointWidth.ToString(),
                                            "Other settings", ESettings.PartGap.ToString()
                                            };
            var laserSettings = new LaserSettings("Laser page settings", header, mLaserData.LaserDBBook.Settings, SelectedPage.Settings);
            laserSettings.DBPage = SelectedPage;
            laserSettings.ShowDialog();
        }

        private void OnWritePFields(object sender, RoutedEventArgs e)
        {
            // On the DCA tab, the first DCA page is written with ack -1. Otherwise SelectedPage is
            // written with ack 1.
            var iCheckDCAData = mTab.SelectedIndex == 1;
            var page = iCheckDCAData ? mDCAData.LaserDBBook.Pages.FirstOrDefault() : SelectedPage;

            if (page == null) return;

            var ackValue = iCheckDCAData ? -1 : 1;
            WritePfields(page, ackValue, !iCheckDCAData);

            bool isSuccess;
            if (!iCheckDCAData)
                isSuccess = IsPFieldWriteSuccess(ackValue);
            else
            {
                // Blocks the UI thread for 100 ms before reading field 2001. WritePfields set that
                // field to -1, so success here means it now reads 0. That 0 is then copied into
                // the acknowledgement field.
                System.Threading.Thread.Sleep(100);

                var ret1 = -1.0;
                var res1 = NCRXComm.ReadPField(2001, ref ret1);
                isSuccess = res1 == 0 && ret1 == 0;
                if (isSuccess)
                    NCRXComm.WritePField(mAckPField, ret1);
            }
            if (isSuccess)
                MessageBox.Show("Write to P-Fields done.", "Message");
            else
                MessageBox.Show("Error writing to P-Fields. Try again.", "Error");
        }

        #endregion Clicks

        /// <summary>
        /// Re-filters from the changed box downward and selects the first matching page. The flag
        /// is cleared during the work, so the SelectionChanged events raised by refilling lower
        /// boxes return at once.
        /// </summary>
        private void SetSelectedPage(ComboBox control)
        {
            if (!mUpdateSelPage) return;
            mUpdateSelPage = false;
            switch (control.Name)
            {
                case "mGasTypes":
                    // Each level narrows the set of the level above: thickness to gas, gas to
                    // treatment, treatment to film.
                    mGasPages = mThicknessPages.Where(a => a.GasType == (EGasTypes)mGasTypes.SelectedItem);
                    SelectedPage = mGasPages.First();
                    UpdateTreatment();
                    break;

                case "mTreatment":
                    mTreatmentPages = mGasPages.Where(a => a.SurfaceTreatment == (ETreatment)mTreatment.SelectedItem);
                    SelectedPage = mTreatmentPages.First();
                    UpdateFilm();
                    break;

                case "mFilm":
                    mFilmPages = mTreatmentPages.Where(a => a.Film == (EFilm)mFilm.SelectedItem);
                    SelectedPage = mFilmPages.First();
                    UpdateNozzleDia();
                    break;

                case "mNozzleDia":
                    // Nozzle diameters are strings, so they are compared with the selected item's
                    // text.
                    SelectedPage = mFilmPages.FirstOrDefault(a => a.NozzleDiameter == mNozzleDia.SelectedItem.ToString());
                    break;
            }
            mUpdateSelPage = true;
        }

        /// <summary>
        /// Fills the film box from the treatment-level pages, narrows to the current page's film,
        /// and continues to the nozzle box.
        /// </summary>
        void UpdateFilm()
        {
            mFilm.ItemsSource = mTreatmentPages.Select(a => a.Film).Distinct();
            mFilm.SelectedItem = SelectedPage.Film;
            mFilmPages = mTreatmentPages.Where(a => a.Film == SelectedPage.Film);
            UpdateNozzleDia();
        }

        void UpdateGasTypes()
        {
            mGasTypes.ItemsSource = mThicknessPages.Select(a => a.GasType).Distinct();
            mGasTypes.SelectedItem = SelectedPage.GasType;
            mGasPages = mThicknessPages.Where(a => a.GasType == SelectedPage.GasType);
            UpdateTreatment();
        }

        /// <summary>
        /// The entry point for showing a given page. It rebuilds the whole cascade from material
        /// down, using that page's values at each level.
        /// </summary>
        void UpdateMaterial(LaserDBPage page)
        {
            SelectedPage = page;
            var pages = mLaserData.LaserDBBook.Pages;
            // Materials differing only in case are listed once.
            mMaterials.ItemsSource = pages.Select(a => a.Material).Distinct(StringComparer.CurrentCultureIgnoreCase);
            mMaterials.SelectedItem = page.Material;
            mMaterialPages = pages.Where(a => a.Material.ToLower() == page.Material.ToLower());
            UpdateThickness();
        }

        void UpdateNozzleDia()
        {
            mNozzleDia.ItemsSource = mFilmPages.Select(a => a.NozzleDiameter).Distinct();
            mNozzleDia.SelectedItem = SelectedPage.NozzleDiameter;
        }

        /// <summary>
        /// Refills gas through nozzle with SetSelectedPage disabled, because setting ItemsSource
        /// and SelectedItem raises SelectionChanged.
        /// </summary>
        void UpdatePageInfo()
        {
            mUpdateSelPage = false;
            UpdateGasTypes();
            mUpdateSelPage = true;
        }

        /// <summary>
        /// Refills the thickness box and then every lower level, with the thickness handler
        /// disabled while it runs.
        /// </summary>
        void UpdateThickness()
        {
            mUpdateThickness = false;
            mThickness.ItemsSource = mMaterialPages.Select(b => b.Thickness).Distinct();
            mThickness.SelectedItem = SelectedPage.Thickness;
            mThicknessPages = mMaterialPages.Where(a => a.Thickness.EQ(SelectedPage.Thickness));
            UpdatePageInfo();
            mUpdateThickness = true;
        }

        void UpdateTreatment()
        {
            mTreatment.ItemsSource = mGasPages.Select(a => a.SurfaceTreatment).Distinct();
            mTreatment.SelectedItem = SelectedPage.SurfaceTreatment;
            mTreatmentPages = mGasPages.Where(a => a.SurfaceTreatment == SelectedPage.SurfaceTreatment);
            UpdateFilm();
        }

        #region Public Members
        /// <summary>
        /// The acknowledgement P-field. Every write puts it first, and the success checks read it
        /// back.
        /// </summary>
        short mAckPField = 2006;

        public NCRXComm NCRXComm { get; private set; }
        /// <summary>
        /// Every assignment updates the ID box and redraws the laser tab. The value must not be
        /// null.
        /// </summary>
        public LaserDBPage SelectedPage
        {
            get { return mSelPage; }
            set
            {
                mSelPage = value;
                mID.Text = mSelPage.Id.ToString();
                DrawPage(mSelPage, mLaserDBTab);
            }
        }

        /// <summary>
        /// Builds parallel address and value lists: the acknowledgement field first, field 2001 as
        /// well when ackValue is -1, then every field with a non-negative address outside
        /// "technology" tables. For example, ack 1 and one table with field addresses 10 and -1
        /// give addresses [2006, 10]. All of them are sent in a single array write.
        /// </summary>
        public void WritePfields(LaserDBPage page, double ackValue, bool iLaserDB = true)
        {
            try
            {
                var pfs = new List<int> { mAckPField };
                var values = new List<double> { ackValue };
                if (ackValue == -1)
                {
                    pfs.Add(2001);
                    values.Add(ackValue);
                }
                if (page != null)
                {
                    var tables = page.Tables;
                    foreach (var table in tables)
                    {
                        if (table.S.Name.ToLower().StartsWith("technology")) continue;
                        for (int i = 0; i < table.S.Fields.Count; i++)
                        {
                            var pf = table.S.Fields[i].PFieldAddr;
                            if (pf < 0) continue;
                            pfs.Add(pf);
                            values.Add(table.Values[i]);
                        }
                    }

                    if (iLaserDB)
                    {
                        // Through the Dispatcher, a laser page is also drawn into the tab that
                        // shows the page last written.
                        Dispatcher.Invoke(() =>
                        {
                            var pid = page.Id;
                            DrawPage(page, mCurrentDBTab);
                            mCurrentID.Text = pid.ToString();
                        });
                    }
                }

                NCRXComm.WritePFielfdArray(pfs.Count, pfs.ToArray(), values.ToArray());
            }
            catch (Exception ex) { MessageBox.Show(ex.Message); }
        }

        /// <summary>
        /// Redraws the current page without touching the filter boxes.
        /// </summary>
        public void Reload()
        {
            DrawPage(SelectedPage, mLaserDBTab);
        }

        #endregion
    }
}

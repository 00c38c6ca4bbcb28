/*
 * Builds a full-screen WPF window for editing laser technology tables (LTTs) held in a
 * TrumpfLaserDBData, a DCA page loaded from DCAMaster.config, and the ramp cycles. The constructor
 * calls SetContent, which builds the toolbar and three main tabs and then calls SetLaserDBContent
 * to fill the info grid and the combo box of LTT names. Choosing a name rebuilds a
 * TrumpfLaserDBViewSettings editor for that LTT. Toolbar clicks go through OnToolbarClick to
 * ExecuteCmd, which clones, deletes, imports, exports, updates, restores or saves defaults, and on
 * Done saves or reverts. The shared Settings objects LaserDBData, DefaultDBData and
 * TrumpfDefaultDBData are replaced and exported as commands change the data.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using CAMLib;
using CUILib;
using EnterpriseVulcan;
using Log = CAMLib.Log;

namespace Vulcan;

public class TrumpfLaserDBView : Window
{
    #region Variables

    /// <summary>
    /// The LTT data being edited. It starts as the same object as Settings.LaserDBData and is
    /// replaced whenever SetLaserDBContent reloads from a file.
    /// </summary>
    private TrumpfLaserDBData mTrumpfLaserDBData;

    /// <summary>
    /// Every ConditionsTable made by MakeTables, kept so OnClosed can unhook ValueChanged and
    /// detach each one.
    /// </summary>
    private readonly List<UIElement> mHandlers = [];

    /// <summary>
    /// Its Cmds list is rebuilt by OnMainTabSelectionChanged, and OnToolbarClick parses the clicked
    /// entry back into an ECmd.
    /// </summary>
    private VerticalToolbar mToolbar;

    /// <summary>
    /// Tab indices are fixed by the order in SetContent: 0 is the laser database, 1 is DCA and 2 is
    /// ramp cycles. OnMainTabSelectionChanged and WriteFields rely on these numbers.
    /// </summary>
    private TabControl mMainTab;

    /// <summary>
    /// Holds one tab per table-name prefix of the first DCA page (see DrawPage).
    /// </summary>
    private TabControl mDCATab;

    private TabItem mRampCycles;

    /// <summary>
    /// Lists LTT names in the same order as mTrumpfLaserDBData.LTTDatum, so its SelectedIndex is
    /// used directly as an index into that list.
    /// </summary>
    private ComboBox mTechData;

    /// <summary>
    /// This and the next three blocks show General data of the selected LTT. OnUpdatePageInfo also
    /// updates them while the editor changes values.
    /// </summary>
    private TextBlock mMaterial;

    private TextBlock mThickness;

    private TextBlock mLens;

    private TextBlock mNozzleType;

    /// <summary>
    /// Hosts the current TrumpfLaserDBViewSettings editor. OnTechDataSelectionChanged writes its
    /// Child, so it must exist before any combo selection.
    /// </summary>
    private System.Windows.Controls.Border mDBView;

    /// <summary>
    /// The content of the first tab. It is cleared and refilled each time the info grid and editor
    /// are rebuilt.
    /// </summary>
    private DockPanel mLaserDBPanel;

    /// <summary>
    /// Editor for the selected LTT, replaced on each selection. A non-empty ModifiedLTTDatum is
    /// what makes Done ask whether to save.
    /// </summary>
    private TrumpfLaserDBViewSettings mLaserDBViewSettings;

    /// <summary>
    /// DCA data, loaded once in the constructor and saved only from Done.
    /// </summary>
    private LaserTableConfigurator.LaserDBData mDCAdb;

    /// <summary>
    /// Set after a restore of defaults, so Done prompts to save even when ModifiedLTTDatum is
    /// empty. Cleared again by SaveAsDefaults.
    /// </summary>
    private bool miRestoreDefaults;

    /// <summary>
    /// Carries the editor's DisplayDefaults flag across the replacement of the editor.
    /// </summary>
    private bool miDisplayDefaults;

    /// <summary>
    /// True only while RestoreDefaults or SaveAsDefaults rebuilds the view. The rebuild selects an
    /// entry, so the new editor is constructed with this flag set.
    /// </summary>
    private bool miDefaultRecompute;

    private bool miDCAModified;

    /// <summary>
    /// LDM id of the LTT to preselect. If no LTT has this id, SetLaserDBContent selects the first
    /// one.
    /// </summary>
    private int mPageId;

    /// <summary>
    /// Row index passed to a new editor. It is non-zero only during the forced reselection in
    /// OnUpdatePageInfo case 5.
    /// </summary>
    private int mSelIdx;

    #endregion

    #region Constructor

    /// <summary>
    /// The DCA database is loaded before SetContent because DrawPage reads it while building the
    /// DCA tab.
    /// </summary>
    public TrumpfLaserDBView()
    {
        Style = ResUtils.GetResource("VulcanDialog") as Style;

        // Pin the window to top-left of screen
        Top = Left = 0;
        Background = UILib.OuterFrameBgrd;
        Foreground = UILib.MacSettingsInnerTxt;
        mPageId = Lib.DBPageId;

        // The path is ProgramDataPath, then a folder named after Lib.CNCName, then
        // DCAMaster.config.
        mDCAdb = new LaserTableConfigurator.LaserDBData(Path.Combine(Lib.ProgramDataPath, Lib.CNCName + "\\DCAMaster.config"));

        SetContent();
    }

    #endregion

    #region Events

    /// <summary>
    /// Unhooks the handlers this window attached: editor, main tab, combo, toolbar, and each
    /// ConditionsTable in mHandlers, which is also detached. mToolbar is not null-checked because
    /// SetContent creates it in the constructor.
    /// </summary>
    protected override void OnClosed(EventArgs e)
    {
        base.OnClosed(e);
        if (mLaserDBViewSettings != null)
            mLaserDBViewSettings.UpdatePageInfo -= OnUpdatePageInfo;
        if (mMainTab != null)
            mMainTab.SelectionChanged -= OnMainTabSelectionChanged;

        if (mTechData != null)
            mTechData.SelectionChanged -= OnTechDataSelectionChanged;

        mToolbar.Click -= OnToolbarClick;

        mHandlers.ForEach(a =>
        {
            if (a is ConditionsTable conditionsTable)
            {
                conditionsTable.ValueChanged -= OnValueChanged;
                conditionsTable.Detach();
            }
        });
    }

    #endregion

    #region Methods

    /// <summary>
    /// Table names of the first DCA page are split on '.' and grouped by their first segment, and
    /// each group gets a tab. For example, names "Cut.A", "Cut.B" and "Pierce.A" give tabs "Cut"
    /// and "Pierce". The Cut tab shows Cut.A and Cut.B.
    /// </summary>
    private void DrawPage()
    {
        // With no pages, page is null, and the null-forgiving access on the next line throws a
        // NullReferenceException.
        LaserTableConfigurator.LaserDBPage page = mDCAdb.LaserDBBook.Pages.FirstOrDefault();
        IEnumerable<IGrouping<string, string[]>> names = page!.Tables.Select(a => a.S.Name.Split('.')).GroupBy(a => a[0]);
        foreach (var name in names)
        {
            var tabItem = new TabItem
            {
                Header = name.Key.X(),
                Tag = name.Key
            };

            mDCATab.Items.Add(tabItem);
            tabItem.Visibility = Visibility.Collapsed;              // Defaults to collapsed.
            FocusManager.SetIsFocusScope(tabItem, true);            // Do not modify or remove this.
            // Only the first two tables whose name starts with the group key are shown in one tab.
            List<LaserTableConfigurator.TableData> subTabData = page.Tables.Where(a => a.S.Name.StartsWith(name.Key)).Take(2).ToList();
            tabItem.Content = MakeTables(page.Id, subTabData);
        }
    }

    /// <summary>
    /// Every table is subscribed to OnValueChanged and recorded in mHandlers, so OnClosed can
    /// release it. Unless iScrollable is false, the table is wrapped in a styled ScrollViewer.
    /// </summary>
    private FrameworkElement MakeTables(int pageId, List<LaserTableConfigurator.TableData> tableData, bool iScrollable = true)
    {
        ConditionsTable table = new(pageId, tableData, "");
        table.ValueChanged += OnValueChanged;
        mHandlers.Add(table);

        if (!iScrollable)
            return table;

        ScrollViewer scrollViewer = new()
        {
            Content = table,
            Style = ResUtils.GetResource("ScrollViewerStyle") as Style
        };
        return scrollViewer;
    }

    /// <summary>
    /// The id holds three integers separated by colons: page Id, table S.Id and field F.Id. For
    /// "1:3:7", the value goes into Values at the position of field 7 in table 3 of page 1. A
    /// non-numeric part makes int.Parse throw, and a missing page or table makes First throw. A
    /// missing field leaves Values unchanged but still marks the DCA data modified.
    /// </summary>
    private void OnValueChanged(string id, float value)
    {
        int[] ids = id.Split(':').Select(a => int.Parse(a)).ToArray();

        LaserTableConfigurator.TableData table = mDCAdb.LaserDBBook.Pages.First(a => a.Id == ids[0]).Tables.First(b => b.S.Id == ids[1]);
        for (int i = 0; i < table.S.Fields.Count; i++)
        {
            if (table.S.Fields[i].F.Id == ids[2])
            {
                table.Values[i] = value;
                break;
            }
        }

        miDCAModified = true;
    }

    /// <summary>
    /// Column 0 holds the tech-data combo, and columns 1 to 4 each hold a label and a value
    /// TextBlock. Each call creates a new mTechData and new value TextBlocks, replacing the fields.
    /// </summary>
    private Grid DrawPageInfo(List<string> names)
    {
        var grid = new Grid()
        {
            Background = UILib.CtrlsPageBgrd,
        };
        DockPanel.SetDock(grid, Dock.Top);

        // Add columns which will be parent for stack panels
        for (var i = 0; i < 5; i++)
            grid.ColumnDefinitions.Add(new ColumnDefinition());

        var stackPanel = new StackPanel
        {
            Margin = new Thickness(10, 10, 10, 20)
        };
        stackPanel.Children.Add(new TextBlock()
        {
            Text = EMsg.TechnologyData.X() + " :",
            Margin = new Thickness(1, 0, 0, 5),
            FontSize = 17,
        });

        mTechData = new ComboBox()
        {
            MinWidth = 150,
            FontSize = 17,
            HorizontalAlignment = HorizontalAlignment.Left,
            ItemsSource = names,
            IsHitTestVisible = !Settings.Machine.IsProgramRunning,
        };
        // The handler is attached after ItemsSource is set. The first selection comes later, when
        // SetLaserDBContent assigns SelectedIndex.
        mTechData.SelectionChanged += OnTechDataSelectionChanged;
        stackPanel.Children.Add(mTechData);

        grid.Children.Add(stackPanel);

        int colIdx = 1;
        var nameList = new[]
        {
            ELaserMsg.Material.X(),
            EMsg.Thickness.X(),
            EMsg.Lens.X(),
            EMsg.NozzleType.X()
        };
        foreach (var s in nameList)
        {
            stackPanel = new StackPanel
            {
                Margin = new Thickness(10, 10, 10, 20)
            };
            stackPanel.Children.Add(new TextBlock()
            {
                Text = s + " :",
                Margin = new Thickness(1, 0, 0, 5),
                FontSize = 17,
            });

            var t = new TextBlock
            {
                MinWidth = 150,
                FontSize = 17,
                HorizontalAlignment = HorizontalAlignment.Left,
            };
            stackPanel.Children.Add(t);
            Grid.SetColumn(stackPanel, colIdx);
            grid.Children.Add(stackPanel);

            // Maps columns to fields, so the order of nameList must stay Material, Thickness,
            // Lens, NozzleType to match.
            switch (colIdx)
            {
                case 1:
                    mMaterial = t;
                    break;
                case 2:
                    mThickness = t;
                    break;
                case 3:
                    mLens = t;
                    break;
                case 4:
                    mNozzleType = t;
                    break;
            }


            ++colIdx;
        }

        return grid;
    }

    /// <summary>
    /// Every command works on the LTT at the combo's SelectedIndex. With no selection the method
    /// returns at once, even for Done.
    /// </summary>
    private void ExecuteCmd(ECmd e)
    {
        // Makes the working list hold the same objects as OriginalLTTDatum, in that order. No
        // copies are made.
        void UpdateLTT()
        {
            mTrumpfLaserDBData.LTTDatum.Clear();
            mTrumpfLaserDBData.OriginalLTTDatum.ForEach(x => mTrumpfLaserDBData.LTTDatum.Add(x));
        }

        // The reverse of UpdateLTT: OriginalLTTDatum becomes the working list's objects.
        void UpdateOriginalLTT()
        {
            mTrumpfLaserDBData.OriginalLTTDatum.Clear();
            mTrumpfLaserDBData.LTTDatum.ForEach(x => mTrumpfLaserDBData.OriginalLTTDatum.Add(x));
        }

        // The name lookup runs after the assignment, so it matches selDB.Name. If that name is not
        // in OriginalLTTDatum, pt is -1 and the indexer throws ArgumentOutOfRangeException.
        void RestoreCurrentLTT(int idx, LTTData selDB)
        {
            mTrumpfLaserDBData.LTTDatum[idx] = selDB;
            int pt = mTrumpfLaserDBData.OriginalLTTDatum.IndexOf(x => x.Name == mTrumpfLaserDBData.LTTDatum[idx].Name);
            mTrumpfLaserDBData.OriginalLTTDatum[pt] = selDB;
        }

        // Tables whose names are not present yet are added to both lists. The others are replaced
        // in place. Each is a copy, so later edits never reach the defaults.
        void RestoreAllLTTs(TrumpfLaserDBData trumpfLaserDB)
        {
            foreach (var data in trumpfLaserDB.LTTDatum.Select(Copy))
            {
                int i = mTrumpfLaserDBData.LTTDatum.IndexOf(x => x.Name == data.Name);
                int o = mTrumpfLaserDBData.OriginalLTTDatum.IndexOf(x => x.Name == data.Name);
                if (o == -1)
                {
                    mTrumpfLaserDBData.LTTDatum.Add(data);
                    mTrumpfLaserDBData.OriginalLTTDatum.Add(data);
                }
                else if (i == -1)
                    mTrumpfLaserDBData.OriginalLTTDatum[o] = data; // hidden by FilterLTTs
                else
                    RestoreCurrentLTT(i, data);
            }
        }

        // idx indexes LTTDatum because the combo's items were built from it in the same order.
        int idx = mTechData.SelectedIndex;
        if (idx == -1)
            return;
        var trumpfLaserDB = mTrumpfLaserDBData.LTTDatum[idx];

        switch (e)
        {
            // A Mask window is shown behind the dialog and closed at the end. The clone is built
            // from a copy of the current LTT, so the clone and the source share no sections.
            case ECmd.ClonePage:
            {
                Mask mask = new Mask();
                mask.Show();
                var cloneTrumpfLTTPage = new CloneTrumpfLTTPage(ECmd.ClonePage.X())
                {
                    Owner = mask
                };
                if (cloneTrumpfLTTPage.ShowDialog() == true)
                {
                    LTTData data = Settings.LaserDBData.Clone(cloneTrumpfLTTPage.TechData, 
                                                              cloneTrumpfLTTPage.LDMId,
                                                              cloneTrumpfLTTPage.Material,
                                                              cloneTrumpfLTTPage.Thickness,
                                                              cloneTrumpfLTTPage.Lens,
                                                              cloneTrumpfLTTPage.NozzleType,
                                                              Copy(trumpfLaserDB));
                    mTrumpfLaserDBData.LTTDatum.Add(data);
                    mTrumpfLaserDBData.OriginalLTTDatum.Add(data);
                    // The view is rebuilt without reloading, so the combo lists the new name. The
                    // clone is then recorded as modified so Done asks to save.
                    mLaserDBPanel.Children.Clear();
                    SetLaserDBContent("", false);
                    mLaserDBViewSettings.ModifiedLTTDatum.Add(data);
                    mTechData.SelectedIndex = mTrumpfLaserDBData.LTTDatum.IndexOf(data);
                }

                Activate();
                mask.Close();
                break;
            }
            case ECmd.DeletePage:
            {
                // The toolbar offers DeletePage only when there is more than one LTT.
                if (trumpfLaserDB == null)
                    break;
                if (!PromptBox.AskYesNo(EMsg.ConfirmDelete.X(), false))
                    break;

                // The same object is removed from both lists. It is added to ModifiedLTTDatum so
                // Done sees a change. Reselecting idx then picks the entry that followed it.
                mTrumpfLaserDBData.LTTDatum.Remove(trumpfLaserDB);
                mTrumpfLaserDBData.OriginalLTTDatum.Remove(trumpfLaserDB);
                mLaserDBViewSettings.ModifiedLTTDatum.Add(trumpfLaserDB);
                mLaserDBPanel.Children.Clear();
                SetLaserDBContent("", false);
                Log.Info(Log.EModule.LaserDB, "Deleted page : " + trumpfLaserDB.Name);
                mTechData.SelectedIndex = idx;
                break;
            }
            case ECmd.Import:
            {
                // AUTHENTICATION BEFORE IMPORT
                var auth = new AuthenticationDlg(ETxt.ImportAuthentication.X())
                {
                    Owner = this
                };
                // Cancelling the authentication leaves the method. Only the expected password
                // continues; any other non-empty entry shows the wrong-password alert.
                if (auth.ShowDialog() != true) return;
                string pwd = auth.Password;
                if (string.IsNullOrWhiteSpace(pwd))
                {
                    PromptBox.Alert(ETxt.ImportPwd.X(), null, false, PromptBox.EType.Info);
                    break;
                }

                if (pwd == "<admin-password>")
                {
                    Mask mask = new Mask();
                    mask.Show();

                    // Only one .xml or .lttbin file can be chosen, starting in the LDM folder
                    // under ProgramDataPath.
                    FileOpenDlg dlg = new FileOpenDlg(CUILib.EMsg.OpenFile.X(), Path.Combine(Lib.ProgramDataPath, "LDM"), "*.xml;*.lttbin") { MultiSelect = false };
                    if (dlg.ShowDialog() != true || !dlg.SelectedFiles.Any())
                    {
                        Activate();
                        mask.Close();
                        break;
                    }
                
                    string fName = dlg.SelectedFiles.First();
                    Toast.Show(EMsg.Importing.X());
                    // re with iRestoreDefaults false reloads mTrumpfLaserDBData from the chosen
                    // file, with the import flag set. The result is then saved and exported.
                    re(fName, false, true);
                    mTrumpfLaserDBData.Save();
                    Settings.ExportTrumpfLTT();
                    Toast.Kill();
                    Activate();
                    mask.Close();
                    // The success alert and log entry are skipped when the window did not become
                    // active again.
                    if (!IsActive)
                        break;
                    PromptBox.Alert(EMsg.FileImported.X(Path.GetFileName(fName)), this, false, PromptBox.EType.Info);
                    Log.Info(Log.EModule.LaserDB, "Imported file : " + fName);
                }
                else
                {
                    PromptBox.Alert(ETxt.ImportWrongPwd.X());
                }

                break;
            }
            // Copies the files directly inside the LDM folder into a new LDM folder under the
            // chosen folder. Subfolders are not copied.
            case ECmd.Export:
            {
                // AUTHENTICATION BEFORE EXPORT
                var auth = new AuthenticationDlg(ETxt.ExportAuthentication.X())
                {
                    Owner = this
                };
                if (auth.ShowDialog() != true) return;
                string pwd = auth.Password;
                if (string.IsNullOrWhiteSpace(pwd))
                {
                    PromptBox.Alert(ETxt.ImportPwd.X(), null, false, PromptBox.EType.Info);
                    break;
                }

                if (pwd == "<admin-password>")
                {
                    Mask mask = new Mask();
                    mask.Show();
                    var sourcePath = Path.Combine(Lib.ProgramDataPath, "LDM");
                    FileOpenDlg dlg = new FileOpenDlg(CUILib.EMsg.ChooseExportFolder.X(), sourcePath, "", true);
                    if (dlg.ShowDialog() != true)
                    {
                        Activate();
                        mask.Close();
                        break;
                    }

                    DirectoryInfo sourceInfo = new DirectoryInfo(sourcePath);
                    var destPath = dlg.SelectedFolder + @"\LDM";
                    // Nothing is copied if the destination is the source itself or an LDM folder
                    // already exists there, so existing files are never overwritten.
                    if (destPath == sourcePath || Directory.Exists(destPath))
                    {
                        Activate();
                        mask.Close();
                        break;
                    }

                    Directory.CreateDirectory(destPath);
                    foreach (var f in sourceInfo.GetFiles())
                    {
                        var file = Path.Combine(destPath, f.Name);
                        f.CopyTo(file);
                        Log.Info(Log.EModule.LaserDB, "Exported file: " + file);
                    }

                    Activate();
                    mask.Close();
                    PromptBox.Alert(EMsg.LaserDBExported.X(destPath), null, false, PromptBox.EType.Success);
                }
                else
                {
                    PromptBox.Alert(ETxt.ImportWrongPwd.X());
                }

                break;
            }
            // Merges a chosen file into the data. The file is saved as the Trumpf defaults and
            // reloaded into Settings.TrumpfDefaultDBData. Each LTT whose LDMId is missing is
            // added: a copy goes to the working list and the same object goes to both
            // DefaultDBData lists. Existing LTTs are left as they are. Both databases are saved,
            // and the view is rebuilt from memory without reloading. Any exception is shown as an
            // alert.
            case ECmd.UpdateDB:
            {
                try
                {
                    FileOpenDlg dlg = new FileOpenDlg(CUILib.EMsg.OpenFile.X(), Path.Combine(Lib.ProgramDataPath, "LDM"), "*.xml;*.lttbin") { MultiSelect = false };
                    if (dlg.ShowDialog() != true || !dlg.SelectedFiles.Any())
                        break;
                    string fName = dlg.SelectedFiles.First();

                    Toast.Show(EMsg.UpdatingLTT.X());

                    // Update the latest modified LTT data
                    UpdateLTT();

                    TrumpfLaserDBData updateDB = new TrumpfLaserDBData(fName, true, false);
                    updateDB.Save(TrumpfLaserDBData.SaveLocation.TrumpfDefaults);
                    Settings.TrumpfDefaultDBData = new TrumpfLaserDBData(Lib.LTTTrumpfDefaultsDataPath);

                    // Do not touch existing LTT data. Add only if not there
                    foreach (var lttData in updateDB.LTTDatum)
                    {
                        var data = mTrumpfLaserDBData.LTTDatum.FirstOrDefault(x => x.General.LDMId == lttData.General.LDMId);
                        if (data == null)
                            mTrumpfLaserDBData.LTTDatum.Add(Copy(lttData));

                        var data1 = Settings.DefaultDBData.LTTDatum.FirstOrDefault(x => x.General.LDMId == lttData.General.LDMId);
                        if (data1 != null) continue;
                        Settings.DefaultDBData.LTTDatum.Add(lttData);
                        Settings.DefaultDBData.OriginalLTTDatum.Add(lttData);
                    }

                    // Makes the originals match the merged working list before saving.
                    UpdateOriginalLTT();

                    mTrumpfLaserDBData.Save();
                    Settings.DefaultDBData.Save(TrumpfLaserDBData.SaveLocation.Defaults);
                    Settings.LaserDBData = mTrumpfLaserDBData;

                    Settings.ExportTrumpfLTT();

                    re("", true, true);
                    PromptBox.Alert(EMsg.LaserDBUpdated.X(), null, false, PromptBox.EType.Success);
                }
                catch (Exception ex)
                {
                    PromptBox.Alert(ex.Message);
                }

                Toast.Kill();
                break;
            }
            case ECmd.WriteFields:
            {
                // On the DCA tab the first DCA page is written. Otherwise the selected LTT is
                // written.
                if (mMainTab.SelectedIndex == 1)
                    Extensions.WritePfields(mDCAdb.LaserDBBook.Pages.First(), this, true);
                else
                    Extensions.WritePfields(trumpfLaserDB, this, true);

                break;
            }
            case ECmd.TestPFields:
            {
                Extensions.TestPfields(trumpfLaserDB);
                break;
            }
            // The dialog picks the source, Vulcan (DefaultDBData) or Trumpf (TrumpfDefaultDBData),
            // and the scope, the current LTT or all LTTs. For the current LTT, the default with
            // the same name is copied over both list entries. If no default has that name, an
            // alert is shown and nothing changes. miDefaultRecompute is true during the rebuild so
            // the new editor is built in that mode. miRestoreDefaults makes Done prompt to save.
            case ECmd.RestoreDefaults:
            {
                // AUTHENTICATION BEFORE RESTORING DEFAULTS
                var auth = new AuthenticationDlg(ETxt.RestoreAuthentication.X())
                {
                    Owner = this
                };
                if (auth.ShowDialog() != true) break;
                string pwd = auth.Password;
                if (string.IsNullOrWhiteSpace(pwd))
                {
                    PromptBox.Alert(ETxt.SavePwd.X(), null, false, PromptBox.EType.Info);
                    break;
                }

                if (pwd == "<admin-password>")
                {
                    Mask mask = new Mask();
                    mask.Show();
                    RestoreOrSaveDefaultsWnd dlg = new RestoreOrSaveDefaultsWnd(ETxt.Restore.X(), true)
                    {
                        Owner = mask
                    };

                    if (dlg.ShowDialog() == true)
                    {
                        bool isVulcan = dlg.DefaultMode == EDefaultsMode.Vulcan;
                        TrumpfLaserDBData laserTableDb = isVulcan ? Settings.DefaultDBData : Settings.TrumpfDefaultDBData;

                        // Defaults are matched by name, not by LDMId.
                        LTTData selDB = laserTableDb.LTTDatum.FirstOrDefault(x => x.Name == mTechData.SelectedItem.ToString());
                        miDefaultRecompute = true;
                        bool iIsCurrent = dlg.SelectionMode == ELTTSelectionMode.CurrentLTT;
                        if (iIsCurrent && selDB == null)
                        {
                            PromptBox.Alert(EMsg.ErrorRestoringDefaults.X(), null, false, PromptBox.EType.Info);
                            miDefaultRecompute = false;
                            Activate();
                            mask.Close();
                            break;
                        }

                        if (isVulcan)
                        {
                            if (iIsCurrent)
                                RestoreCurrentLTT(idx, Copy(selDB));
                            else
                                RestoreAllLTTs(Settings.DefaultDBData);
                        }
                        else
                        {
                            if (iIsCurrent)
                                RestoreCurrentLTT(idx, Copy(selDB));
                            else
                                RestoreAllLTTs(Settings.TrumpfDefaultDBData);
                        }

                        // iRestoreDefaults true keeps the in-memory data and only rebuilds the
                        // view and ramp-cycle control.
                        re("", true);

                        miRestoreDefaults = true;
                        miDefaultRecompute = false;
                        mTechData.SelectedIndex = idx;
                    }

                    Activate();
                    mask.Close();
                }
                else
                    PromptBox.Alert(ETxt.SaveWrongPwd.X());

                break;
            }
            // For the current LTT, a copy of it replaces the same-named entry in
            // DefaultDBData.OriginalLTTDatum. If there is no such entry, the copy is appended
            // after the user confirms. For all LTTs, the originals, rule data and ramp cycles are
            // replaced by copies from the working database. The defaults are then saved to their
            // own location. This clears miRestoreDefaults, so Done prompts only for editor
            // changes.
            case ECmd.SaveAsDefaults:
            {
                // AUTHENTICATION BEFORE SAVING AS DEFAULTS
                var auth = new AuthenticationDlg(ETxt.SaveAuthentication.X())
                {
                    Owner = this
                };
                if (auth.ShowDialog() != true) break;
                string pwd = auth.Password;
                if (string.IsNullOrWhiteSpace(pwd))
                {
                    PromptBox.Alert(ETxt.SavePwd.X(), null, false, PromptBox.EType.Info);
                    break;
                }

                if (pwd == "<admin-password>")
                {
                    Mask mask = new Mask();
                    mask.Show();
                    RestoreOrSaveDefaultsWnd dlg = new RestoreOrSaveDefaultsWnd(ETxt.Save.X(), false)
                    {
                        Owner = mask
                    };

                    if (dlg.ShowDialog() == true)
                    {
                        // tpIdx is -1 when no default has the selected name. That case is handled
                        // by the add prompt below.
                        int tpIdx = Settings.DefaultDBData.LTTDatum.IndexOf(a => a.Name == mTechData.SelectedItem.ToString());
                        miDefaultRecompute = true;
                        bool iIsCurrent = dlg.SelectionMode == ELTTSelectionMode.CurrentLTT;
                        bool iIsAdd = false;
                        if (iIsCurrent && tpIdx == -1)
                        {
                            if (PromptBox.AskYesNo(EMsg.ErrorOnSaveDefaults.X(), true))
                                iIsAdd = true;
                            else
                            {
                                miDefaultRecompute = false;
                                Activate();
                                mask.Close();
                                break;
                            }
                        }

                        if (iIsCurrent)
                        {
                            if (iIsAdd)
                                Settings.DefaultDBData.OriginalLTTDatum.Add(Copy(trumpfLaserDB));
                            else
                                Settings.DefaultDBData.OriginalLTTDatum[tpIdx] = Copy(trumpfLaserDB);
                        }
                        else
                        {
                            Settings.DefaultDBData.OriginalLTTDatum.Clear();
                            // The copies come from OriginalLTTDatum, so LTTs hidden from the combo
                            // by FilterLTTs are saved as defaults too.
                            Settings.DefaultDBData.OriginalLTTDatum.AddRange(mTrumpfLaserDBData.OriginalLTTDatum.Select(Copy));
                            Settings.DefaultDBData.RuleDatum = mTrumpfLaserDBData.RuleDatum.Select(Copy).ToList();
                            Settings.DefaultDBData.RampCycleDatum = mTrumpfLaserDBData.RampCycleDatum.Select(Copy).ToList();
                        }

                        Settings.DefaultDBData.Save(TrumpfLaserDBData.SaveLocation.Defaults);

                        re("", true);
                        miRestoreDefaults = false;
                        miDefaultRecompute = false;
                        mTechData.SelectedIndex = idx;

                    }

                    Activate();
                    mask.Close();

                }
                else
                {
                    PromptBox.Alert(ETxt.SaveWrongPwd.X());
                }

                break;
            }
            case ECmd.DisplayDefaults:
                // Only toggles the editor's flag. The toolbar shows it as the "~" radio entry.
                mLaserDBViewSettings.DisplayDefaults = !mLaserDBViewSettings.DisplayDefaults;
                break;
            case ECmd.Done:
            {
                if (NumericKeyboard.IsKeyboardVisible)
                    NumericKeyboard.It.Hide();
                
                // Changes are counted only from the editor's modified list or a restore of
                // defaults. DCA edits are asked about on their own below.
                bool iIsChnages = mLaserDBViewSettings.ModifiedLTTDatum.Count > 0 || miRestoreDefaults;
                if (iIsChnages)
                {
                    if (PromptBox.AskYesNo(EMsg.ConfirmSaveChanges.X(), false))
                    {
                        Toast.Show(EMsg.SaveChanges.X());
                        // The working list is refreshed from OriginalLTTDatum before the save. The
                        // tables are then reloaded from what was saved, so their pierce and STAMM
                        // values are rebuilt.
                        UpdateLTT();
                        mTrumpfLaserDBData.Save();
                        UpdateOriginalLTT();

                        // Settings.LaserDBData is reloaded from the file that was just written.
                        Settings.LaserDBData = new TrumpfLaserDBData(Lib.LTTDataPath, true, false);
                        Settings.ExportTrumpfLTT();
                        Toast.Kill();
                        Log.Info(Log.EModule.LaserDB, "Saved to file : " + Lib.LTTDataPath);
                    }
                    else
                    {
                        Toast.Show(EMsg.RevertingChanges.X());

                        // mTrumpfLaserDBData started as the same object as Settings.LaserDBData,
                        // so reloading from Lib.LTTDataPath drops the unsaved in-memory edits.
                        Settings.LaserDBData = new TrumpfLaserDBData(Lib.LTTDataPath, true, false);
                        Settings.ExportTrumpfLTT();
                        Toast.Kill();
                        Log.Info(Log.EModule.LaserDB, "Changes are reverted.");
                    }
                }

                if (miDCAModified && PromptBox.AskYesNo(EMsg.ConfirmSaveChanges.X(), false))
                {
                    // Page Ids are renumbered from 1 before saving. With three pages the Ids
                    // become 1, 2 and 3, whatever they were before.
                    for (var i = 0; i < mDCAdb.LaserDBBook.Pages.Count; i++)
                        mDCAdb.LaserDBBook.Pages[i].Id = i + 1;
                    mDCAdb.Save(false);
                }

                Close();
                break;
            }
        }
    }

    // A copy of an LTT, or of one of its sections, whose sections are objects of its own, so the
    // live tables and the defaults never share what the settings view edits.
    private static T Copy<T>(T src)
    {
        // The runtime type needs a public parameterless constructor, and a null src throws at
        // GetType. Only writable properties are copied, so read-only ones keep the constructor's
        // values.
        var copy = (T)Activator.CreateInstance(src.GetType());
        foreach (var pi in src.GetType().GetProperties().Where(a => a.CanWrite))
        {
            var val = pi.GetValue(src);
            // A property declared as a class type in namespace Vulcan gets its own recursive copy.
            // Other values, such as strings or a List<> whose type is in
            // System.Collections.Generic, are assigned as the same reference. Namespaces below
            // Vulcan do not match nameof(Vulcan).
            pi.SetValue(copy, val != null && pi.PropertyType.IsClass && pi.PropertyType.Namespace == nameof(Vulcan) ? Copy(val) : val);
        }
        return copy;
    }

    /// <summary>
    /// Shared styling for the main tab control and the DCA tab control. Callers override Margin
    /// afterwards.
    /// </summary>
    private TabControl MakeTabControl()
    {
        return new TabControl
        {
            Background = UILib.MacSettingsInnerBgrd,
            BorderThickness = new Thickness(1),
            BorderBrush = UILib.Level2Bgrd,
            Foreground = UILib.MacSettingsInnerTxt,
            Margin = new Thickness(-3, 0, -3, -3),
            HorizontalAlignment = HorizontalAlignment.Stretch,
            VerticalAlignment = VerticalAlignment.Stretch
        };
    }

    /// <summary>
    /// SelectionChanged is a bubbling routed event, so this also runs when the combo or the DCA
    /// tabs change selection, and the toolbar is rebuilt each time. A SimMachine counts as AUX:
    /// WriteFields and TestPFields become _unused_ entries. The "~" prefix marks DisplayDefaults as
    /// a toggle whose state is restored below.
    /// </summary>
    private void OnMainTabSelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        var iIsAUX = Settings.Machine is SimMachine;
        var iIsRampCycle = mMainTab.SelectedIndex == 2;
        var iIsDCA = mMainTab.SelectedIndex == 1;

        mToolbar.Cmds = iIsDCA
            ? [iIsAUX ? ECmd._unused_.ToS() : ECmd.WriteFields.ToS(), ECmd.Done.ToS()]
            : iIsRampCycle
                ? [ECmd.Done.ToS()]
                :
                [
                    ECmd.ClonePage.ToS(),
                    mTrumpfLaserDBData.LTTDatum.Count > 1 ? ECmd.DeletePage.ToS() : ECmd._unused_.ToS(),
                    ECmd.Import.ToS(), ECmd.Export.ToS(), ECmd.UpdateDB.ToS(),
                    iIsAUX ? ECmd._unused_.ToS() : ECmd.WriteFields.ToS(),
                    Experimental.IsTestMode && !iIsAUX ? ECmd.TestPFields.ToS() : ECmd._unused_.ToS(),
                    "~" + ECmd.DisplayDefaults.ToS(), ECmd.RestoreDefaults.ToS(), ECmd.SaveAsDefaults.ToS(), ECmd.Done.ToS()
                ];

        if (mLaserDBViewSettings.DisplayDefaults)
            mToolbar.SelectedRadioBtnIndex = ECmd.DisplayDefaults.ToS();

        // On the laser tab, the ramp cycles are taken back from Settings.LaserDBData, which
        // RampCycleCtrl reads.
        if (!iIsRampCycle && !iIsDCA)
            mTrumpfLaserDBData.RampCycleDatum = Settings.LaserDBData.RampCycleDatum;
    }

    /// <summary>
    /// Fills the four labels and sets Settings.MaxLaserPower from the selected LTT. It then
    /// replaces the editor with a new one, unhooks the old editor, and carries over its
    /// ModifiedLTTDatum and DisplayDefaults so that switching LTTs does not lose the record of
    /// changes.
    /// </summary>
    private void OnTechDataSelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        if (mTechData.SelectedIndex == -1) return;

        var trumpfLaserDB = mTrumpfLaserDBData.LTTDatum[mTechData.SelectedIndex];
        Settings.MaxLaserPower = trumpfLaserDB.General.LaserPower;
        mMaterial.Text = trumpfLaserDB.General.Material;
        mThickness.Text = trumpfLaserDB.General.Thickness + " mm";
        mLens.Text = trumpfLaserDB.General.Lens.ToString();
        mNozzleType.Text = trumpfLaserDB.CuttingHeadData.NozzleType.ToString().X();

        var iTmpStr = new List<LTTData>();
        if (mLaserDBViewSettings != null)
        {
            iTmpStr.AddRange(mLaserDBViewSettings.ModifiedLTTDatum);
            mLaserDBViewSettings.UpdatePageInfo -= OnUpdatePageInfo;
        }

        miDisplayDefaults = false;
        if (mLaserDBViewSettings != null)
            miDisplayDefaults = mLaserDBViewSettings.DisplayDefaults;

        // mSelIdx is non-zero only when this runs from OnUpdatePageInfo case 5.
        mDBView.Child = mLaserDBViewSettings = new TrumpfLaserDBViewSettings(trumpfLaserDB, trumpfLaserDB.General.LDMId, miDefaultRecompute, mSelIdx);
        mLaserDBViewSettings.DisplayDefaults = miDisplayDefaults;
        mLaserDBViewSettings.UpdatePageInfo += OnUpdatePageInfo;

        if (iTmpStr.Count > 0)
        {
            mLaserDBViewSettings.ModifiedLTTDatum.AddRange(iTmpStr);
            iTmpStr.Clear();
        }
    }

    private void OnToolbarClick(int id)
    {
        // Each Cmds entry is split on '.', and the second part is parsed as an ECmd name. A "~"
        // prefix stays in the first part and does not affect the parse. Enum.Parse throws if the
        // name is not an ECmd member.
        var e = (ECmd)Enum.Parse(typeof(ECmd), mToolbar.Cmds[id].Split('.')[1]);
        ExecuteCmd(e);
    }

    /// <summary>
    /// Codes 1 to 4 update the info labels from the editor. Code 5 rebuilds the editor at the row
    /// given in Item2. Setting the same SelectedIndex again raises no event, so the index is set to
    /// -1 first, then restored while mSelIdx holds the row. mSelIdx is then reset to 0. A
    /// non-numeric Item2 makes Convert.ToInt32 throw.
    /// </summary>
    private void OnUpdatePageInfo(Tuple<int, string> s)
    {
        switch (s.Item1)
        {
            case 1:
                mMaterial.Text = s.Item2;
                break;
            case 2:
                mThickness.Text = s.Item2 + " mm";
                break;
            case 3:
                mLens.Text = s.Item2;
                break;
            case 4:
                mNozzleType.Text = s.Item2;
                break;
            case 5:
                var idx = mTechData.SelectedIndex;
                mTechData.SelectedIndex = -1;
                mSelIdx = Convert.ToInt32(s.Item2);
                mTechData.SelectedIndex = idx;
                mSelIdx = 0;
                break;
        }
    }

    /// <summary>
    /// With iRecompute true the data is reloaded from fileName. Otherwise the current object is
    /// reused. The window closes when there are no LTTs or no ramp cycles. FilterLTTs runs before
    /// the names are read, so the combo and LTTDatum indices stay aligned.
    /// </summary>
    private void SetLaserDBContent(string fileName, bool iRecompute = true, bool iImportOrUpdate = false)
    {
        if (iRecompute)
            mTrumpfLaserDBData = new TrumpfLaserDBData(fileName, true, iImportOrUpdate);

        if (mTrumpfLaserDBData.LTTDatum.Count == 0 ||
            mTrumpfLaserDBData.RampCycleDatum.Count == 0)
        {
            Close();
            return;
        }

        mTrumpfLaserDBData.FilterLTTs();

        var names = mTrumpfLaserDBData.LTTDatum.Select(x => x.Name).ToList();

        var infoGrid = DrawPageInfo(names);
        mLaserDBPanel.Children.Add(infoGrid);
        DockPanel.SetDock(infoGrid, Dock.Top);

        mDBView = new System.Windows.Controls.Border
        {
            BorderThickness = new Thickness(0, 0, 0, 2),
            BorderBrush = UILib.MacSettingsOuterBgrd
        };

        // mDBView is created before this selection because the selection handler writes its Child.
        // It is added to the panel after the info grid, so as the last DockPanel child it fills
        // the remaining space.
        var idx = mTrumpfLaserDBData.LTTDatum.IndexOf(x => x.General.LDMId == mPageId);
        mTechData.SelectedIndex = idx == -1 ? 0 : idx;
        mLaserDBPanel.Children.Add(mDBView);
    }

    /// <summary>
    /// The toolbar is added and docked right before the tab control, so the tabs take the rest of
    /// the width. The selection handler is attached after all three tabs exist. The laser tab
    /// starts from Settings.LaserDBData without a reload.
    /// </summary>
    private void SetContent()
    {
        var mainPanel = new DockPanel
        {
            Width = Settings.ScreenSize.Width,
            Height = Settings.ScreenSize.Height,
            Background = UILib.MacInfoTabBgrd
        };

        Content = mainPanel;

        mToolbar = new VerticalToolbar
        {
            HorizontalAlignment = HorizontalAlignment.Right,
            Width = 70,
            Margin = new Thickness(8),
            VerticalAlignment = VerticalAlignment.Bottom
        };
        mToolbar.Click += OnToolbarClick;
        mainPanel.Children.Add(mToolbar);
        DockPanel.SetDock(mToolbar, Dock.Right);

        mMainTab = MakeTabControl();
        mMainTab.Margin = new Thickness(10, 10, 0, 10);
        mainPanel.Children.Add(mMainTab);

        var tab = new TabItem
        {
            Header = EMsg.LaserDatabase.X(),
            Width = 150
        };
        mMainTab.Items.Add(tab);

        var dcaTab = new TabItem
        {
            Header = EMsg.DCAPage.X(),
        };
        mMainTab.Items.Add(dcaTab);
        dcaTab.Content = mDCATab = MakeTabControl();
        mDCATab.Margin = new Thickness(-3, -5, -3, -3);
        DrawPage();

        mRampCycles = new TabItem
        {
            Header = EMsg.RampCycles.X(),
            Width = 150
        };
        mMainTab.Items.Add(mRampCycles);

        mMainTab.SelectionChanged += OnMainTabSelectionChanged;

        mLaserDBPanel = new DockPanel();
        tab.Content = mLaserDBPanel;

        mTrumpfLaserDBData = Settings.LaserDBData;
        SetLaserDBContent(Lib.LTTDataPath, false, false);


        mRampCycles.Content = new RampCycleCtrl();
    }

    /// <summary>
    /// Clears the laser tab and rebuilds it. A true iRestoreDefaults keeps the in-memory data, and
    /// a false value reloads from fName. The result is then published as Settings.LaserDBData.
    /// </summary>
    private void re(string fName = "", bool iRestoreDefaults = false, bool iImportOrUpdate = false)
    {
        mLaserDBPanel.Children.Clear();
        SetLaserDBContent(fName, !iRestoreDefaults, iImportOrUpdate);
        // The ramp cycle control is recreated so it reflects the reloaded data, which it reads
        // from Settings.
        Settings.LaserDBData = mTrumpfLaserDBData;
        mRampCycles.Content = new RampCycleCtrl();
    }

    #endregion

    #region Enums

    /// <summary>
    /// Returned by RestoreOrSaveDefaultsWnd.DefaultMode. Vulcan selects Settings.DefaultDBData, and
    /// Trumpf selects Settings.TrumpfDefaultDBData.
    /// </summary>
    public enum EDefaultsMode
    {
        Vulcan,
        Trumpf,
    }

    /// <summary>
    /// Selects the scope of a restore or save of defaults: the selected LTT only, or every LTT.
    /// </summary>
    public enum ELTTSelectionMode
    {
        CurrentLTT,
        AllLTTs,
    }

    #endregion
}

/*
 * Builds a modal picker window in code: a caption, a command toolbar on the right, a status line,
 * a folder tree and a file list, and the caller reads SelectedFiles or SelectedFolder once
 * DialogResult is set. The tree drives the list, so each folder change lists that folder's files
 * matching the filter patterns. The Search button runs a FileSearch over the folder and its
 * subfolders and, when it completes, replaces the list with full paths. Toolbar clicks arrive as
 * indexes into mCmds, and folder mode hides the list and drops Search.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace CUILib
{
    /// <summary>
    /// Picks files (filter "*.a;*.b") or, in folder mode, a folder: a folder tree of all drives,
    /// the matching files of the selected folder, and a toolbar to search the folder and its
    /// subfolders, cancel, or take the selection.
    /// </summary>
    public class FileOpenDlg : Window
    {
        bool miFolderMode;
        bool mSearching;
        /// <summary>
        /// Patterns such as "*.a", used as Directory.GetFiles patterns and handed to FileSearch,
        /// which compares each exactly with "*" plus the lowercased extension.
        /// </summary>
        string[] mExts;
        ECmd[] mCmds;
        Label mCaption;
        CtlDirectoryView mTree;
        ListBox mList;
        TextBlock mStatus;
        VerticalToolbar mToolbar;
        /// <summary>
        /// Created on the first search and reused; it is stopped when the window closes.
        /// </summary>
        FileSearch mSearch;

        public FileOpenDlg(string title, string folder, string filter, bool iFolderMode = false)
        {
            Style = ResUtils.GetResource("VulcanDialog") as Style;
            Owner = Settings.WindowOwner;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
            Topmost = true;
            SizeToContent = SizeToContent.WidthAndHeight;
            Background = UILib.DlgBgrdBrush;
            Foreground = UILib.MacSettingsOuterTxt;
            FontFamily = UILib.BigFont;
            FontSize = ResUtils.PointsToPixels(16);
            miFolderMode = iFolderMode;
            mExts = filter.Split(';', StringSplitOptions.RemoveEmptyEntries);
            // Toolbar slots map by index to these commands.
            mCmds = iFolderMode ? [ECmd.Cancel, ECmd.Transfer] : [ECmd.Search, ECmd.Cancel, ECmd.Transfer];

            // DockPanel gives edges to children in the order they are added, so the caption spans
            // the full width and mList, added last without a dock, fills what is left.
            var dp = new DockPanel { Margin = new Thickness(10) };
            Content = dp;

            mCaption = new Label { Content = title, Style = ResUtils.GetResource("DlgCaptionLabel") as Style };
            dp.Children.Add(mCaption);
            DockPanel.SetDock(mCaption, Dock.Top);

            mToolbar = new VerticalToolbar { Cmds = mCmds.Select(a => a.ToS()).ToArray(), Width = 80, Margin = new Thickness(10, 0, 0, 0) };
            mToolbar.Click += OnToolBarClicked;
            dp.Children.Add(mToolbar);
            DockPanel.SetDock(mToolbar, Dock.Right);

            mStatus = new TextBlock { Margin = new Thickness(0, 8, 0, 0) };
            dp.Children.Add(mStatus);
            DockPanel.SetDock(mStatus, Dock.Bottom);

            mTree = new CtlDirectoryView(false) { Width = 400, Height = 400 };
            // Assigned before the handler below is attached, so no Fill can run while mList is
            // still null.
            mTree.SelectedPath = folder;
            // A folder change also replaces any search results with the new folder's files, shown
            // by name only.
            mTree.FolderSelectionChanged += () => Fill(GetFiles(), false);
            dp.Children.Add(mTree);
            DockPanel.SetDock(mTree, Dock.Left);

            mList = new ListBox { Width = 400, Height = 400, Margin = new Thickness(10, 0, 0, 0), Visibility = iFolderMode ? Visibility.Collapsed : Visibility.Visible };
            dp.Children.Add(mList);
            Fill(GetFiles(), false);

            // Stopping the worker keeps it from raising SearchCompleted and invoking
            // OnSearchCompleted after the window has closed.
            Closed += (s, e) => mSearch?.StopSearch();
        }

        public bool MultiSelect
        {
            // Extended selection also counts as multiple.
            get => mList.SelectionMode != SelectionMode.Single;
            set => mList.SelectionMode = value ? SelectionMode.Multiple : SelectionMode.Single;
        }

        /// <summary>
        /// Full paths of the picked files; empty in folder mode.
        /// </summary>
        public IEnumerable<string> SelectedFiles => mList.SelectedItems.OfType<ListBoxItem>().Select(a => (string)a.Tag);

        public string SelectedFolder => mTree.SelectedPath;

        void Fill(IEnumerable<string> files, bool iFullName)
        {
            mList.Items.Clear();
            // Tag always holds the full path that SelectedFiles returns, and only the shown text
            // switches between the name and the full path.
            foreach (string file in files.OrderBy(a => a, AltelorOrder.It))
                mList.Items.Add(new ListBoxItem { Content = iFullName ? file : Path.GetFileName(file), Tag = file });
        }

        IEnumerable<string> GetFiles()
        {
            if (miFolderMode) return [];
            // ToList runs the enumeration inside the try, so a missing or unreadable folder gives
            // an empty list instead of throwing later.
            try { return mExts.SelectMany(x => Directory.GetFiles(mTree.SelectedPath, x)).ToList(); }
            catch (Exception) { return []; }
        }

        void OnToolBarClicked(int nIdx)
        {
            // In folder mode index 0 is Cancel, because Search has no button there.
            switch (mCmds[nIdx])
            {
                case ECmd.Search:
                    // The same button starts and stops the search.
                    mSearching = !mSearching;
                    mToolbar.UpdateCmd(ECmd.Search.ToS(), (mSearching ? ECmd.StopSearch : ECmd.Search).ToS());
                    if (!mSearching)
                    {
                        // Non-null here, because mSearching only becomes true after mSearch has
                        // been created below.
                        mSearch.StopSearch();
                        mStatus.Text = EMsg.StopSearch.X();
                        break;
                    }
                    if (mSearch == null)
                    {
                        mSearch = new FileSearch(mExts);
                        // FileSearch raises this on its worker thread, so Dispatcher.Invoke runs
                        // the handler on the UI thread.
                        mSearch.SearchCompleted += () => Dispatcher.Invoke(OnSearchCompleted);
                    }
                    mStatus.Text = EMsg.Searching.X();
                    // Empty text matches every file with a listed extension, and StartSearch
                    // cancels any search still running.
                    mSearch.StartSearch(mTree.SelectedPath, "");
                    break;
                case ECmd.Cancel:
                    DialogResult = false;
                    break;
                case ECmd.Transfer:
                    if (!miFolderMode && !SelectedFiles.Any())
                    {
                        Toast.Error(EMsg.NoFilesSelected.X());
                        // Returns without setting DialogResult, so the window stays open.
                        return;
                    }
                    DialogResult = true;
                    break;
            }
        }

        void OnSearchCompleted()
        {
            // Puts the toggle back to its idle state and shows full paths, because results come
            // from many subfolders.
            mSearching = false;
            mToolbar.UpdateCmd(ECmd.Search.ToS(), ECmd.Search.ToS());
            mCaption.Content = EMsg.ImportSearchResults.X();
            Fill(mSearch.Files, true);
            mStatus.Text = mSearch.Files.Count == 0 ? EMsg.NoFilesFound.X() : EMsg.FoldersFilesFound.X(mSearch.Folders, mSearch.Files.Count);
        }
    }
}

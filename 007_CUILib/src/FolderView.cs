/*
 * Shows program files as a paged grid of cards, each with a name, job figures, file details and an
 * optional thumbnail, and runs file actions on the selected cards. mFiles holds the full ordered
 * list, taken from the program source or from search results. mShownFiles is a contiguous slice of
 * it, at most Rows*Columns long. Scroll shifts that slice one row at a time, and Refill rebuilds
 * every card from it. Selection lives in SelectedFile, plus mSelectedFiles in multiple-selection
 * mode. A background FileSearch swaps in its results on the UI thread, and settings changes either
 * re-measure cells or reload the list.
 */
using CAMLib;
using PelbeRex;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace CUILib;

public sealed class FolderView : FolderViewPanel, IFolderView
{
    /// <summary>
    /// Passed on to UILib.DoImport so the import knows which kind of view it serves.
    /// </summary>
    bool mDXFView;
    /// <summary>
    /// Created on the first StartSearch. While search results are shown, Delete and DoClone keep
    /// its Files list in step with the disk.
    /// </summary>
    FileSearch mSearch;
    /// <summary>
    /// True from StartSearch until completion or StopSearch. While it is true, Refill always
    /// retakes the first page of mFiles.
    /// </summary>
    bool mSearching;
    IProgramSrc mPgmSrc;

    /// <summary>
    /// The full ordered list. Scroll and the scroll checks locate the shown slice in it by IndexOf.
    /// </summary>
    List<string> mFiles = [];
    /// <summary>
    /// An empty list tells the next Refill to start again from the top of mFiles.
    /// </summary>
    List<string> mShownFiles = [];
    string mSearchText = "";
    bool mAllowMultipleSelection = false;

    public event Action<string> SearchCompleted;
    public event Action SelectionChanged;

    public string SearchStatus { get; set; } = string.Empty;

    /// <summary>
    /// Used only in multiple-selection mode. In single mode it stays empty, because it is cleared
    /// on switch-off and filled only while the mode is on.
    /// </summary>
    List<string> mSelectedFiles = new(1);
    /// <summary>
    /// Cell size used when thumbnails are off. The setter below replaces it, and the new size takes
    /// effect at the next thumbnail or orientation change.
    /// </summary>
    Tuple<int, int> mCellSizeWithoutThumbnails = Tuple.Create<int, int>(200, 100);

    /// <summary>
    /// Reset(false) loads the list and picks the first file without building cards; the cards are
    /// built when the control loads.
    /// </summary>
    public FolderView(bool iDXF)
    {
        MinItemWidth = Settings.ShowThumbnails ? CellSizeWithThumbnails.Item1 : mCellSizeWithoutThumbnails.Item1;
        MinItemHeight = Settings.ShowThumbnails ? CellSizeWithThumbnails.Item2 : mCellSizeWithoutThumbnails.Item2;

        CellGap = 1.5;
        CellBackground = UILib.FolderViewCellBgrd;
        Background = UILib.FolderViewBgrd;
        Margin = new Thickness(8);
        mDXFView = iDXF;
        mPgmSrc = Settings.PgmSrc;
        mPgmSrc.Init();
        Reset(false);
        Settings.PropertyChanged += OnSettingsPropertyChanged;
        // Clearing the slice makes Refill take the first page. IsCreateActive reloads the list
        // from the source for one load only and is then cleared.
        Loaded += (a, b) =>
        {
            mShownFiles = [];
            Refill(null, IsCreateActive);
            IsCreateActive = false;
        };
        Unloaded += (a, b) =>
        {
            mShownFiles = [];
        };
    }

    /// <summary>
    /// Turning the mode on seeds the list with the current single selection. Turning it off keeps
    /// the first multiply selected file, falling back to the first file in the list, and then
    /// clears the list. For example, a selection of {a, b} becomes a.
    /// </summary>
    public bool AllowMultipleSelection
    {
        get => mAllowMultipleSelection;
        set
        {
            if (value == mAllowMultipleSelection)
                return;
            mAllowMultipleSelection = value;
            if (mAllowMultipleSelection)
            {
                if (SelectedFile != null)
                    mSelectedFiles.Add(SelectedFile);
            }
            else
            {
                SelectedFile = mSelectedFiles.FirstOrDefault();
                if (SelectedFile == null)
                    SelectedFile = mFiles.FirstOrDefault();
                mSelectedFiles.Clear();
            }
            Refill();
        }
    }

    /// <summary>
    /// Portrait gives 200x250 cells and landscape 250x190.
    /// </summary>
    public Tuple<int, int> CellSizeWithThumbnails => Settings.IsPortraitMode ? Tuple.Create<int, int>(200, 250) : Tuple.Create<int, int>(250, 190);
    public Tuple<int, int> CellSizeWithoutThumbnails
    {
        set => mCellSizeWithoutThumbnails = value;
    }

    /// <summary>
    /// Search results count as shown whenever SearchStatus is non-empty. UpdateFileList sets the
    /// status and StopSearch clears it.
    /// </summary>
    internal bool IsSearchRes => !string.IsNullOrEmpty(SearchStatus);

    public Dictionary<string, Tuple<ImageSource, string>> ProgramData { get; set; }

    public string SelectedFile { get; set; }

    /// <summary>
    /// Yields nothing in single-selection mode, so DoClone and DoExport report no selection unless
    /// multiple selection is on.
    /// </summary>
    public IEnumerable<string> SelectedFiles
    {
        get
        {
            if (mAllowMultipleSelection)
                foreach (string file in mSelectedFiles)
                    yield return file;
        }
    }

    public bool IsCreateActive { get; set; }

    #region Geometry
    /// <summary>
    /// True when the last shown file is not the last file in mFiles. With nothing shown, it is true
    /// when the list exceeds one page; for example, a 3x4 grid holding 12 cells with 20 files gives
    /// true.
    /// </summary>
    internal bool CanScrollDown()
    {
        bool res = false;
        int iShown = mShownFiles.Count;
        int iFiles = mFiles.Count;
        if (iShown > 0 && iFiles > 0)
        {
            int lastIdx = mFiles.IndexOf(mShownFiles.Last());
            if (lastIdx < iFiles - 1)
                res = true;
        }
        else if (iShown == 0 && (Rows * Columns) < iFiles && iFiles > 0)
            res = true;
        return res;
    }

    /// <summary>
    /// False when nothing is shown or the first shown file is already mFiles[0].
    /// </summary>
    internal bool CanScrollUp()
    {
        bool res = false;
        if (mShownFiles.Count > 0 && mFiles.Count > 0)
        {
            int fstIdx = mFiles.IndexOf(mShownFiles.First());
            if (fstIdx > 0)
                res = true;
        }
        return res;
    }
    #endregion

    /// <summary>
    /// Asks once, listing names without extensions, then removes each file with its thumbnail and,
    /// for .fxlyt files, the .LST and .din files of the same title.
    /// </summary>
    internal void Delete()
    {
        if (string.IsNullOrEmpty(SelectedFile))
        {
            Toast.Error(EMsg.NoFilesSelected.X());
            return;
        }
        // SelectedFiles is empty in single selection, where the one selected file is deleted.
        List<string> files = mAllowMultipleSelection ? [.. SelectedFiles] : [SelectedFile];
        string msg = string.Format(EMsg.DeletePrompt.X(), string.Join(", ", files.Select(x => Path.GetFileNameWithoutExtension(x))));
        if (PromptBox.AskYesNo(msg) == false) return;
        foreach (var file in files)
        {
            // The cached size entry is dropped even for files that the next check skips.
            UILib.FilesInfo.RemoveAll(x => x.Item1 == file);
            int iOf = mFiles.IndexOf(file);
            // A file that is not in mFiles is left on disk.
            if (iOf == -1)
                continue;
            File.Delete(file);
            string ext = Path.GetExtension(file);
            bool dinAttached = ext == ".fxlyt";
            string fileTitle = Path.GetFileNameWithoutExtension(file);
            string pngPath = Settings.GetImagePath(file);
            if (File.Exists(pngPath))
                File.Delete(pngPath);
            if (dinAttached)
            {
                string din = Path.Combine(Lib.DINsPath, fileTitle);
                if (File.Exists(din + ".LST"))
                    File.Delete(din + ".LST");
                if (File.Exists(din + ".din"))
                    File.Delete(din + ".din");
            }
            Log.Info(Log.EModule.Program, "Deleted file: " + file);
            mFiles.RemoveAt(iOf);
            if (IsSearchRes)
                mSearch.Files.Remove(file);
        }
        // The view returns to the first page with nothing selected; SetSelectedFiles then empties
        // any multiple selection.
        mShownFiles = [];
        SelectedFile = null;
        SetSelectedFiles();
        Refill();
    }

    /// <summary>
    /// Copies each selected file under the name that GenerateNextFilename gives, then reloads the
    /// list.
    /// </summary>
    public void DoClone()
    {
        int cnt = SelectedFiles.Count();
        if (cnt == 0)
        {
            Toast.Error(EMsg.NoFilesSelected.X());
            return;
        }
        string msg = string.Format(EMsg.CloneFiles.X(), cnt);
        if (PromptBox.AskYesNo(msg) == false) return;

        foreach (string sFileName in SelectedFiles)
        {
            string newFile = ResUtils.GenerateNextFilename(sFileName);
            File.Copy(sFileName, newFile);
            if (IsSearchRes)
                mSearch.Files.Add(newFile);
        }
        // The reload from the source is overridden by the search list when search results are
        // shown, so the clones appear among the results.
        mFiles = GetProgramFilenames();
        mShownFiles = [];
        Refill(IsSearchRes ? mSearch.Files : null);
    }

    /// <summary>
    /// Returns the chosen folder, or null for no selection, a cancelled dialog, a declined
    /// overwrite or any copy failure.
    /// </summary>
    public string DoExport()
    {
        int iCount = SelectedFiles.Count();
        if (iCount == 0)
        {
            Log.Error(Log.EModule.Program, "Export error:" + EMsg.NoFilesSelected.X());
            Toast.Error(EMsg.NoFilesSelected.X());
            return null;
        }
        string msg;
        if (iCount == 1)
            msg = EMsg.ExportFile.X();
        else
            msg = string.Format(EMsg.ExportFiles.X(), iCount);
        FileOpenDlg dlg = new(msg, Settings.ExportFolder, "", true);
        if (dlg.ShowDialog() == false)
            return null;

        try
        {
            foreach (string file in SelectedFiles)
            {
                string destFile = Path.Combine(dlg.SelectedFolder, Path.GetFileName(file));
                if (file.ToUpper() == destFile.ToUpper()) //If selected file already exists in export folder. User inadvertenly chose export.
                    continue;       //Just carry on to the next in the selection list.

                if (File.Exists(destFile))
                {
                    bool overwrite = PromptBox.AskYesNo(EMsg.ExportFileExists.X(Path.GetFileName(file)));
                    // Declining one overwrite ends the whole export, and files copied before it
                    // stay copied.
                    if (overwrite == false)
                        return null;
                }
                // When file is a rooted path, Path.Combine returns it unchanged.
                File.Copy(Path.Combine(Settings.ProgramFolder, file), destFile, true);
            }
        }
        catch
        {
            string s = iCount == 1 ? EMsg.ExportErr.X() : EMsg.ExportErr2.X();
            Log.Error(Log.EModule.Program, "Export error:" + s);
            Toast.Error(s);
            return null;
        }
        // The log lists every selected file, including those skipped because they were already in
        // the folder.
        Log.Info(Log.EModule.Program, "Exported file(s): " + string.Join(",", SelectedFiles));
        return dlg.SelectedFolder;
    }

    /// <summary>
    /// Reloads the list from the source after the import and returns the first and third items of
    /// the import result.
    /// </summary>
    public (string, string) DoImport()
    {
        var res = UILib.DoImport(mDXFView);
        string strDir = res.Item1;
        string fileName = res.Item3;
        Refill(null, true);
        return (strDir, fileName);
    }

    internal void Rename(Point pos)
    {
        if (string.IsNullOrEmpty(SelectedFile))
        {
            Toast.Error(EMsg.NoFilesSelected.X());
            return;
        }
        // With several files selected, nothing happens and no message is shown.
        if (SelectedFiles.Count() > 1) return;
        FileRenameDlg rcvr = new(SelectedFile) { Owner = Settings.WindowOwner, Left = pos.X, Top = pos.Y };
        if (rcvr.ShowDialog() == true)
        {
            string newName = rcvr.TargetFileName;
            // Renaming in place in both lists keeps the current page and the card position.
            int idx1 = mFiles.IndexOf(SelectedFile);
            int idx2 = mShownFiles.IndexOf(SelectedFile);
            // The file may be missing from a list (e.g. scrolled out of the shown window).
            if (idx1 != -1) mFiles[idx1] = newName;
            if (idx2 != -1) mShownFiles[idx2] = newName;
            SelectedFile = newName;
            SetSelectedFiles();
            Refill();
            Log.Info(Log.EModule.Program, "Selected file renamed to " + rcvr.TargetFileName);
        }
    }

    /// <summary>
    /// In single mode the selection list is always empty, so a reset always selects the first file.
    /// </summary>
    internal void Reset(bool iRefill = true)
    {
        mFiles = GetProgramFilenames();
        mShownFiles = [];
        if (mSelectedFiles.Count == 0)
        {
            SelectedFile = mFiles.FirstOrDefault();
            SetSelectedFiles();
        }
        if (iRefill)
            Refill();
    }

    /// <summary>
    /// Up removes the last row, which is the partial row when the shown count isn't a multiple of
    /// Columns, and prepends up to Columns earlier files. With 4 columns and 10 shown, 2 go and 4
    /// come in, giving 12. Down drops the first Columns files and appends up to Columns later ones.
    /// First and Last need a non-empty slice.
    /// </summary>
    internal void Scroll(bool iUp)
    {
        int idx;
        if (iUp)
        {
            int iShows, iTmp;
            iShows = mShownFiles.Count;
            int iRow = iShows % Columns;
            iTmp = iRow != 0 ? iRow : Columns;
            // The first shown file is taken before the row goes, as a one-row view drops them all.
            idx = mFiles.IndexOf(mShownFiles.First());
            mShownFiles.RemoveRange(iShows - iTmp, iTmp);
            for (int i = 0; i < Columns && idx > 0; i++, idx--)
                mShownFiles.Insert(0, mFiles[idx - 1]);
        }
        else
        {
            idx = mFiles.IndexOf(mShownFiles.Last());
            mShownFiles.RemoveRange(0, Columns);
            // Near the end the page shrinks. With 4 columns, 20 files and last index 17, only
            // files 18 and 19 are added.
            for (int i = idx + 1; i < mFiles.Count && i < (idx + 1 + Columns); i++)
                mShownFiles.Add(mFiles[i]);
        }
        Refill();
    }

    /// <summary>
    /// The search object is made once with the extension current at that time and subscribed once.
    /// Each call restarts it in ProgramFolder.
    /// </summary>
    internal void StartSearch(string txt)
    {
        if (mSearch == null)
        {
            mSearch = new FileSearch(Settings.FileExtension);
            mSearch.SearchCompleted += () =>
            {
                // UpdateFileList runs while mSearching is still true, so its Refill shows the
                // first page of the results.
                UpdateFileList();
                mSearching = false;
            };
        }
        mSearchText = txt;
        mSearch.StartSearch(Settings.ProgramFolder, mSearchText);
        mSearching = true;
    }

    /// <summary>
    /// The status is cleared even when no search is running, which ends the search-result mode for
    /// Delete and DoClone.
    /// </summary>
    internal void StopSearch()
    {
        SearchStatus = string.Empty;
        if (mSearching == false)
            return;
        mSearching = false;
        mSearch.StopSearch();
    }

    internal void UpdateStatus()
    {
        UILib.UpdateStatus?.Invoke(SearchStatus);
    }

    void UpdateFileList()
    {
        // Dispatcher.Invoke runs the card rebuild on the UI thread, whichever thread raised the
        // completion.
        Application.Current.Dispatcher.Invoke(new Action(() =>
        {
            SelectedFile = mSearch.Files.FirstOrDefault();
            SetSelectedFiles();
            Refill(mSearch.Files);
            int iCount = mSearch.Files.Count;
            SearchStatus = string.Format(iCount == 1 ? EMsg.OneFileFound.X() : EMsg.FilesFound.X(), iCount);
            UpdateStatus();
            SearchCompleted?.Invoke(EMsg.SearchResult.X());
        }));
    }

    /// <summary>
    /// Sorted by the order named in Settings.ProgramSortBy.
    /// </summary>
    List<string> GetProgramFilenames()
    {
        var pgms = mPgmSrc.Enumerate();
        return mPgmSrc.Sort(pgms, Settings.ProgramSortBy).ToList();
    }

    private void OnSettingsPropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        // Only these names matter. The first two change the layout and the rest change the list.
        string[] vals = ["ShowThumbnails", "IsPortraitMode", "ProgramFolder", "DXFProgramFolder", "ProgramSortBy", "FileExtension"];
        if (vals.Contains(e.PropertyName) == false)
            return;
        if (vals[0] == e.PropertyName || vals[1] == e.PropertyName)
        {
            MinItemWidth = Settings.ShowThumbnails ? CellSizeWithThumbnails.Item1 : mCellSizeWithoutThumbnails.Item1;
            MinItemHeight = Settings.ShowThumbnails ? CellSizeWithThumbnails.Item2 : mCellSizeWithoutThumbnails.Item2;
            // Fits as many cells as the space allows, with a gap between each. For example, a
            // height of 800 with 250-high cells gives (800+1.5)/(250+1.5), which is about 3.18, so
            // 3 rows.
            Rows = (int)((Constraint.Height + CellGap) / (MinItemHeight + CellGap));
            Columns = (int)((Constraint.Width + CellGap) / (MinItemWidth + CellGap));
            mShownFiles.Clear();
            InvalidateVisual();
        }
        else
        {
            mFiles = GetProgramFilenames();
            mShownFiles = [];
            // EndsWith matches both ProgramFolder and DXFProgramFolder. A folder or extension
            // change selects the first file, while a sort change keeps the selection.
            if (e.PropertyName.EndsWith(vals[2]) || e.PropertyName == vals[5])
            {
                string pgm = null;
                if (mFiles != null && mFiles.Count != 0)
                    pgm = mFiles[0];
                if (AllowMultipleSelection)
                {
                    mSelectedFiles = new List<string>();
                    if (pgm != null)
                        mSelectedFiles.Add(pgm);
                }
                SelectedFile = pgm;
            }
        }
        Refill();
    }

    /// <summary>
    /// Clears all cards and rebuilds them. files replaces mFiles, and iCreate reloads from the
    /// source, overriding files. The slice is retaken from the top only when it is empty, a search
    /// is running or iCreate is set; otherwise the current page stays.
    /// </summary>
    internal void Refill(IEnumerable<string> files = null, bool iCreate = false)
    {
        Children.Clear();
        if (files != null)
            mFiles = [.. files];
        if (iCreate)
            mFiles = GetProgramFilenames();
        if (mShownFiles.Count == 0 || mSearching || iCreate)
            mShownFiles = mFiles.Take(Rows * Columns).ToList();
        foreach (var file in mShownFiles)
        {
            Grid grd = new() { Tag = file };
            // Row 0 holds the title and row 1 the thumbnail; label rows are appended below them.
            grd.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(30.0) });
            grd.RowDefinitions.Add(new RowDefinition());
            bool check = false;
            if (AllowMultipleSelection)
                check = SelectedFiles.Contains(file);
            else if (SelectedFile != null)
                check = file.ToLower() == SelectedFile.ToLower();
            grd.Background = check ? UILib.FolderViewCellSelected : UILib.FolderViewCellBgrd2;
            grd.MouseDown += (object sender, MouseButtonEventArgs e) =>
            {
                FrameworkElement fe = (FrameworkElement)sender;
                string file = (string)fe.Tag;
                if (AllowMultipleSelection)
                {
                    // Clicking toggles the file in multiple mode. SelectedFile follows the first
                    // listed file and becomes null when the list empties.
                    if (mSelectedFiles.Contains(file))
                        mSelectedFiles.Remove(file);
                    else
                        mSelectedFiles.Add(file);
                    SelectedFile = mSelectedFiles.FirstOrDefault();
                }
                else
                    SelectedFile = file;
                // Every card is rebuilt, this one included, to repaint the selection colours.
                Refill();
                SelectionChanged?.Invoke();
            };
            Children.Add(grd);
            StackPanel namePanel = new() { HorizontalAlignment = HorizontalAlignment.Center, VerticalAlignment = VerticalAlignment.Center, Orientation = Orientation.Horizontal };
            string title = Path.GetFileNameWithoutExtension(file);
            PgmInfo pgmInfo= Settings.PgmSrc.GetFileDetails(file);
            // An unreadable program keeps an empty card; the cards after it are still built.
            if (pgmInfo.Name == "ExceptionThrown")
                continue;
            string fullName = pgmInfo.Name;
            // Titles of Praxis files come from the program details rather than the file name.
            if (PX.IsPraxisFile(title))
                title = Path.GetFileNameWithoutExtension(pgmInfo.Name);
            // Titles longer than 14 characters keep their first and last 6 characters; for
            // example, a 20-character title becomes 14 characters.
            title = title.Length > 14 ? title[..6] + ".." + title.Substring(title.Length - 6) : title;
            TextBlock tbTitle = new() { TextAlignment = TextAlignment.Center, Text = title, FontSize = 17, FontFamily = UILib.BigFont, ToolTip = fullName, MaxWidth = 150, Foreground = UILib.CheckBoxTxt };
            namePanel.Children.Add(tbTitle);
            TextBlock tbExt = new() { TextAlignment = TextAlignment.Center, Text = pgmInfo.Extension, FontSize = 17, FontFamily = UILib.BigFont, ToolTip = fullName, Foreground = UILib.CheckBoxTxt };
            namePanel.Children.Add(tbExt);
            grd.Children.Add(namePanel);

            // thumbnail image for this file
            string pngFile = Settings.GetImagePath(file);
            string xySize = "0x0";
            // A missing or outdated thumbnail is regenerated. The returned size replaces a cached
            // entry but adds none.
            if (File.Exists(pngFile) == false || pgmInfo.LastWriteTime > File.GetLastWriteTime(pngFile))
            {
                // With no UpdatePng handler this gives null, and the size label then reads " mm".
                xySize = UILib.UpdatePng?.Invoke(file);
                var val = UILib.FilesInfo.FirstOrDefault(x => x.Item1 == file);
                if (val != null)
                {
                    UILib.FilesInfo.Remove(val);
                    UILib.FilesInfo.Add(new Tuple<string, string>(file, xySize));
                }
            }
            else
            {
                // The thumbnail is current, so the cached size is used, or the size is generated
                // once and cached.
                if (UILib.FilesInfo.Exists(x => x.Item1 == file) == false)
                {
                    xySize = UILib.UpdatePng?.Invoke(file);
                    UILib.FilesInfo.Add(new Tuple<string, string>(file, xySize));
                }
                else
                    xySize = UILib.FilesInfo.First(x => x.Item1 == file).Item2;
            }
            var lblList = new List<string>();
            // Job quantity, run time, material and sheet lines appear only when a total quantity
            // is set.
            if (pgmInfo.QtyTotal > 0)
            {
                lblList.Add($"{pgmInfo.QtyDone}/{pgmInfo.QtyTotal} • {pgmInfo.RunTime}s");
                lblList.Add($"{pgmInfo.RawMaterial} • {pgmInfo.SheetSize}");
            }
            lblList.Add($"{xySize} mm");
            lblList.Add($"{pgmInfo.FileSize} KB");
            lblList.Add($"{pgmInfo.LastWriteTime}");

            // labels
            for (int i = 0; i < lblList.Count; i++)
            {
                var lbl = lblList[i];
                var lblText = new TextBlock() { Text = lbl, Margin = new Thickness(5, 0, 10, 5), VerticalAlignment = VerticalAlignment.Bottom, HorizontalAlignment = HorizontalAlignment.Right, Foreground = UILib.MacSettingsInnerTxt };
                // Even-indexed labels open a new Auto row on the left, and odd ones share that row
                // on the right. Five labels therefore fill three rows and three labels fill two.
                if (i % 2 == 0)
                {
                    grd.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });
                    lblText.Margin = new Thickness(10, 0, 5, 5);
                    lblText.HorizontalAlignment = HorizontalAlignment.Left;
                }
                Grid.SetRow(lblText, grd.RowDefinitions.Count - 1);
                grd.Children.Add(lblText);
            }

            if (Settings.ShowThumbnails == false)
                continue;       //Jump to the next folder file in the list.

            Image img = new() { Stretch = Stretch.Uniform };     //Set image position inside its control.
            RenderOptions.SetBitmapScalingMode(img, BitmapScalingMode.Fant);        //Remove unsightly jaggies.
            string ImgFolder = Settings.ImageFolder;
            // The image folder is created on demand and marked hidden.
            if (Directory.Exists(ImgFolder) == false)
                Directory.CreateDirectory(ImgFolder).Attributes |= FileAttributes.Hidden;
            bool isPraxisFile = pgmInfo.Extension == ".zyk";       //No error text for Praxis files.
            if (File.Exists(pngFile))
            {
                // The using declaration closes the stream at the end of this card's iteration.
                using var sourceImage = new FileStream(pngFile, FileMode.Open);
                img.Source = sourceImage.GetBitmapImg();
                Grid.SetRow(img, 1);
                grd.Children.Add(img);
            }
            else
            {
                TextBlock tbErr = new() { Width = 76, TextWrapping = TextWrapping.Wrap, Text = isPraxisFile ? "" : EMsg.ErrorLoading.X(), Margin = new Thickness(10), FontSize = UILib.Size15, FontFamily = UILib.BigFont, Foreground = UILib.FolderViewErrorTB, VerticalAlignment = VerticalAlignment.Center };
                Grid.SetRow(tbErr, 1);
                grd.Children.Add(tbErr);
            }
        }
    }

    /// <summary>
    /// In single mode the list is left untouched.
    /// </summary>
    private void SetSelectedFiles()
    {
        if (AllowMultipleSelection)
            mSelectedFiles = SelectedFile != null ? [SelectedFile] : [];
    }
}

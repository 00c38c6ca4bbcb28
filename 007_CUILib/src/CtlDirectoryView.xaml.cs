/*
 * Shows folders as a tree whose roots are either the program root folder or every ready drive,
 * filling in a folder's subfolders only when its item is expanded. Adding a root selects it, which
 * runs OnSelectedItemChanged; that sets IsExpanded, and the Expanded handler then lists the
 * subfolders. FolderSelectionChanged is raised on every selection change. SelectedPath reads the
 * selected item's full path from its Tag. Setting it walks down the tree one folder name at a
 * time, expanding each level so that level is filled in before the next name is searched.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;

namespace CUILib
{
    public partial class CtlDirectoryView : UserControl
    {
        bool miShowProgramRootFolder;
        bool miShowHiddenFiles;
        /// <summary>
        /// Chooses between the DXF and the ordinary program folders from Settings.
        /// </summary>
        bool miDXF;
        public Brush BackgroundBrush { get; set; } = UILib.TreeViewBgrd;
        public Brush SelectionBrush { get; set; } = UILib.TreeViewItemSelected;

        internal event Action FolderSelectionChanged;

        public CtlDirectoryView(bool iDXF, bool iShowProgramRootFolder = false, bool iShowHiddenfiles = true)
        {
            InitializeComponent();
            DataContext = this;
            FontFamily = UILib.BigFont;
            FontSize = ResUtils.PointsToPixels(16);
            mTree.Items.Clear();
            mTree.SelectedItemChanged += OnSelectedItemChanged;
            // The touch overscroll handler is attached only while the control is loaded and is
            // removed on unload.
            Loaded += (s, e) => mTree.ManipulationBoundaryFeedback += OnManipulationBoundaryFeedback;
            Unloaded += (s, e) => mTree.ManipulationBoundaryFeedback -= OnManipulationBoundaryFeedback;
            miShowProgramRootFolder = iShowProgramRootFolder;
            miShowHiddenFiles = iShowHiddenfiles;
            // Keeps the tree's height following this control's Height.
            Binding hbind = new Binding(nameof(Height)) { Mode = BindingMode.OneWay, UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged, Source = this };
            mTree.SetBinding(FrameworkElement.HeightProperty, hbind);
            miDXF = iDXF;

            if (miShowProgramRootFolder)
            {
                AddTVItem(miDXF ? Settings.DXFProgramRootFolder : Settings.ProgramRootFolder);
                SelectedPath = miDXF ? Settings.DXFProgramFolder : Settings.ProgramFolder;
            }
            else
                foreach (DriveInfo drive in DriveInfo.GetDrives())
                    if (drive.IsReady) AddTVItem(drive.Name);
        }

        public string SelectedPath
        {
            // Requires a TreeViewItem to be selected; its Tag holds the full path given to
            // MakeTVItem.
            get => (mTree.SelectedItem as TreeViewItem).Tag.ToString();
            set
            {
                if (!Directory.Exists(value)) return;
                TreeViewItem tvi = null;
                string[] followingDirs = null;

                if (miShowProgramRootFolder)
                {
                    tvi = mTree.Items[0] as TreeViewItem;
                    // Cuts off the root folder prefix and skips the empty piece before the first
                    // backslash. With root C:\Progs and value C:\Progs\A\B, this leaves A and B.
                    followingDirs = value.Substring(miDXF ? Settings.DXFProgramRootFolder.Length : Settings.ProgramRootFolder.Length).Split('\\').Skip(1).ToArray();
                }
                else
                {
                    var paths = value.Split('\\');
                    // Drive headers are lower case, so matching ignores case. C:\Data\X splits
                    // into C:, Data and X, and C: matches the header c:.
                    tvi = mTree.Items.OfType<TreeViewItem>().Where(x => string.Equals(x.Header.ToString(), paths[0], StringComparison.OrdinalIgnoreCase)).FirstOrDefault();
                    followingDirs = paths.Skip(1).ToArray();
                }

                // The root's children are rebuilt here directly; deeper levels are filled when
                // setting IsExpanded raises the Expanded handler.
                if (tvi != null) ExpandDir(tvi);

                foreach (string rd in followingDirs)
                {
                    // Once a name is not found, tvi stays null and the remaining names are
                    // skipped, so the selection is left unchanged.
                    if (string.IsNullOrEmpty(rd) || tvi == null) continue;
                    tvi = tvi.Items.OfType<TreeViewItem>().Where(x => string.Equals(x.Header.ToString(), rd, StringComparison.OrdinalIgnoreCase)).FirstOrDefault();
                    if (tvi != null) tvi.IsExpanded = true;
                }
                if (tvi != null) tvi.IsSelected = true;
            }
        }

        private void AddTVItem(string path)
        {
            TreeViewItem tvi = MakeTVItem(path);
            tvi.Padding = new Thickness(5, 0, 0, 0);
            // Expanded bubbles up from nested items, so this one handler on the root receives the
            // expansion of every descendant, with e.Source being the item that opened.
            tvi.Expanded += (o, e) => ExpandDir(e.Source as TreeViewItem);
            mTree.Items.Add(tvi);
            tvi.IsSelected = true;
        }

        private void OnManipulationBoundaryFeedback(object sender, ManipulationBoundaryFeedbackEventArgs e) => e.Handled = true;

        private void ExpandDir(TreeViewItem item)
        {
            // Children are rebuilt on each expansion, so folder changes made since the last
            // expansion are picked up.
            item.Items.Clear();
            string rootDirectory = item.Tag.ToString();
            try
            {
                string[] subDirectories = Directory.GetDirectories(rootDirectory);
                foreach (string s in subDirectories)
                {
                    FileAttributes fileAttributes = new DirectoryInfo(s).Attributes;
                    // System folders are always left out; hidden ones are left out only when
                    // miShowHiddenFiles is false.
                    if ((fileAttributes & FileAttributes.System) != 0 || (!miShowHiddenFiles && (fileAttributes & FileAttributes.Hidden) != 0)) continue;

                    var subitem = MakeTVItem(s);
                    // Each level is indented 20 more than its parent, starting from the root's 5.
                    subitem.Padding = new Thickness(item.Padding.Left + 20, 0, 0, 0);
                    item.Items.Add(subitem);
                }
            }
            catch (UnauthorizedAccessException ex)
            {
                // An unreadable folder is logged and keeps only the children added before the
                // failure; other exceptions propagate.
                CAMLib.Log.Error(CAMLib.Log.EModule.Program, ex.Message);
            }
        }

        private TreeViewItem MakeTVItem(string fullpath)
        {
            // The name is the text after the last backslash. A drive root such as C:\ ends in a
            // backslash, so it falls back to the part before it, in lower case: c:.
            string name = fullpath.Substring(fullpath.LastIndexOf('\\') + 1);
            if (string.IsNullOrEmpty(name))
                name = fullpath.Split(['\\'])[0].ToLower();
            TreeViewItem item = new TreeViewItem()
            {
                Header = name,
                Tag = fullpath
            };
            return item;
        }

        private void OnDoubleClicked(object sender, MouseButtonEventArgs e) => e.Handled = true;

        private void OnPreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            ScrollViewer scrollviewer = (ScrollViewer)sender;
            scrollviewer.ScrollToVerticalOffset(scrollviewer.VerticalOffset - e.Delta); // invert wheel direction
            // Marking the event handled stops the ScrollViewer from also applying its own default
            // scroll.
            e.Handled = true;
        }

        private void OnSelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            TreeViewItem tvi = mTree.SelectedItem as TreeViewItem;
            // Expanding the newly selected item lists its subfolders, and BringIntoView scrolls it
            // into sight.
            tvi.IsExpanded = true;
            tvi.BringIntoView();

            FolderSelectionChanged?.Invoke();
        }
    }
}

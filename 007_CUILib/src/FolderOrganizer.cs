/*
 * A dialog for picking the program folder or the DXF program folder, choosing a sort order and
 * thumbnail display, and creating or deleting folders in a CtlDirectoryView tree. Init builds the
 * controls in code. The window is its own DataContext, so the name text box binds to
 * NewFolderName. Two vertical toolbars share one click handler, and the second toolbar is shown
 * together with the name entry while a new folder is being named. Settings are written only when
 * Done is pressed.
 */
using Flux.API;
using System;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Path = System.IO.Path;

namespace CUILib
{
    public partial class FolderOrganizer : Window, System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// Starts from the stored sort order and is written back only on Done.
        /// </summary>
        private ESortBy mSelectedSort = Settings.ProgramSortBy;
        private CheckBox mThumbNail;
        private string mNewFolderName;
        private CtlDirectoryView mTree;
        private bool miDXF;

        /// <summary>
        /// A position in each array matches the button index passed to OnToolBarClicked; _unused_
        /// fills the empty slots.
        /// </summary>
        ECmd[] mVertbarCmds = { ECmd.NewFolder, ECmd.Delete, ECmd._unused_, ECmd._unused_, ECmd.Done };

        ECmd[] mVertbar2Cmds = { ECmd._unused_, ECmd._unused_, ECmd._unused_, ECmd.Cancel, ECmd.OK };

        public FolderOrganizer(bool iDXF)
        {
            InitializeComponent();
            FontFamily = UILib.BigFont;
            FontSize = ResUtils.PointsToPixels(16);
            Style = ResUtils.GetResource("VulcanDialog") as Style;
            Topmost = true;
            Owner = Settings.WindowOwner;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
            miDXF = iDXF;
            Init();
			// Set after Init, so the bindings created there resolve against this window.
			DataContext = this;
		}

        /// <summary>
        /// A Mask owned by the main window stays open behind the modal dialog. Once the dialog
        /// returns, the main window is activated and then the mask is closed.
        /// </summary>
        public static void Run(bool iDXF)
        {
            var o = Application.Current.MainWindow;
            var mask = new Mask() { Owner = o };
            mask.Show();
            var wnd = new FolderOrganizer(iDXF) { Owner = mask };
            wnd.ShowDialog();
            o.Activate();
            mask.Close();
		}

		public string NewFolderName
		{
			get => mNewFolderName;
			set
			{
				// PropertyChanged is raised only on a real change, which lets the text box show a
				// name filled in by the NewFolder command.
				if (mNewFolderName == value)
					return;

				mNewFolderName = value;
				Changed("NewFolderName");
			}
		}

		public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

		private void Changed(string name) => PropertyChanged?.Invoke(this, new(name));

		private void Init()
        {
            var tb = new TextBlock() { Margin = new(0, 8, 0, 0), Text = EMsg.SelectFolder.X() };
            mTreePnl.Children.Add(tb);
            DockPanel.SetDock(tb, Dock.Top);

            mTree = new CtlDirectoryView(miDXF, true) { Margin = new(0, 11, 0, 8) };
            mTreePnl.Children.Add(mTree);
            DockPanel.SetDock(mTree, Dock.Top);

            var vl = new RLine(UILib.ListViewBorder, 1, true) { Height = 370, Margin = new(0, 30, 0, 0) };
            mGrid.Children.Add(vl);
            Grid.SetColumn(vl, 1);

            tb = new TextBlock() { Text = EMsg.SortBy.X(), Margin = new(0, 8, 0, 5) };
            mSortPnl.Children.Add(tb);

            // One radio button is added for each ESortBy value; its Tag holds the value that
            // OnSortChecked reads back.
            foreach (var i in Enum.GetValues(typeof(ESortBy)))
            {
                var v = (ESortBy)i;

                var rb = new RadioButton()
                {
                    Margin = new(20, 10, 0, 0),
                    Content = v.X(),
                    Tag = v,
                    IsChecked = v == mSelectedSort
                };

                rb.Checked += OnSortChecked;
                mSortPnl.Children.Add(rb);
            }

            mThumbNail = new CheckBox()
            {
                Margin = new(20, 40, 0, 0),
                Content = EMsg.ShowThumbnails.X(),
                IsChecked = Settings.ShowThumbnails
            };
            mSortPnl.Children.Add(mThumbNail);

            tb = new TextBlock() { Text = EMsg.NewFolder.X(), Margin = new(0, 32, 0, 4) };
            // The label and the text box follow mVToolbar2's visibility, so they appear only while
            // a new folder is being named.
            tb.SetBinding(VisibilityProperty, new System.Windows.Data.Binding("Visibility") { ElementName = "mVToolbar2" });
            mSortPnl.Children.Add(tb);

			var t = new TextBox() { Width = 250, HorizontalAlignment = HorizontalAlignment.Left, Padding = new(2) };
			// NewFolderName is updated on each keystroke rather than when focus is lost.
			t.SetBinding(TextBox.TextProperty, new System.Windows.Data.Binding("NewFolderName") { Mode = System.Windows.Data.BindingMode.TwoWay, UpdateSourceTrigger = System.Windows.Data.UpdateSourceTrigger.PropertyChanged });
			t.SetBinding(VisibilityProperty, new System.Windows.Data.Binding("Visibility") { ElementName = "mVToolbar2" });

            mSortPnl.Children.Add(t);
            
            mVToolbar.Cmds = mVertbarCmds.Select(a => a.ToS()).ToArray();
            mVToolbar2.Cmds = mVertbar2Cmds.Select(a => a.ToS()).ToArray();
            mVToolbar.Click += OnToolBarClicked;
            mVToolbar2.Click += OnToolBarClicked;
        }

        private void OnSortChecked(object sender, System.Windows.RoutedEventArgs e)
            => mSelectedSort = (ESortBy)(sender as RadioButton).Tag;

        private void OnToolBarClicked(int nIdx)
        {
			// Both toolbars pass a button index, and which command array it indexes depends on
			// which toolbar is visible.
			var cmd = mVToolbar.IsVisible ? mVertbarCmds[nIdx] : mVertbar2Cmds[nIdx];
			switch (cmd)
			{
				case ECmd.NewFolder: // S_create new folder
					// Picks the first FolderN name not already present under the selected folder:
					// if Folder1 and Folder2 exist, Folder3 is suggested. Nothing is created until
					// OK.
					int i = 1;
					string n;
					while (true)
					{
						n = "Folder" + i;
						var folder = Path.Combine(mTree.SelectedPath, n);
						if (!Directory.Exists(folder))
							break;
						++i;
					};
					NewFolderName = n;
					ShowToolbar2(true);
					break;
				case ECmd.Delete: // S_delete selected folder if empty
					var path = mTree.SelectedPath;

					// temp.* files are removed first and failures are ignored, so a folder that
					// holds only such files counts as empty.
					foreach (var file in Directory.EnumerateFiles(path, "temp.*"))
					{
						try { File.Delete(file); }
						catch (Exception) { }
					}

					if (Directory.GetFiles(path).Length != 0 || Directory.GetDirectories(path).Length != 0)
					{
						Toast.Error(EMsg.DirNotEmpty.X());
						return;
					}

					try { Directory.Delete(path); }
					catch (Exception) { }
					// The deleted folder no longer exists, so the selection goes back to the
					// matching root folder.
					mTree.SelectedPath = miDXF ? Settings.DXFProgramRootFolder : Settings.ProgramRootFolder;
					break;
				case ECmd.Cancel: // newfolder cancel
					ShowToolbar2(false);
					break;
				case ECmd.Done: // normal Done
					Settings.ProgramSortBy = mSelectedSort;
					Settings.ShowThumbnails = mThumbNail.IsChecked.Value;
					var fldr = mTree.SelectedPath;
					if (miDXF)
						Settings.DXFProgramFolder = fldr;
					else
						Settings.ProgramFolder = fldr;
					Close();
					break;
				case ECmd.OK: // newfolder -> OK
					// An empty name or an existing folder returns early and leaves the naming
					// toolbar open for another try.
					if (string.IsNullOrEmpty(NewFolderName))
						return;

					var folderName = Path.Combine(mTree.SelectedPath, NewFolderName);
					if (Directory.Exists(folderName))
						return;
					try
					{
						Directory.CreateDirectory(folderName);
                        mTree.SelectedPath = folderName;
					}
					catch (Exception) { }
					ShowToolbar2(false);
					break;
				case ECmd.Clone: // do nothing
				case ECmd.Export:
				case ECmd.Import:
					break;
			}
		}

        private void ShowToolbar2(bool iShow)
        {
            mVToolbar.Visibility = iShow ? Visibility.Hidden : Visibility.Visible;
            mVToolbar2.Visibility = iShow ? Visibility.Visible : Visibility.Hidden;
        }
    }
}

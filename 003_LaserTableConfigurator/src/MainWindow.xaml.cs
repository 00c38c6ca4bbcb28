using Microsoft.Win32;
using NCRXControl;
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Security;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using TextBox = System.Windows.Controls.TextBox;

namespace LaserTableConfigurator
{
    public class NCRXComm
    {
        /// <summary>
        /// Each NCRXComm owns its own NCRX instance, so CNC1 and CNC2 keep separate connections.
        /// </summary>
        private NCRX NCComm = new NCRX();

        // mPageId is used to keep track of what page is displayed to make sure not to
        // send same page data when no change in page number exists.
        private int mPageId = 0;

        public LaserDBData DCADBData { get; set; }

        public FieldsView FieldsView { get; private set; }
        public HMIDisplayView HMIDisplayView { get; private set; }
        public bool IsConnected { get; private set; }
        public LaserDBData LaserDBData { get; set; }
        public LaserDBView LaserDBView { get; private set; }
        public TablesView TablesView { get; private set; }

        public void Disconnect()
        {
            NCComm.DisConnect();
            IsConnected = false;
        }
        public void Init(string cncName)
        {
            NCComm.OnErrorMsg += OnErrorMsg;
            NCComm.OnPLCMsg += OnPLCMsg;
            NCComm.OnStateMsg += OnStateMsg;
            NCComm.OnTransferStateMsg += OnTransferStateMsg;
            IsConnected = NCComm.Connect(cncName) == 0;
        }
        public void LoadData()
        {
            FieldsView    = new FieldsView(LaserDBData);
            TablesView    = new TablesView(LaserDBData);
            LaserDBView   = new LaserDBView(this);
            HMIDisplayView = new HMIDisplayView();
        }
        public int ReadPField(int fieldNumber, ref double value)
        {
            // Reads are refused while disconnected. The caller's value stays unchanged and -1
            // comes back.
            if (!IsConnected) return -1;
            return NCComm.ReadPField(fieldNumber, ref value);
        }

        public void WriteHMIDisplayData(string fileName)
        {
            // The display file is read and its P-fields shown using this connection, so each CNC shows its own values.
            HMIDisplayView.WriteData(fileName, this);
        }
        public int WritePField(int fieldNumber, double value)
        {
            return NCComm.WritePField(fieldNumber, value);
        }
        /// <summary>
        /// The count and the id and value arrays are passed to NCRX unchanged.
        /// </summary>
        public void WritePFielfdArray(int count, object id, object val)
        {
            NCComm.WritePFieldArray(count, id, val);
        }
        public void WritePageData()
        {
            if (!IsConnected) return;

            double fieldValue = -1;
            ReadPField(2001, ref fieldValue);
            // The cast truncates the double field value, so 12.0 and 12.7 both select page 12.
            int id = (int)fieldValue;

            // A negative id means no page was read, since ReadPField returns -1 without touching
            // the value while disconnected. An id equal to mPageId means that page was already
            // sent. In both cases nothing is written, so the 100 ms timer only writes when the
            // controller switches page.
            if (id < 0 || id == mPageId) return;
            // mPageId is stored before the page is written. If the write below throws, the same
            // page is not retried until the page number changes.
            mPageId = id;

            // FirstOrDefault yields null when no page in the book has this id. That null is passed
            // on to WritePfields as is.
            LaserDBPage page = LaserDBData.LaserDBBook.Pages.FirstOrDefault(a => a.Id == id);
            LaserDBView.WritePfields(page, id, true);
        }

        private void OnTransferStateMsg(string sPrgress, string sMessage, int iProgress)
        {
            MessageBox.Show(sMessage, "Transfer-state Message");
        }
        private void OnStateMsg(string sMessage, int iTime)
        {
            MessageBox.Show(sMessage, "State Message");
        }
        private void OnPLCMsg(byte ID1, byte ID2, byte Index, object Data)
        {
            MessageBox.Show(Data.ToString(), "PLC Message");
        }
        private void OnErrorMsg(int iWeight, string sModul, string sMessage, string sInfo)
        {
            // Error messages raised while not connected are dropped instead of shown.
            if (!IsConnected) return;
            MessageBox.Show(sInfo, "Error Message");
        }
    }
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        private NCRXComm mCommCNC1;
        private NCRXComm mCommCNC2;
        private LaserMethods mLaserMethodsData;

        private string mBaseDir = "C:\\ProgramData\\Lanmetec\\Vulcan\\Data";

        public MainWindow()
        {
            InitializeComponent();

            // Create the different levels in the levels combo box and set Default level to be selected.
            mLevels.ItemsSource = new string[] { "Default", "Level 1", "Level 2", "Level 3" };
            mLevels.SelectedIndex = 0;
            // LaserDBLevel is static and shared by both CNCs. It must be set before the databases
            // are loaded so they start at the Default level.
            LaserDBData.LaserDBLevel = "Default";

            LaserDBData cnc1LaserDBData = null;
            LaserDBData cnc1DCADBData = null;
            LaserDBData cnc2LaserDBData = null;
            LaserDBData cnc2DCADBData = null;

            // Create the LaserDBData class objects and load all the LaserMaster.Config andDCAMaster.Config
            // files into these respective data structures.
            try
            {
                cnc1LaserDBData = new LaserDBData(Path.Combine(mBaseDir, @"CNC1\LaserMaster.config"));
                cnc1DCADBData = new LaserDBData(Path.Combine(mBaseDir, @"CNC1\DCAMaster.config"));

                cnc2LaserDBData = new LaserDBData(Path.Combine(mBaseDir, @"CNC2\LaserMaster.config"));
                cnc2DCADBData = new LaserDBData(Path.Combine(mBaseDir, @"CNC2\DCAMaster.config"));
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Error");
                // Only a missing file or folder closes the window. Any other load error leaves the
                // remaining LaserDBData variables null and startup continues with them.
                if (ex is FileNotFoundException or DirectoryNotFoundException) { Close(); return; }
            }

            try
            {
                // Create the NCRXComm to initialize the ActiveX to connect to the Ecklemann ActiveX
                // Here we initialize both CNC1 and CNC2
                mCommCNC1 = new NCRXComm() { LaserDBData = cnc1LaserDBData, DCADBData = cnc1DCADBData };
                mCommCNC1.Init("CNC1");
                mCommCNC2 = new NCRXComm() { LaserDBData = cnc2LaserDBData, DCADBData = cnc2DCADBData };
                mCommCNC2.Init("CNC2");

                // Since we're initializing with CNC1 by default, this function internally
                // chooses the correct CNC1/CNC2 NCRXComm to connect to and loads all its data
                SetNCRXComm();
            }
            catch (Exception ex)
            {
                MessageBox.Show("Error occured while connecting to Ecklemann: " + ex.Message, "Error");
                Close();
                return;
            }

            // Load the corresponding LaserMaster and DCAMaster data into the different views
            mCommCNC1.LoadData();
            mCommCNC2.LoadData();
            SetContent("Laser DB");

            // This timer is used to write the LaserMaster data to the corresponding CNC Monitor
            DispatcherTimer timer = new DispatcherTimer() { Interval = TimeSpan.FromMilliseconds(100) };

            // Note: every time the timer ticks, the page number in variable 2001 is read from the Ecklemann
            //       and, when it has changed, the LaserMaster.config entries of that page are written to it.
            timer.Tick += (s, e) =>
            {
                // Both CNCs are served on every tick, not only the one shown in the window.
                mCommCNC1.WritePageData();                      // Write LaserMaster.config data for CNC1
                mCommCNC2.WritePageData();                      // Write LaserMaster.config data for CNC2

                // Read the HMIDisplayPFields.config file and show the values of its P-fields (the 100, 200, 300
                // and 400 tables) on the HMI displays.
                mCommCNC1.WriteHMIDisplayData(Path.Combine(mBaseDir, @"CNC1\HMIDisplayPFields.config"));
                mCommCNC2.WriteHMIDisplayData(Path.Combine(mBaseDir, @"CNC2\HMIDisplayPFields.config"));
            };

            // The ActiveX also needs to be disconnected when we exit the window.
            Closed += (s, e) => { timer.Stop(); mCommCNC1?.Disconnect(); mCommCNC2?.Disconnect(); };

            // Starting the timer now so that LaserMaster.config data is written to the CNC
            timer.Start();
        }

        internal NCRXComm NCRXComm { get; private set; }

        // Fires when the Fields/ Tables/ Laser DB/ HMI Display/ Laser Methods menu items are clicked
        // to change to that corresponding view.
        private void OnMenuItemClick(object sender, RoutedEventArgs e)
        {
            MenuItem mi = sender as MenuItem;
            // The clicked item should be the one that is checked
            foreach (MenuItem i in mView.Items.OfType<MenuItem>()) i.IsChecked = i == mi;

            string header = mi.Header.ToString();
            SetContent(header);
        }

        // Fires when the CNC1/CNC2 menu items are clicked to change the active view to the other CNC.
        private void OnCNCNameChanged(object sender, RoutedEventArgs e)
        {
            MenuItem mi = sender as MenuItem;

            // The clicked item should be the one that is checked
            foreach (MenuItem i in mCNCName.Items.OfType<MenuItem>()) i.IsChecked = i == mi;

            string header = mi.Header.ToString();
            mCNC.Text = header;
            // Any header ending in "1" is drawn blue, and every other header dark green.
            mCNC.Foreground = header.EndsWith("1") ? Brushes.Blue : Brushes.DarkGreen;
            // The switch must happen before SetContent so the view is taken from the newly
            // selected CNC.
            SetNCRXComm();

            // First throws if no View item is checked. SetContent("Laser DB") checks one at
            // startup, so one is always checked afterwards.
            object value = mView.Items.OfType<MenuItem>().First(a => a.IsChecked).Header;
            SetContent(value.ToString());
        }

        // Fires when the different usage modes/ access levels are changed.
        private void OnLevelsSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            int index = mLevels.SelectedIndex;

            // Show the Tables and Fields menu items only if Level 3 is selected
            mTables.Visibility = mFields.Visibility = index == 3 ? Visibility.Visible : Visibility.Collapsed;

            bool isCommSet = NCRXComm != null;
            // Selections in the Fields grid are cleared on every level change, whatever level is
            // chosen.
            if (isCommSet) NCRXComm.FieldsView.mDataGrid.UnselectAllCells();

            if (index == 0)
            {
                // If Default level is selected then hide the Add/ Clone/ Save/ Delete buttons
                // of the LaserDB grid and load the Default level data into the grid.
                LaserDBData.LaserDBLevel = "Default";
                if (isCommSet)
                {
                    // Reload runs after LaserDBLevel is reset so the grid shows Default level
                    // data.
                    NCRXComm.LaserDBView.Reload();
                    foreach (var v in new[] { mCommCNC1.LaserDBView, mCommCNC2.LaserDBView })
                        v.mAdd.Visibility = v.mClone.Visibility = v.mSave.Visibility = v.mDelete.Visibility = Visibility.Collapsed;
                    // Returning to Laser DB keeps the user off Tables and Fields, which are now
                    // hidden.
                    SetContent("Laser DB");
                }

                return;
            }
            // If one of the other levels are selected, show a password dialog box that asks for
            // the password of the selected level.
            else
            {
                Window wnd = new Window()
                {
                    Title = "Level Authentication",
                    WindowStartupLocation = WindowStartupLocation.CenterOwner,
                    ResizeMode = ResizeMode.NoResize,
                    Width = 310,
                    Height = 130,
                    ShowInTaskbar = false
                };
                StackPanel panel = new StackPanel() { Margin = new Thickness(5) };

                DockPanel child = new DockPanel() { Margin = new Thickness(5) };
                child.Children.Add(new TextBlock() { Text = "Enter Password", Height = 25, FontSize = 15 });

                // Create a password box with the above dialog box
                PasswordBox pwdBox = new PasswordBox()
                {
                    Height = 25,
                    Margin = new Thickness(10, 0, 0, 0),
                    VerticalContentAlignment = VerticalAlignment.Center,
                    HorizontalAlignment = HorizontalAlignment.Stretch
                };
                // If Enter key is pressed, trigger Ok button Click event
                pwdBox.PreviewKeyDown += (s, t) =>
                {
                    if (t.Key == Key.Enter)
                    {
                        // Setting DialogResult on a modal window already ends ShowDialog. Handled
                        // stops Enter from also reaching the box.
                        wnd.DialogResult = true;
                        wnd.Close();
                        t.Handled = true;
                    }
                };

                // On Window loaded, focus on the password box.
                wnd.Loaded += (s, t) => pwdBox.Focus();
                child.Children.Add(pwdBox);
                panel.Children.Add(child);

                // Add an Ok button
                Button btn = new Button()
                {
                    Content = "OK",
                    FontSize = 15,
                    Height = 30,
                    HorizontalAlignment = HorizontalAlignment.Right,
                    Width = 70,
                    Margin = new Thickness(5)
                };

                // When Ok button is clicked, check the password box content
                btn.Click += (s, t) => { wnd.DialogResult = true; wnd.Close(); };
                panel.Children.Add(btn);

                wnd.Content = panel;

                // The password box content is compared with the password of the selected level.
                // If it matches, set the LaserDBLevel to the corresponding Level and show the
                // buttons of the LaserDB page.
                if (wnd.ShowDialog() == true)
                {
                    string pwd = pwdBox.Password;
                    if (string.IsNullOrWhiteSpace(pwd))
                    {
                        MessageBox.Show("Enter password to edit the corresponding level.", "Error", MessageBoxButton.OK);
                        // Resetting SelectedIndex to 0 fires this handler again with index 0,
                        // which applies the Default level and hides the edit buttons.
                        mLevels.SelectedIndex = 0;
                        return;
                    }
                    else if (mLevels.SelectedIndex == 1 && pwd == "Level1" ||
                             mLevels.SelectedIndex == 2 && pwd == "Level1+1" ||
                             mLevels.SelectedIndex == 3 && pwd == "600119")
                    {
                        // The level string is built from the index, so index 2 gives "Level2".
                        LaserDBData.LaserDBLevel = $"Level{mLevels.SelectedIndex}";
                        if (isCommSet) NCRXComm.LaserDBView.Reload();
                    }
                    else
                    {
                        // If an inappropriate password is entered, show an error dialog
                        // and set selection to default level
                        MessageBox.Show("Wrong password. Please enter valid password to edit the corresponding level.", "Error", MessageBoxButton.OK);
                        mLevels.SelectedIndex = 0;
                        return;
                    }

                    // In this branch index is 1 to 3, so Add, Clone and Save are always made
                    // visible, on both CNCs' views.
                    foreach (var v in new[] { mCommCNC1.LaserDBView, mCommCNC2.LaserDBView })
                    {
                        v.mAdd.Visibility = v.mClone.Visibility = v.mSave.Visibility = index <= 3 ? Visibility.Visible : Visibility.Collapsed;

                        // Delete is offered only at Level 3.
                        v.mDelete.Visibility = index == 3 ? Visibility.Visible : Visibility.Collapsed;
                    }
                }
                else
                {
                    // On cancel or close of the password dialog, set to default level.
                    mLevels.SelectedIndex = 0;
                    return;
                }
            }
        }

        // Load the corresponding View based on clicked menu item
        private void SetContent(string header)
        {
            UserControl control = null;
            // Checking the item here keeps the menu in step even when the view is changed from
            // code rather than by a click.
            foreach (MenuItem i in mView.Items.OfType<MenuItem>()) i.IsChecked = i.Header.ToString() == header;
            switch (header)
            {
                case "Tables": control = NCRXComm.TablesView; break;
                case "Fields": control = NCRXComm.FieldsView; break;
                case "Laser DB": control = NCRXComm.LaserDBView; break;
                case "HMI Display": control = NCRXComm.HMIDisplayView; break;
                case "Laser Methods":
                    // The Laser Methods view is created once and shared by both CNCs, unlike the
                    // other views, which belong to each NCRXComm.
                    if (mLaserMethodsData == null) mLaserMethodsData = new LaserMethods();
                    control = mLaserMethodsData; break;
            }

            // An unknown header leaves control null, which empties the border.
            mBorder.Child = control;
        }

        // Set the NCRXComm depending on the Active Workspace selected.
        private void SetNCRXComm() => NCRXComm = mCNC1.IsChecked ? mCommCNC1 : mCommCNC2;
    }
}

/*
 * Shows live machine values read from a controller on a WPF panel of tabs. On load, the view
 * gathers the text blocks, text boxes and reset buttons of four sections, and tab changes decide
 * which section's boxes are active. WriteData is called with a mapping file and a connection. It
 * reads the file into name-to-field-number pairs, then queues a UI-thread pass that reads each
 * tagged active box's field along with the head and toggle states. The head selector hides or
 * shows elements by Tag prefix, and the reset and toggle handlers write fields back through the
 * connection stored by WriteData.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace LaserTableConfigurator
{
    public partial class HMIDisplayView : UserControl
    {
        #region Fields
        /// <summary>
        /// One list per section, in the order Loaded adds them: program status, machine status,
        /// process monitor, Procutter process. OnToggleBtnChecked relies on index 2 being the
        /// process monitor.
        /// </summary>
        private List<List<TextBlock>> mTxtBlksList;
        private List<List<TextBox>> mTxtBoxesList;
        /// <summary>
        /// Pairs a name from the mapping file with its field number; the names are matched against
        /// the Tag of the text boxes to fill.
        /// </summary>
        private List<Tuple<string, int>> mPfields;
        /// <summary>
        /// Field numbers for the three specially handled names in the mapping file. -1 means the
        /// name was not found, and WriteData then skips that read.
        /// </summary>
        private int mTogglePField = -1;
        private int mResetPField = -1;
        private int mTogglePField2 = -1;
        /// <summary>
        /// Only the machine status section's buttons are collected here.
        /// </summary>
        private List<List<Button>> mResetBtns;
        private NCRXComm mNCRXComm;

        /// <summary>
        /// Boxes of the selected tab, the only ones WriteData refreshes. It stays null until
        /// Loaded, which makes WriteData return at once.
        /// </summary>
        private List<TextBox> mTxtBoxes = null;
        private List<TextBox> mPgmStatuxBoxes = null;
        private List<TextBox> mMacSettersBoxes = null;
        private List<TextBox> mProcessMonitorBoxes = null;
        private List<TextBox> mProcutterBoxes = null;
        #endregion

        #region ctor
        public HMIDisplayView()
        {
            InitializeComponent();
            // Collection waits for Loaded so the logical tree of the sections exists.
            Loaded += (s, t) =>
            {
                // UI tekstblokken / textboxes verzamelen
                mTxtBoxes = new List<TextBox>();
                mTxtBlksList = new List<List<TextBlock>>();
                mTxtBoxesList = new List<List<TextBox>>();
                mResetBtns = new List<List<Button>>();

                mTxtBlksList.Add(mProgramStatus.GetLogicalChildCollection<TextBlock>());
                mPgmStatuxBoxes = mProgramStatus.GetLogicalChildCollection<TextBox>();
                mTxtBoxesList.Add(mPgmStatuxBoxes);

                mTxtBlksList.Add(mMachineStatus.GetLogicalChildCollection<TextBlock>());
                mMacSettersBoxes = mMachineStatus.GetLogicalChildCollection<TextBox>();
                mTxtBoxesList.Add(mMacSettersBoxes);
                mResetBtns.Add(mMachineStatus.GetLogicalChildCollection<Button>());

                mTxtBlksList.Add(mProcessMonitor.GetLogicalChildCollection<TextBlock>());
                mProcessMonitorBoxes = mProcessMonitor.GetLogicalChildCollection<TextBox>();
                mTxtBoxesList.Add(mProcessMonitorBoxes);

                mTxtBlksList.Add(mProcutterProcess.GetLogicalChildCollection<TextBlock>());
                mProcutterBoxes = mProcutterProcess.GetLogicalChildCollection<TextBox>();
                mTxtBoxesList.Add(mProcutterBoxes);

                // Setting index 1 then 0 raises SelectionChanged even when tab 0 is already
                // selected, so OnHMITabControlSelectionChanged fills mTxtBoxes with the first
                // tab's boxes.
                mHMITab.SelectedIndex = 1;
                mHMITab.SelectedIndex = 0;

                // WriteData returns before storing a connection until Loaded has run, so on a
                // first load the button starts disabled and a later WriteData pass enables it.
                mToggleBtn.IsEnabled = mNCRXComm != null;
            };
        }
        #endregion

        #region Public Methods
        public void WriteData(string fileName, NCRXComm NCRXComm)
        {
            if (mTxtBoxes == null) return;

            // The mapping is parsed only while mPfields is null or empty, so a file that yields
            // entries is read once and later edits to it are not picked up. The connection field
            // is assigned only on that same pass.
            if ((mPfields == null || mPfields.Count == 0) && File.Exists(fileName))
            {
                this.mNCRXComm = NCRXComm;
                string[] f = File.ReadAllLines(fileName);
                mPfields = new List<Tuple<string, int>>();
                foreach (string s in f)
                {
                    // Each line is expected as name-number: "ActiveCuttingHeads - 4" gives the key
                    // "ActiveCuttingHeads" and 4. A line with no dash, or with more than one dash
                    // such as a negative number, is skipped.
                    string[] t = s.Split('-');
                    if (t.Length != 2) continue;

                    string key = t[0].Trim();
                    string val = t[1].Trim();
                    // A second part that is not an integer makes int.Parse throw, which ends the
                    // parse with mPfields partly filled. Because the list is then not empty, the
                    // file is not read again.
                    int lInt = int.Parse(val);

                    // These three names become dedicated fields and are kept out of mPfields, so
                    // no text box lookup ever finds them.
                    if (key == "NozzleTemperature/Plasma") mTogglePField = lInt; else if (key == "MachineStatusReset") mResetPField = lInt; else if (key == "NozzleCleanOptions") mTogglePField2 = lInt; else mPfields.Add(new Tuple<string, int>(key, lInt));
                }
            }

            // An empty active list, as on a tab with no mapped section, skips the whole refresh.
            if (mPfields != null && mTxtBoxes.Count > 0)
            {
                // The reads and control updates are queued on the UI thread, so WriteData can be
                // called from another thread. The lambda uses the connection passed to this call,
                // not the stored field.
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    mToggleBtn.IsEnabled = mNCRXComm != null;
                    double lReal = -1;
                    var headTuple = mPfields.FirstOrDefault(x => x.Item1 == "ActiveCuttingHeads");
                    if (headTuple != null)
                    {
                        lReal = -1;
                        NCRXComm.ReadPField(headTuple.Item2, ref lReal);
                        // The value becomes the head selector's index, which
                        // OnHeadsSelectionChanged reads as 0 none, 1 head 1, 2 head 2, 3 both.
                        // Convert.ToInt32 rounds, so a reading of 2.0 selects index 2.
                        mHeads.SelectedIndex = Convert.ToInt32(lReal);
                    }

                    for (int i = 0; i < mTxtBoxes.Count; i++)
                    {
                        TextBox lTxtBox = mTxtBoxes[i];
                        if (lTxtBox.Tag == null) continue;

                        // Reset before each read so the previous box's value is not what gets
                        // passed in.
                        lReal = -1;
                        var tup = mPfields.FirstOrDefault(x => x.Item1 == mTxtBoxes[i].Tag.ToString());
                        if (tup != null)
                        {
                            NCRXComm.ReadPField(tup.Item2, ref lReal);
                            // "0.##" keeps at most two decimals and drops trailing zeros: 3.14159
                            // shows as 3.14 and 5.0 as 5.
                            lTxtBox.Text = lReal.ToString("0.##");
                        }
                    }

                    double lRealPgm = -1;
                    if (mTogglePField != -1)
                    {
                        NCRXComm.ReadPField(mTogglePField, ref lRealPgm);
                        // Only a value of exactly 1 checks the toggle; any other value unchecks
                        // it.
                        mToggleBtn.IsChecked = lRealPgm == 1;
                    }
                    if (mTogglePField2 != -1)
                    {
                        NCRXComm.ReadPField(mTogglePField2, ref lRealPgm);
                        // 0 selects the cut-length mode with a mm unit. Any other value shows the
                        // pierce-count label with no unit.
                        bool bChecked = lRealPgm == 0;
                        mNozzCleanTxt.Text = bChecked ? "Cut length" : "Number of pierce";
                        mNozzCleanUnit.Text = bChecked ? "mm" : "";
                    }
                }));
            }
        }
        #endregion

        #region Event Handlers
        /// <summary>
        /// Index 0 hides everything tagged Head1 or Head2, 1 hides Head2 elements, 2 hides Head1
        /// elements, and 3 shows all tagged elements; untagged elements are never touched. Hidden
        /// keeps each element's layout space, so the rest of the panel does not shift. Reset
        /// buttons are changed only in the index-0 case, where those with a Tag starting with Head
        /// are hidden.
        /// </summary>
        private void OnHeadsSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            int iHeadIndx = mHeads.SelectedIndex;
            bool bHead1 = iHeadIndx == 1;
            bool bHead2 = iHeadIndx == 2;
            bool bBoth = iHeadIndx == 3;
            bool bNone = iHeadIndx == 0;

            if (bHead1)
            {
                foreach (var txtBlk in mTxtBlksList)
                {
                    foreach (var lTxtBlk in txtBlk)
                    {
                        if (lTxtBlk.Tag == null) continue;
                        string n = lTxtBlk.Tag.ToString();
                        lTxtBlk.Visibility = n.StartsWith("Head2") ? Visibility.Hidden : Visibility.Visible;
                    }
                }
                foreach (var b in mTxtBoxesList)
                {
                    foreach (var lTxtBox in b)
                    {
                        if (lTxtBox.Tag == null) continue;
                        string n = lTxtBox.Tag.ToString();
                        lTxtBox.Visibility = n.StartsWith("Head2") ? Visibility.Hidden : Visibility.Visible;
                    }
                }
            }
            else if (bHead2)
            {
                foreach (var txtBlk in mTxtBlksList)
                {
                    foreach (var h in txtBlk)
                    {
                        if (h.Tag == null) continue;
                        string n = h.Tag.ToString();
                        h.Visibility = n.StartsWith("Head1") ? Visibility.Hidden : Visibility.Visible;
                    }
                }
                foreach (var b in mTxtBoxesList)
                {
                    foreach (var t in b)
                    {
                        if (t.Tag == null) continue;
                        string n = t.Tag.ToString();
                        t.Visibility = n.StartsWith("Head1") ? Visibility.Hidden : Visibility.Visible;
                    }
                }
            }
            else if (bBoth)
            {
                foreach (var txtBlk in mTxtBlksList)
                {
                    foreach (var he in txtBlk)
                    {
                        if (he.Tag == null) continue;
                        he.Visibility = Visibility.Visible;
                    }
                }
                foreach (var b in mTxtBoxesList)
                {
                    foreach (var y in b)
                    {
                        if (y.Tag == null) continue;
                        y.Visibility = Visibility.Visible;
                    }
                }
            }
            else if (bNone)
            {
                foreach (var txtBlk in mTxtBlksList)
                {
                    foreach (var he in txtBlk)
                    {
                        if (he.Tag == null) continue;
                        string n = he.Tag.ToString();
                        he.Visibility = (n.StartsWith("Head1") || n.StartsWith("Head2")) ? Visibility.Hidden : Visibility.Visible;
                    }
                }
                foreach (var b in mTxtBoxesList)
                {
                    foreach (var y in b)
                    {
                        if (y.Tag == null) continue;
                        string n = y.Tag.ToString();
                        y.Visibility = (n.StartsWith("Head1") || n.StartsWith("Head2")) ? Visibility.Hidden : Visibility.Visible;
                    }
                }
                foreach (var btns in mResetBtns)
                {
                    foreach (var h in btns)
                    {
                        if (h.Tag == null) continue;
                        string n = h.Tag.ToString();
                        h.Visibility = n.StartsWith("Head") ? Visibility.Hidden : Visibility.Visible;
                    }
                }
            }
        }

        private void OnHMITabControlSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (mPgmStatuxBoxes == null) return; // volgorde van mTxtBlksList: ProgramStatus, MachineStatus, ProcessMonitor, ProcutterProcess
            int iHMITabIndx = mHMITab.SelectedIndex;

            // Tab 0 holds a nested tab where 0 is program status and 1 is machine status. Any
            // other index on either control leaves the list empty, which WriteData treats as
            // nothing to refresh.
            mTxtBoxes = new List<TextBox>();
            if (iHMITabIndx == 0)
            {
                int iMacMonTabIndx = mMacMonTab.SelectedIndex;
                if (iMacMonTabIndx == 0) mTxtBoxes.AddRange(mPgmStatuxBoxes); else if (iMacMonTabIndx == 1) mTxtBoxes.AddRange(mMacSettersBoxes);
            }
            else if (iHMITabIndx == 1) mTxtBoxes.AddRange(mProcessMonitorBoxes);
            else if (iHMITabIndx == 2) mTxtBoxes.AddRange(mProcutterBoxes);
        }

        private void OnResetClick(object sender, RoutedEventArgs e)
        {
            // Without a live connection the click does nothing, not even show the password prompt.
            if (mNCRXComm == null || !mNCRXComm.IsConnected) return;

            // A small modal prompt built in code. Enter in the password box or the Ok button sets
            // DialogResult to true; closing it any other way gives no true result, and nothing is
            // written.
            Window wnd = new Window
            {
                Title = "Reset Authentication",
                WindowStartupLocation = WindowStartupLocation.CenterScreen,
                ResizeMode = ResizeMode.NoResize,
                Width = 310,
                Height = 130,
                ShowInTaskbar = false
            };

            StackPanel sp = new StackPanel { Margin = new Thickness(5) };
            StackPanel sp2 = new StackPanel { Margin = new Thickness(5), Orientation = Orientation.Horizontal };
            TextBlock txtBlk = new TextBlock { Text = "Enter Password", Height = 25, FontSize = 17 };
            sp2.Children.Add(txtBlk);

            PasswordBox psw = new PasswordBox { Width = 150, Height = 25, Margin = new Thickness(5, 0, 0, 0), VerticalContentAlignment = VerticalAlignment.Center, HorizontalAlignment = HorizontalAlignment.Stretch };
            psw.PreviewKeyDown += (s, t) => { if (t.Key == Key.Enter) { wnd.DialogResult = true; wnd.Close(); t.Handled = true; } };
            sp2.Children.Add(psw);
            sp.Children.Add(sp2);

            Button btn = new Button { Content = "Ok", FontSize = 17, Height = 30, HorizontalAlignment = HorizontalAlignment.Right, Width = 50, Margin = new Thickness(10) };
            btn.Click += (s, t) => { wnd.DialogResult = true; wnd.Close(); };
            sp.Children.Add(btn);
            wnd.Content = sp;

            if (wnd.ShowDialog() == true)
            {
                string pass = psw.Password;
                if (string.IsNullOrWhiteSpace(pass))
                {
                    MessageBox.Show("Enter password to reset the corresponding value.", "Error", MessageBoxButton.OK);
                }
                else
                {
                    // The password is compared with a fixed literal, case-sensitively.
                    if (pass == "ResetOk")
                    {
                        Button btnReset = sender as Button;
                        // The trailing digits of the clicked button's Tag become the value written
                        // to the reset field. A Tag ending in 3 writes 3, and a Tag with no
                        // trailing digits writes nothing.
                        Regex r = new Regex("\\d+$");
                        var m = r.Match(btnReset.Tag.ToString());
                        if (m.Success) mNCRXComm.WritePField(mResetPField, int.Parse(m.Value));
                    }
                    else
                    {
                        MessageBox.Show("Wrong password. Please enter valid password to reset the corresponding value.", "Error", MessageBoxButton.OK);
                    }
                }
            }
        }

        private void OnToggleBtnChecked(object sender, RoutedEventArgs e)
        {
            if (mTxtBlksList == null) return;
            // Index 2 is the process monitor section, whose tagged label and unit switch between
            // the nozzle temperature and plasma readings.
            var nozzS = mTxtBlksList[2].FirstOrDefault(x => x.Tag != null && x.Tag.ToString() == "NozzleTemperature/PlasmaTxt");
            var nozzU = mTxtBlksList[2].FirstOrDefault(x => x.Tag != null && x.Tag.ToString() == "NozzleTemperature/PlasmaUnit");

            bool? bChecked = mToggleBtn.IsChecked;
            // An indeterminate state counts as unchecked.
            bool bChecked_ = bChecked.GetValueOrDefault();

            // Without a connection nothing is written and the labels stay as they are.
            if (mNCRXComm != null)
            {
                // The new state is written as 1 or 0 and read back. The labels change only if the
                // controller reports the same state; otherwise they keep the previous mode.
                mNCRXComm.WritePField(mTogglePField, bChecked_ ? 1 : 0);
                double dChecked = -1;
                mNCRXComm.ReadPField(mTogglePField, ref dChecked);
                bool bNewChecked = dChecked == 1d;
                if (bChecked_ != bNewChecked) return;

                if (nozzS != null) nozzS.Text = bChecked_ ? "Nozzle Temperature" : "Plasma";
                if (nozzU != null) nozzU.Text = bChecked_ ? "°C" : "%";
            }
        }
        #endregion
    }
}

/*
 * Diagnostics menu with one button per command. Each button's Tag holds its ECmd, and a single
 * Execute handler parses the tag back and acts on it. Most commands open another window or dialog.
 * Loading a backup extracts a chosen zip and replaces the matching folders under the application's
 * data folder. The oscillator command brings an already running external window to the front.
 * mButtons keeps every button, so OnClosed can detach Execute from each.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using CUILib;

namespace Vulcan
{
    public class DiagnosticsWnd : Window
    {
        /// <summary>
        /// Win32 calls used only by ShowWnd, to restore a minimized window and activate it.
        /// </summary>
        [DllImport("user32.dll", EntryPoint = "IsIconic")]
        private static extern bool IsIconic(IntPtr handle);
        [DllImport("user32.dll", EntryPoint = "SetForegroundWindow")]
        private static extern int SetForegroundWindow(IntPtr handle);
        [DllImport("user32.dll", EntryPoint = "ShowWindow")]
        private static extern bool ShowWindow(IntPtr handle, int nCmdShow);

        private List<Button> mButtons;

        public DiagnosticsWnd()
        {
            var vEName = UILib.EVNames.DiagnosticsWnd;
            Name = vEName.ToString();
            Style = ResUtils.GetResource("VulcanDialog") as Style;
            Topmost = true;
            var sp = new StackPanel();
            mButtons = new List<Button>();
            var btns = new List<ECmd>() {
                ECmd.PFieldParameter,
                ECmd.ErrorLogBook,
                ECmd.LoadBackUp,
                ECmd.SaveBackUp,
                ECmd.License,
                ECmd.OscillatorData,
                ECmd.LoadPLC,
            };
            // Inserting at index 2 places this button third, right after the error logbook, and
            // only for one laser cut head type.
            if (PelbeRex.MLib.PLCOptions.LaserCutHeadType == PelbeRex.PLCOptions.ELaserCutHeadType.TrumpfKL59)
                btns.Insert(2, ECmd.LumiMeasureLogBook);
            btns.ForEach(x => sp.Children.Add(MakeButton(x)));
            Content = sp;
        }

        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);
            mButtons?.ForEach(a => a.Click -= Execute);
        }

        private void Execute(object sender, RoutedEventArgs e)
        {
            // A minimized window is restored before it is activated, so it is visible once it
            // comes to the front.
            void ShowWnd(IntPtr hWnd)
            {
                if (IsIconic(hWnd))
                    ShowWindow(hWnd, 9); // SW_RESTORE = 9
                SetForegroundWindow(hWnd);
            }
            var main = Application.Current.MainWindow;
            // Tag was set to the enum value in MakeButton. Its name round-trips through ToString
            // and Enum.Parse back to the same ECmd.
            var code = (ECmd)Enum.Parse(typeof(ECmd), (sender as Button).Tag.ToString());
            switch (code)
            {
                case ECmd.PFieldParameter:
                    // Opened with Show, so the diagnostics window stays usable. The dialogs below
                    // use ShowDialog and block until they close.
                    var pfwnd = new PFieldDisplay()
                    { Owner = main };                    
                    pfwnd.Show();
                    break;

                case ECmd.ErrorLogBook:
                case ECmd.LumiMeasureLogBook:
                    // One dialog serves both logbooks; the flag selects the measurement logbook.
                    var lview = new ErrorLogDlg(code == ECmd.LumiMeasureLogBook) { Owner = main };
                    lview.ShowDialog();
                    break;

                case ECmd.LoadBackUp:
                    var d = new FileOpenDlg(ECmd.LoadBackUp.X(), CAMLib.Lib.ProgramBackUpPath, "*.zip", false) { MultiSelect = false };
                    var vEName = UILib.EVNames.LoadBackUp;
                    d.Name = vEName.ToString();
                    var tpath = "";
                    if (d.ShowDialog() == true)
                    {
                        try
                        {
                            if (d.SelectedFiles.Any())
                            {
                                var path = d.SelectedFiles.First();
                                // Cuts the path at its first ".zip". For example,
                                // "...\BackUp_9-05-07.zip" becomes "...\BackUp_9-05-07", the
                                // folder beside the archive where it is extracted.
                                tpath = path.Split(".zip")[0];
                                var appdata = @"C:\ProgramData\Lanmetec\Vulcan";
                                // Any leftover folder is cleared first, because ExtractToDirectory
                                // without overwrite throws when a file already exists.
                                if (Directory.Exists(tpath))
                                    Directory.Delete(tpath, true);
                                ZipFile.ExtractToDirectory(path, tpath);
                                var dirs = Directory.GetDirectories(tpath);
                                // At least one top-level folder must end in data, programs or log,
                                // ignoring case. If none does, the throw reaches the outer catch
                                // and shows the load error. Every top-level folder is then copied,
                                // not only those three.
                                if (!dirs.Any(x => x.EndsWith("data", System.StringComparison.InvariantCultureIgnoreCase) ||
                                    x.EndsWith("programs", System.StringComparison.InvariantCultureIgnoreCase) || 
                                    x.EndsWith("log", System.StringComparison.InvariantCultureIgnoreCase)))
                                    throw new Exception();
                                foreach (var dir in dirs)
                                {
                                    // Each extracted folder is copied to the folder with the same
                                    // name under the data folder.
                                    var x = Path.Combine(appdata, System.IO.Path.GetFileName(dir));
                                    // Each restored folder replaces the existing one completely
                                    // rather than being merged into it. The existing one is moved
                                    // aside and put back if the copy fails, and the load stops
                                    // there as failed.
                                    var old = x + ".old";
                                    if (Directory.Exists(x))
                                        Directory.Move(x, old);
                                    try
                                    {
                                        CAMLib.Lib.CopyDirectory(dir, x);
                                        if (Directory.Exists(old))
                                            Directory.Delete(old, true);
                                    }
                                    catch (Exception ex)
                                    {
                                        PromptBox.Alert(ex.Message, null, iWarn: PromptBox.EType.Error);
                                        CAMLib.Log.Error(CAMLib.Log.EModule.Diagnostics, "Messge: " + ex.Message + ", Stack: " + ex.StackTrace);
                                        if (Directory.Exists(old))
                                        {
                                            if (Directory.Exists(x))
                                                Directory.Delete(x, true);
                                            Directory.Move(old, x);
                                        }
                                        // The rethrow reaches the outer catch, so the user sees
                                        // this exception's message and then the general load
                                        // error. Folders replaced in earlier iterations keep their
                                        // restored contents.
                                        throw;
                                    }
                                }
                                // Shown only after every folder has been copied without an
                                // exception.
                                PromptBox.Alert(EMsg.LoadBackup.X(), null);

                            }
                        }
                        catch (Exception)
                        {
                            PromptBox.Alert(EMsg.LoadBackupError.X(), null,
                                iWarn: PromptBox.EType.Error);
                        }

                        // The extracted folder is removed whether the restore succeeded or failed.
                        if (Directory.Exists(tpath))
                            Directory.Delete(tpath, true);
                    }
                    break;

                case ECmd.SaveBackUp:
                    new BackupDlg() { Owner = main }.ShowDialog();
                    break;

                case ECmd.License:
                    new LicenseDlg() { Owner = main }.ShowDialog();
                    break;

                case ECmd.OscillatorData:
                    // First searches browser windows whose address bar shows a fixed address, then
                    // falls back to a second fixed process name.
                    bool found = false;
                    var processes = Process.GetProcessesByName("chrome");
                    foreach (var p in processes)
                    {
                        if (p.MainWindowHandle != IntPtr.Zero)
                        {
                            var browser = AutomationElement.FromHandle(p.MainWindowHandle);
                            // UI Automation finds the address bar by its accessible name, and the
                            // Value pattern reads its text. The text must equal the address
                            // exactly.
                            var urlElement = browser.FindFirst(TreeScope.Descendants, new PropertyCondition(AutomationElement.NameProperty, "Address and search bar"));
                            if (urlElement != null)
                            {
                                var url = (string)urlElement.GetCurrentPropertyValue(ValuePattern.ValueProperty);
                                if (url == "192.168.3.230")
                                {
                                    ShowWnd(p.MainWindowHandle);
                                    found = true;
                                    // This break leaves only the foreach. found then skips the
                                    // fallback search through the switch's break below.
                                    break;
                                }
                            }
                        }
                    }
                    if (found)
                        break;

                    processes = Process.GetProcessesByName("laserapplication");
                    // Used only if exactly one such process runs. Zero processes or several lead
                    // to the error alert.
                    if (processes.Length == 1)
                    {
                        ShowWnd(processes[0].MainWindowHandle);
                        found = true;
                    }
                    if (!found)
                        PromptBox.Alert(EMsg.MissingOscillatorData.X(), null, false, PromptBox.EType.Error);
                    break;

                case ECmd.LoadPLC:
                    LoadPLCDlg.Init();
                    break;

                default:
                    break;
            }

        }

        private Button MakeButton(ECmd cmd)
        {
            // The command's text gets its first character upper-cased, for example "license"
            // becomes "License".
            var str = cmd.X();
            Button b = new Button()
            {
                MinWidth = 400,
                MinHeight = 40,
                Margin = new Thickness(10),
                Content = str.First().ToString().ToUpper() + str.Substring(1),
                Tag = cmd,
                FontSize = UILib.Size24,
            };
            b.Click += Execute;
            mButtons.Add(b);
            return b;
        }
    }
}

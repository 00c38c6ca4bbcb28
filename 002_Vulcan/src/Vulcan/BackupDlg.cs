/*
 * A dialog for saving a backup. Three check boxes choose the data, log and program folders. On OK,
 * CreateBackup zips the chosen folders into one archive named by time, inside a subfolder named by
 * day under the backup path, and then reports the archive location. Cancel and OK both close the
 * dialog through CreateBackup.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using CAMLib;
using CUILib;
using Log = CAMLib.Log;

namespace Vulcan
{
    internal class BackupDlg : Window
    {
        OKCancel mOKCancel;
        CheckBox mData, mLog, mPgm;

        public BackupDlg()
        {
            var dp = new DockPanel() { Width = 170 };
            var lbl = new Label
            {
                Content = ECmd.SaveBackUp.X(),
                Style = ResUtils.GetResource("DlgCaptionLabel") as Style
            };
            dp.Children.Add(lbl);
            DockPanel.SetDock(lbl, Dock.Top);
            mData = AddCheckBox(ECmd.Data, dp);
            mLog = AddCheckBox(ECmd.Log, dp);
            mPgm = AddCheckBox(ECmd.Programs, dp);
            mOKCancel = new OKCancel();
            mOKCancel.Clicked += CreateBackup;
            dp.Children.Add(mOKCancel);
            Content = dp;

            var vEName = UILib.EVNames.BackupDlg;
            Name = vEName.ToString();

            if (Experimental.IsSingleBorderActive)
                WindowStyle = WindowStyle.SingleBorderWindow;
            Style = ResUtils.GetResource("VulcanDialog") as Style;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
            Topmost = true;
        }

        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);
            if (mOKCancel != null)
                mOKCancel.Clicked -= CreateBackup;
        }

        private void CreateBackup(bool iOK)
        {
            if (iOK)
            {
                string path = "";
                DateTime date = DateTime.Now;
                if (!Directory.Exists(Lib.ProgramBackUpPath))
                    Directory.CreateDirectory(Lib.ProgramBackUpPath);
                // The day folder's name uses the German short-date pattern (day.month.year with
                // dots). The name therefore does not depend on the user's current culture
                // settings.
                if (!Directory.Exists(path = Path.Combine(Lib.ProgramBackUpPath, date.ToString("d", CultureInfo.CreateSpecificCulture("de-DE")))))
                    Directory.CreateDirectory(path);
                // "H-mm-ss" gives an hour without zero padding, for example 9-05-07. Several
                // backups on the same day therefore differ only by this suffix. The path has no
                // extension here; the message below shows it with .zip appended.
                path += "\\BackUp_" + date.ToString("H-mm-ss");
                List<string> paths = new();
                if (mData.IsChecked.GetValueOrDefault())
                    paths.Add(Lib.ProgramDataPath);
                if (mLog.IsChecked.GetValueOrDefault())
                    paths.Add(Lib.ProgramLogPath);
                if (mPgm.IsChecked.GetValueOrDefault())
                    paths.Add(Lib.ProgramsPath);
                // If no box is checked, no archive is written and no message appears. The day
                // folder has already been created by then, and the dialog still closes.
                if (paths.Count > 0)
                {
                    Log.ZipContents(paths, path);
                    PromptBox.Alert("Contents are successfully backed up in " + path + ".zip.");
                }
            }
            // This runs for OK and Cancel alike, so the dialog never stays open after either
            // button.
            Close();
        }

        /// <summary>
        /// Each box starts unchecked and is docked to the top. The boxes therefore stack in the
        /// order they are added, below the caption.
        /// </summary>
        static CheckBox AddCheckBox(ECmd cmd, DockPanel dp)
        {
            CheckBox btn = new CheckBox
            {
                Margin = new Thickness(10),
                Content = cmd.X(),
                FontSize = UILib.Size17,
            };
            dp.Children.Add(btn);
            DockPanel.SetDock(btn, Dock.Top);
            return btn;
        }
    }
}

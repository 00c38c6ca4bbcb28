using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using CAMLib;
using CUILib;
using Flux.API;

namespace Vulcan
{
    /// <summary>
    /// Job creation from the DXF files selected in Create mode: the parts are nested on a sheet of the
    /// cut machine, and the sheet, laser page (material, thickness) and CAM settings are edited through
    /// the dialogs the layout editor uses. Edit hands the layout to the layout editor through
    /// ModeChanged, which gives it back edited through UpdateJobLayout; SaveLayouts saves it as a
    /// program and closes with true.
    /// </summary>
    public class JobSettings : Window
    {
        public JobSettings(List<string> files)
        {
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
            Background = UILib.CtrlsPageBgrd;
            Foreground = UILib.MacSettingsInnerTxt;
            Style = ResUtils.GetResource("VulcanDialog") as Style;
            // The job is named after its first part and starts on the default sheet and the
            // machine's first laser page.
            var sheet = new SheetInfo(1);
            mLayout = new Layout(Settings.CutMac)
            {
                Name = Path.GetFileNameWithoutExtension(files[0]),
                SheetSize = sheet.Size,
                SheetMargin = sheet.Margin
            };
            if (Settings.CutMac.LaserDB.Pages.FirstOrDefault() is LaserDBPage page)
            {
                mLayout.Config.LaserPage = page;
                mLayout.Config.MaterialName = page.MatrlName;
                mLayout.Config.Thickness = page.Thickness;
            }
            mLayout.AddParts([.. files]);
            mLayout.Renest();

            var panel = new DockPanel();
            Content = panel;
            mToolbar = new VerticalToolbar { Width = 80, Cmds = [.. mCmds.Select(a => a.ToS())] };
            mToolbar.Click += OnToolbarClick;
            panel.Children.Add(mToolbar);
            DockPanel.SetDock(mToolbar, Dock.Right);
            var title = new TextBlock
            {
                Text = ECmd.CreateJob.X(),
                FontFamily = UILib.BigFont,
                FontSize = UILib.Size24,
                Margin = new Thickness(10, 5, 0, 0),
                Foreground = UILib.TextBrush
            };
            panel.Children.Add(title);
            DockPanel.SetDock(title, Dock.Top);
            panel.Children.Add(mInfo = new TextBlock { FontSize = UILib.Size17, Margin = new Thickness(10), MinWidth = 400 });
            ShowInfo();
        }

        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);
            mToolbar.Click -= OnToolbarClick;
        }

        /// <summary>
        /// Raised with the program-list command (2 = Edit) and the job's layout; HomePage saves the
        /// layout as a .fxlyt and runs the command on it.
        /// </summary>
        public event Action<int, Layout> ModeChanged;

        /// <summary>
        /// Takes the layout back from the layout editor.
        /// </summary>
        public void UpdateJobLayout(Layout lyt)
        {
            mLayout = lyt;
            ShowInfo();
        }

        void OnToolbarClick(int id)
        {
            Point pos = mToolbar.Position;
            switch (mCmds[id])
            {
                case ECmd.LaserDB:
                    // material, thickness and the rest of the laser page
                    if (mLayout.Config.LaserPage == null)
                    {
                        PromptBox.Alert(EMsg.MissingLaserPage.X());
                        break;
                    }
                    new ConfigureLaserDB(mLayout) { Owner = this }.ShowDialog();
                    break;
                case ECmd.PartSettings:
                    // sheet size and margin, grain, part gap, vaporize
                    var partSettings = new PartSettings(mLayout) { Owner = this, Left = pos.X, Top = pos.Y, Topmost = true };
                    partSettings.Closed += (s, t) => ShowInfo();
                    partSettings.Show();
                    break;
                case ECmd.ContourSettings:
                    new LayoutSettingsDlg(mLayout.SettingsCAM)
                    {
                        Owner = this,
                        Left = pos.X,
                        Top = pos.Y,
                        Topmost = true,
                        Settings = [new(EMsg.ContourMicrojointWidth, "WirejointWidth"),
                            new(EMsg.ScrapCutGridSize, "Laser.ScrapGridSize"),
                            new(EMsg.ScrapCutAppLength, "Laser.ScrapGridAppLength")]
                    }.Show();
                    break;
                case ECmd.ReCompute:
                    mLayout.Renest();
                    break;
                case ECmd.Edit:
                    ModeChanged?.Invoke(2, mLayout);
                    break;
                case ECmd.Cancel:
                    DialogResult = false;
                    break;
                case ECmd.SaveLayouts:
                    mLayout.Filename = Path.Combine(Lib.ProgramsPath, Path.ChangeExtension(mLayout.Name, ".fxlyt"));
                    mLayout.Save();
                    // A DIN left by an earlier edit would be run instead of the saved layout; it is
                    // made again from the layout when the program is first loaded.
                    string din = Path.Combine(Lib.ProgramsPath, "DINs", Path.GetFileNameWithoutExtension(mLayout.Filename) + "." + Settings.CutMac.NCExtension);
                    if (File.Exists(din))
                        File.Delete(din);
                    DialogResult = true;
                    return;
            }
            ShowInfo();
        }

        void ShowInfo() => mInfo.Text = string.Join("\n",
            $"{EMsg.Name.X()}: {mLayout.Name}",
            $"{EMsg.Parts.X()}: {string.Join(", ", mLayout.Parts.Select(a => a.Part.Info.Name))}",
            $"{EMsg.SheetSize.X()}: {mLayout.SheetSize}",
            $"{EMsg.Material.X()}: {mLayout.MatlName}, {EMsg.Thickness.X()}: {mLayout.Config.Thickness}");

        readonly ECmd[] mCmds = [ECmd.LaserDB, ECmd.PartSettings, ECmd.ContourSettings, ECmd.ReCompute,
            ECmd.Edit, ECmd.Cancel, ECmd.SaveLayouts];
        readonly VerticalToolbar mToolbar;
        readonly TextBlock mInfo;
        Layout mLayout;
    }
}

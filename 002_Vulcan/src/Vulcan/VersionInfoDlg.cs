/*
 * Shows a read-only window listing the version strings of Vulcan, FluxCore, SmartCore, the PLC and
 * the OEM PLC. The caption is docked at the top and the OK/Cancel bar at the bottom, so the stack
 * of version rows fills the space between them. Either button simply closes the window. Each row
 * is built by CreateVersionRow, and the Clicked handler attached here is removed in OnClosed.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using CAMLib;
using CUILib;

namespace Vulcan
{
    // Dlg for showing info abt Vulcan, FluxCore, SmartCore, PLC, OEM PLC versions
    class VersionInfoDlg : Window
    {
        OKCancel mOKCancel;

        public VersionInfoDlg()
        {
            Name = UILib.EVNames.VersionInfoDlg.ToString();
            if (Experimental.IsSingleBorderActive)
                WindowStyle = WindowStyle.None;
            Style = ResUtils.GetResource("VulcanDialog") as Style;
            WindowStartupLocation = WindowStartupLocation.CenterScreen;
            Topmost = true;
            DockPanel mainP = new DockPanel() { Width = 550 };
            Label lbl = new Label() { Content = ECmd.Version.X(), Style = ResUtils.GetResource("DlgCaptionLabel") as Style };
            mainP.Children.Add(lbl);
            DockPanel.SetDock(lbl, Dock.Top);
            mOKCancel = new OKCancel() { HasDiagnosticButton = false };
            mOKCancel.Clicked += CloseDlg;
            DockPanel.SetDock(mOKCancel, Dock.Bottom);
            mainP.Children.Add(mOKCancel);
            var sP = new StackPanel();
            sP.Children.Add(CreateVersionRow(EMsg.Vulcan.X(),Settings.Version));
            sP.Children.Add(CreateVersionRow(EMsg.FluxCore.X(), Flux.API.Sys.FluxVersion));
            sP.Children.Add(CreateVersionRow(EMsg.SmartCore.X(), Lib.FirmwareVersion));
            sP.Children.Add(CreateVersionRow(EMsg.PLC.X(), Lib.PLCVersion));
            sP.Children.Add(CreateVersionRow(EMsg.OEMPLCVersion.X(), Lib.OEMPLCVersion, false));
            // In a DockPanel the last child fills the remaining space, so the rows are added after
            // the top and bottom children.
            mainP.Children.Add(sP);
            Content = mainP;
        }

        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);
            if(mOKCancel!=null)
                mOKCancel.Clicked -= CloseDlg;
        }

        /// <summary>
        /// Both OK and Cancel end here; the flag is ignored and no DialogResult is set.
        /// </summary>
        void CloseDlg(bool iOK)
        {
            Close();
        }

        /// <summary>
        /// Builds one row: the label sits in a fixed 120-wide column on the left, with the value
        /// beside it in the unit-text colour. Below them comes a thin rule in the window's
        /// foreground colour, unless iLine is false. The OEM PLC row passes false, so the last row
        /// has no rule.
        /// </summary>
        StackPanel CreateVersionRow(string str, string str2, bool iLine = true)
        {
            var spMain = new StackPanel();
            var sP = new StackPanel() { Orientation = Orientation.Horizontal };
            var tb = new TextBlock() { Text = str, FontSize = UILib.Size17, Margin = new Thickness(5), HorizontalAlignment = HorizontalAlignment.Left, Width = 120 };
            sP.Children.Add(tb);
            var tb2 = new TextBlock() { Text = str2, FontSize = UILib.Size17, Margin = new Thickness(5), HorizontalAlignment = HorizontalAlignment.Right, Foreground = UILib.MacSettingsUnitTxt };
            sP.Children.Add(tb2);
            spMain.Children.Add(sP);
            if (iLine)
                spMain.Children.Add(new RLine(Foreground, 0.5) { HorizontalAlignment = HorizontalAlignment.Stretch });
            return spMain;
        }
    }
}

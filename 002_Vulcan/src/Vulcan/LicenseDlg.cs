/*
 * Shows the current license (serial key, expiry date and licensee) and lets the user renew or
 * release it through Permit. SetContent builds the layout once. For a floating license it stops
 * after the info panel, so the two buttons and their handlers exist only otherwise. Both handlers
 * show a toast while the asynchronous Permit.Update runs, report failures through RaiseError, and
 * always remove the toast in finally. A successful update rebuilds the info rows through Refresh.
 */
using CUILib;
using EnterpriseVulcan;
using System;
using System.Net.NetworkInformation;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Vulcan
{
    /// <summary>
    /// 授权管理界面
    /// </summary>
    class LicenseDlg : Window
    {
        /// <summary>
        /// OKCancel按钮
        /// </summary>
        OKCancel mOKCancel;

        /// <summary>
        /// 存放机床功能信息
        /// </summary>
        StackPanel mPanel;

        /// <summary>
        /// 更新授权
        /// </summary>
        Button mUpdateLicense;

        /// <summary>
        /// 释放授权
        /// </summary>
        Button mReleaseLicense;

        public LicenseDlg()
        {
            if (Experimental.IsSingleBorderActive)
                WindowStyle = WindowStyle.SingleBorderWindow;
            Style = ResUtils.GetResource("VulcanDialog") as Style;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
            Topmost = true;

            SetContent();
        }

        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);

            // For a floating license the buttons were never created, so each handler is detached
            // only if it was attached.
            if (mOKCancel != null)
                mOKCancel.Clicked -= CloseDlg;

            if (mUpdateLicense != null)
                mUpdateLicense.Click -= UpdateLicense;

            if (mReleaseLicense != null)
                mReleaseLicense.Click -= ReleaseLicense;
        }

        /// <summary>
        /// 配置属性:内容
        /// </summary>
        /// <param name="a"></param>
        /// <param name="b"></param>
        /// <param name="iLine"></param>
        /// <returns></returns>
        StackPanel AddContent(string a, string b, bool iLine = true)
        {
            // Builds one row: a label 120 wide, then the value as the last DockPanel child, which
            // fills the remaining width and is right-aligned within it. An optional thin separator
            // line follows.
            var DPanel = new StackPanel();

            //整个标签
            var contentPanel = new DockPanel();

            void AddChildren(UIElement elem)
            {
                contentPanel.Children.Add(elem);
                DockPanel.SetDock(elem, Dock.Right);
            }

            var tb1 = new TextBlock
            {
                Text = a,
                FontSize = UILib.Size17,
                Margin = new Thickness(5),
                TextAlignment = TextAlignment.Left,
                Width = 120
            };

            contentPanel.Children.Add(tb1);

            //右边值
            var tb2 = new TextBlock
            {
                Text = b,
                FontSize = UILib.Size17,
                Margin = new Thickness(5),
                TextAlignment = TextAlignment.Right,
                Foreground = UILib.MacSettingsUnitTxt
            };

            AddChildren(tb2);

            DPanel.Children.Add(contentPanel);

            if (iLine)
            {
                var line = new RLine(UILib.MacSettingsInnerTxt, 0.5, true);
                line.HorizontalAlignment = HorizontalAlignment.Stretch;
                DPanel.Children.Add(line);
            }

            return DPanel;
        }

        /// <summary>
        /// 关闭窗口
        /// </summary>
        /// <param name="iOK"></param>
        void CloseDlg(bool iOK)
        {
            // OK and Cancel both just close the window; iOK is ignored.
            Close();
        }

        /// <summary>
        /// 授权信息
        /// </summary>
        /// <returns></returns>
        StackPanel GetLicenseInfo()
        {
            var panel = new StackPanel();
            panel.Children.Add(AddContent(EMsg.SerialKey.X(), Permit.SerialKey));

            var expiryDate = Permit.ExpiryDate;

            //永久授权的更新时间为4000天
            var daysUnit = (expiryDate - DateTime.Today).Days;
            // An expiry more than 4000 days away shows as "-"; e.g. 5000 days ahead gives "-"
            // while 30 days ahead gives the short date.
            string expireInfo = daysUnit > 4000 ? "-" : expiryDate.ToShortDateString();
            panel.Children.Add(AddContent(EMsg.ExpiryDate.X(), expireInfo));

            panel.Children.Add(AddContent(EMsg.LicensedTo.X(), Permit.LicensedTo, false));
            return panel;
        }

        /// <summary>
        /// 显示异常消息
        /// </summary>
        /// <param name="e"></param>
        /// <param name="reason"></param>
        static void RaiseError(Exception e, string reason)
        {
            // Message priority is Permit.LastError text, then the exception message, then a
            // connection hint if both are empty, with the reason always in front.
            var msg = Permit.LastError.ToMsg();
            if (string.IsNullOrEmpty(msg))
                msg = e.Message;
            Toast.Error($"{reason} {(string.IsNullOrEmpty(msg) ? EMsg.CheckInternetConnection.X() : msg)}");
        }

        /// <summary>
        /// 刷新授权界面
        /// </summary>
        void Refresh()
        {
            // Relies on the info panel being mPanel's first child, ahead of the buttons added in
            // SetContent.
            mPanel.Children.RemoveAt(0);
            mPanel.Children.Insert(0, GetLicenseInfo());
        }

        /// <summary>
        /// 释放授权(异步执行)
        /// </summary>
        async void ReleaseLicense(object sender, RoutedEventArgs e)
        {
            // Release asks for confirmation first; answering no does nothing.
            if (!PromptBox.AskYesNo(EMsg.ConfirmLicenseRelease.X(), false))
                return;

            try
            {
                Toast.Show(EMsg.ReleasingLicense.X());

                // Update(true) releases the license; on success the toast is cleared before the
                // success alert. A false result only has its toast cleared in finally.
                if (await Permit.Update(true))
                {
                    Toast.Kill();
                    PromptBox.Alert(EMsg.ReleaseSuccess.X(), this, false, PromptBox.EType.Success);
                }
            }
            catch (Exception e1)
            {
                RaiseError(e1, EMsg.ReleaseLicenseFailed.X());
            }
            finally
            {
                Toast.Kill();
            }
        }


        /// <summary>
        /// 按钮:样式
        /// </summary>
        /// <param name="content"></param>
        /// <returns></returns>
        Button GetButton(string content)
        {
            // Shared look for the license buttons: fixed 180 by 30, centred, with 10 above each.
            var button = new Button();
            button.Content = content;
            button.Height = 30;
            button.Width = 180;
            button.FontSize = UILib.Size19;
            button.HorizontalAlignment = HorizontalAlignment.Center;
            button.Margin = new Thickness(0, 10, 0, 0);
            button.Style = ResUtils.GetResource("RoundedBtnStyle") as Style;
            return button;
        }

        /// <summary>
        /// 界面:设置
        /// </summary>
        void SetContent()
        {
            //界面:框体
            var bool0 = Permit.IsFloating; //是否是非授权版本的浮动授权
            
            // A floating license gets a shorter dialog (210 instead of 300), since no buttons are
            // added.
            var dPanel = new DockPanel() { Width = 360, Height = bool0 ? 210 : 300 };
            Content = dPanel;

            //标签:Licenses
            var label = new Label()
            {
                Content = ECmd.License.X(),
                Style = ResUtils.GetResource("DlgCaptionLabel") as Style
            };

            dPanel.Children.Add(label);
            DockPanel.SetDock(label, Dock.Top);

            //Button:取消、确定
            mOKCancel = new OKCancel(false);
            mOKCancel.Clicked += CloseDlg;
            DockPanel.SetDock(mOKCancel, Dock.Bottom);
            dPanel.Children.Add(mOKCancel);

            //Panel:授权信息
            mPanel = new StackPanel();
            mPanel.Add(GetLicenseInfo());
            // Added after the top label and bottom OKCancel, mPanel is the last child and fills
            // the space between them.
            dPanel.Children.Add(mPanel);

            //--------授权更新、释放--------
            if (bool0)
                return;

            //Button:更新授权
            mUpdateLicense = GetButton(ECmd.UpdateLicense.X());
            mUpdateLicense.Click += UpdateLicense;
            mPanel.Children.Add(mUpdateLicense);

            //Button:释放授权
            mReleaseLicense = GetButton(ECmd.ReleaseLicense.X());
            mReleaseLicense.Click += ReleaseLicense;
            mPanel.Children.Add(mReleaseLicense);
        }


        /// <summary>
        /// 更新授权
        /// </summary>
        async void UpdateLicense(object sender, RoutedEventArgs e)
        {
            try
            {
                Toast.Show(EMsg.UpdatingLicense.X());

                // Update(false) renews the license; only a true result rebuilds the info rows so
                // they re-read Permit.
                if (await Permit.Update(false))
                    Refresh();
            }
            catch (Exception e1)
            {
                RaiseError(e1, EMsg.LicenseUpdateFailed.X());
            }
            finally
            {
                Toast.Kill();
            }
        }
    }
}

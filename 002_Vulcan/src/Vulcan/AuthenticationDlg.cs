/*
 * Asks the user for a password in a small modal window and reports whether it was accepted. The
 * caller passes the caption, shows the window, then reads Password. A true DialogResult comes
 * either from the OK button or from pressing Enter in the password box, while Cancel closes the
 * window with no result set. Handlers hooked in the constructor and in Init are unhooked again in
 * OnClosed.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using CUILib;

namespace Vulcan
{
    // A Window to authenticate service login
    class AuthenticationDlg : Window
    {
        string mTitle;
        PasswordBox mPwdBox;
        OKCancel mOKCancel;
        public AuthenticationDlg(string title)
        {
            if (Experimental.IsSingleBorderActive)
                WindowStyle = WindowStyle.None;
            Style = ResUtils.GetResource("VulcanDialog") as Style;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
            Topmost = true;
            mTitle = title;
            // Init must run before Loaded fires, because SetFocus relies on mPwdBox already
            // existing.
            Init();
            Loaded += SetFocus;
        }

        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);
            if (mOKCancel != null)
                mOKCancel.Clicked -= SetDlgRes;
            Loaded -= SetFocus;
            if (mPwdBox != null)
                mPwdBox.PreviewKeyDown -= OnPswdKeyDown;
        }


        void Init()
        {
            StackPanel main = new StackPanel() { Width = 440};
            Content = main;
            // Title
            var lbl = new Label() { Content = mTitle, Style = ResUtils.GetResource("DlgCaptionLabel") as Style, Margin = new Thickness(0,0,0,20) };
            main.Children.Add(lbl);
            // EnterPwd
            var labelP = new StackPanel() { Margin = new Thickness(5), Orientation = Orientation.Horizontal };
            var tb1 = new TextBlock() { Text = ETxt.EnterPwd.X(), FontFamily = UILib.BigFont, FontSize = UILib.Size20, MinHeight = 30, VerticalAlignment = VerticalAlignment.Center };
            labelP.Children.Add(tb1);
            mPwdBox = new PasswordBox() { Margin = new Thickness(10, 0, 0, 0), VerticalContentAlignment = VerticalAlignment.Center, 
                                           HorizontalAlignment = HorizontalAlignment.Stretch, MinHeight = 30, MinWidth = 270,
                    VerticalAlignment = VerticalAlignment.Center, FontSize = UILib.Size20 };
            mPwdBox.PreviewKeyDown += OnPswdKeyDown;
            labelP.Children.Add(mPwdBox);
            main.Children.Add(labelP);
            // OK, Cancl
            mOKCancel = new OKCancel() { Margin = new Thickness(0,20,0,0)};
            mOKCancel.Clicked += SetDlgRes;
            main.Children.Add(mOKCancel);
        }

        private void OnPswdKeyDown(object s, KeyEventArgs t)
        {
            // Enter is caught in the tunnelling PreviewKeyDown, so it is seen before the
            // PasswordBox handles it, and marking it handled stops it from travelling further.
            // Setting DialogResult requires that the window was opened with ShowDialog, because
            // WPF throws otherwise.
            if (t.Key != Key.Enter) return;
            DialogResult = true;
            Close();
            t.Handled = true;
        }

        /// <summary>
        /// OK and Cancel both end here, but only OK sets DialogResult to true, so Cancel leaves
        /// ShowDialog returning false.
        /// </summary>
        void SetDlgRes(bool iOK)
        {
            if (iOK)
                DialogResult = true;
            Close();
        }

        void SetFocus(object s, EventArgs e)
        {
            mPwdBox.Focus();
        }

        /// <summary>
        /// The value is read from the PasswordBox itself, so it can still be read after the window
        /// has closed.
        /// </summary>
        public string Password { get { return mPwdBox.Password; } }
    }
}

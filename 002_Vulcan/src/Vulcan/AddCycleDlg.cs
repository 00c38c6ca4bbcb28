/*
 * A modal choice between two shapes, rectangle or circle, offered as radio buttons above an
 * OK/Cancel bar. On OK, SetValues copies each button's checked state into IsRectangle and IsCircle
 * and sets DialogResult. On Cancel, both properties keep their earlier values. Once loaded, the
 * window moves left by its own width. OnClosed removes the handlers that the constructor and Init
 * attached.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using CAMLib;
using CUILib;

namespace Vulcan
{
    public class AddCycleDlg : Window
    {
        OKCancel mOkCancel;
        RadioButton mRect, mCircle;
        /// <summary>
        /// Starts true to match the rectangle button, which is the only one created checked. Cancel
        /// leaves this default in place.
        /// </summary>
        public bool IsRectangle { get; private set; } = true;
        public bool IsCircle
        {
            get;
            private set;
        }
        public AddCycleDlg()
        {
            WindowStartupLocation = WindowStartupLocation.Manual;
            Background = UILib.CtrlBgrd;
            Style = ResUtils.GetResource("VulcanDialog") as Style;
            Init();
            DataContext = this;
            Loaded += SetMargin;
        }
        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);
            Loaded -= SetMargin;
            if (mOkCancel != null)
                mOkCancel.Clicked -= SetValues;
        }

        void Init()
        {
            DockPanel dp = new DockPanel { Width = 250 };
            RadioButton AddBtn(ECmd cmd)
            {
                // Both buttons share one parent panel and have no GroupName, so WPF makes them
                // mutually exclusive. Checking one unchecks the other.
                RadioButton btn = new RadioButton
                {
                    Content = cmd.X(),
                    Margin = new Thickness(10),
                    IsChecked = cmd == ECmd.Rectangle,
                    FontSize = 17,
                };
                dp.Children.Add(btn);
                DockPanel.SetDock(btn, Dock.Top);
                return btn;
            }
            Content = dp;
            mRect = AddBtn(ECmd.Rectangle);
            mCircle = AddBtn(ECmd.Circle);
            mOkCancel = new OKCancel();
            mOkCancel.Clicked += SetValues;
            // The OK/Cancel bar is added last with no dock set, so the DockPanel's last-child fill
            // gives it the remaining space below the radio buttons.
            dp.Children.Add(mOkCancel);

        }

        void SetMargin(object sender, RoutedEventArgs e)
        {
            // ActualWidth is known only after layout, so the shift waits for Loaded. It puts the
            // window's right edge where its left edge was first placed.
            Left -= ActualWidth;
        }

        void SetValues(bool iOK)
        {
            // On a window shown with ShowDialog, setting DialogResult also closes it, for both OK
            // and Cancel.
            DialogResult = iOK;
            if (iOK)
            {
                IsRectangle = mRect.IsChecked.GetValueOrDefault();
                IsCircle = mCircle.IsChecked.GetValueOrDefault();
            }
        }
    }
}

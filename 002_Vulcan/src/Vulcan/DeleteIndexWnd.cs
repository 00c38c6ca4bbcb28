/*
 * A modal dialog that shows a caption, a prompt and a combo box of integers. Each change of
 * selection stores the chosen integer in SelectedIndex. OK or Cancel sets DialogResult, which also
 * closes the dialog.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using CUILib;

namespace Vulcan
{
    public class DeleteIndexWnd : Window
    {
        ComboBox mCBox;
        OKCancel mOKCancel;

        /// <summary>
        /// Holds the selected item's value, not its position. For items {3, 7, 9}, choosing the
        /// second entry gives 7.
        /// </summary>
        public int SelectedIndex { get; private set; }

        public DeleteIndexWnd(string title, string text, IEnumerable<int> items)
        {
            if (Experimental.IsSingleBorderActive)
                WindowStyle = WindowStyle.SingleBorderWindow;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
            Style = ResUtils.GetResource("VulcanDialog") as Style;
            Topmost = true;
            Init(title, text, items);
        }

        protected override void OnClosed(System.EventArgs e)
        {
            base.OnClosed(e);
            if (mOKCancel != null)
                mOKCancel.Clicked -= SetDlgRes;
            if (mCBox != null)
                mCBox.SelectionChanged -= SetSelectedIndex;
        }
        void Init(string title, string text, IEnumerable<int> items)
        {
            DockPanel dp = new DockPanel();
            Content = dp;
            var lbl = new Label
            {
                Content = title,
                Style = ResUtils.GetResource("DlgCaptionLabel") as Style
            };
            dp.Children.Add(lbl);
            DockPanel.SetDock(lbl, Dock.Top);
            mOKCancel = new OKCancel();
            mOKCancel.Clicked += SetDlgRes;
            dp.Children.Add(mOKCancel);
            // The bar docks to the bottom. The prompt text gets the DockPanel's default dock,
            // Left, and the combo box, added last, fills the rest.
            DockPanel.SetDock(mOKCancel, Dock.Bottom);
            var cs = new TextBlock
            {
                Text = text,
                FontSize = UILib.Size17,
                Margin = new Thickness(10),
            };
            dp.Children.Add(cs);
            mCBox = new ComboBox
            {
                ItemsSource = items,
                FontSize = UILib.Size17,
                Margin = new Thickness(10),
            };
            dp.Children.Add(mCBox);
            // The handler is attached before the first item is selected, so that initial selection
            // already fires SetSelectedIndex. SelectedIndex then holds the first value even if the
            // user never touches the box.
            mCBox.SelectionChanged += SetSelectedIndex;
            mCBox.SelectedIndex = 0;
        }
        private void SetDlgRes(bool iOK)
        {
            DialogResult = iOK;
        }

        void SetSelectedIndex(object s, SelectionChangedEventArgs e)
        {
            var cbox = s as ComboBox;
            // Convert.ToInt32 on a null item gives 0, so a cleared selection stores 0.
            var res = System.Convert.ToInt32(cbox.SelectedItem);
            SelectedIndex = res;
        }
    }
}

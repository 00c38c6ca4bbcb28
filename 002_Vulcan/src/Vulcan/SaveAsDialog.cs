/*
 * Prompts for a name in a single text box above an OK/Cancel bar; the window is owned by the
 * application's main window, centred on it and kept topmost. Every text change copies the box's
 * text into FilePath. Either button closes the window and then raises OnOkCancelClicked, with true
 * for OK and false for Cancel, so listeners read FilePath after the window has closed. Handlers
 * attached in the constructor and in Init are detached again in OnClosed.
 */
using System;
using System.Windows;
using System.Windows.Controls;

using CUILib;

namespace Vulcan
{
    public class SaveAsDialog : Window
    {
        #region Private Fields

        TextBox mTxtBox;
        OKCancel mOKCancel;

        #endregion

        #region Constructor
        public SaveAsDialog()
        {
            Name = UILib.EVNames.SaveAsDlg.ToString();

            if (Experimental.IsSingleBorderActive)
                WindowStyle = WindowStyle.None;

            Style = ResUtils.GetResource("VulcanDialog") as Style;
            Topmost = true;
            Owner = Application.Current.MainWindow;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
            Init();
            // Focus is set on Loaded rather than here, because the text box can only take focus
            // once the window's visual tree is loaded.
            Loaded += SetFocus;
        }

        #endregion

        #region Event Handlers

        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);
            Loaded -= SetFocus;
            if (mOKCancel != null)
                mOKCancel.Clicked -= OnOKCancelClick;

            if (mTxtBox != null)
                mTxtBox.TextChanged -= SetFilePath;
        }

        void OnOKCancelClick(bool iOK)
        {
            // Close runs before the event, so a subscriber that reads FilePath or opens another
            // window does so with this dialog already closed. The event fires for both buttons,
            // and iOK tells them apart.
            Close();
            OnOkCancelClicked?.Invoke(iOK);
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Stays null until the user edits the text, so pressing OK without ever touching the box
        /// reports null.
        /// </summary>
        public string FilePath { get; private set; }

        #endregion

        #region Private Methods
        void Init()
        {
            var root = new DockPanel()
                           {
                               Width = 300,
            };
            Content = root;

            // 1. Input box
            StackPanel sp = new()
                                {
                                    Orientation = Orientation.Horizontal,
                                    Margin = new Thickness(10)
                                };

            var tBlk = new TextBlock()
                           {
                               FontSize = UILib.Size19,
                               Height = UILib.Size30,
                               TextAlignment = TextAlignment.Right,
                               Text = EMsg.SaveAs.X(),
                               FontFamily = UILib.BigFont,
                               Margin = new(35,7,0,0),
                               VerticalAlignment = VerticalAlignment.Center
                           };
            sp.Children.Add(tBlk);

            mTxtBox = new TextBox()
                           {
                               FontSize = UILib.Size19,
                               Height = UILib.Size30,
                               Width = 120,
                               TextAlignment = TextAlignment.Left,
                               FontFamily = UILib.BigFont,
                               Margin = new(15,7,0,0),
                               VerticalAlignment = VerticalAlignment.Center
            };
            mTxtBox.TextChanged += SetFilePath;
            sp.Children.Add(mTxtBox);

            // 2. OKCancel
            mOKCancel = new OKCancel();
            mOKCancel.Clicked += OnOKCancelClick;
            // OKCancel is added before the input row and docked to the bottom; the row, added
            // last, fills the remaining space as the DockPanel's last child.
            root.Children.Add(mOKCancel);
            DockPanel.SetDock(mOKCancel, Dock.Bottom);

            root.Children.Add(sp);
        }

        void SetFilePath(object sender, RoutedEventArgs e)
        {
            // Assigned on every text change, so FilePath mirrors the box's current text, including
            // after the box is cleared.
            FilePath = mTxtBox.Text;
        }

        void SetFocus(object sender, RoutedEventArgs e)
        {
            mTxtBox.Focus();
        }
        #endregion

        #region Public Event

        public event Action<bool> OnOkCancelClicked;

        #endregion

    }
}

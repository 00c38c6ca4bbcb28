/*
 * Builds a registration dialog in code and registers the program with the name and serial the user
 * types. The constructor applies the window style and calls Init, which lays out the caption, an
 * information text and a grid holding both text boxes, the Register and Cancel buttons and a
 * hidden error line. Register runs TryRegister, which checks both inputs locally before calling
 * Permit.Register. Success sets DialogResult to true and closes the window, a false result shuts
 * the whole application down, and an exception keeps the dialog open with an error shown. Cancel
 * also ends the application, and OnClosed detaches both button handlers.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

using CAMLib;
using CUILib;
using EnterpriseVulcan;

namespace Vulcan
{
    public class ActivateVulcan : Window
    {
        public ActivateVulcan()
        {
            if (Experimental.IsSingleBorderActive) WindowStyle = WindowStyle.SingleBorderWindow;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
            Style = ResUtils.GetResource("VulcanDialog") as Style;

            Init();
        }
        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);

            // Detaches the handlers that Init attached, so the buttons no longer hold references
            // to this window after it closes.
            if (mRegister != null) mRegister.Click -= OnClick;
            if (mCancel != null) mCancel.Click -= CloseApp;
        }

        private void CloseApp(object sender, RoutedEventArgs e)
        {
            // Ends the whole application with exit code 0, not just this dialog.
            Application.Current.Shutdown(0);
        }
        private void Init()
        {
            mDockPanel = new DockPanel { Width = 600, Height = 340 };
            mDockPanel.Margin = new Thickness(20, 10, 20, 10);
            Content = mDockPanel;

            // The negative margin cancels the panel's 20/10 margin, so the caption runs out to the
            // edges of the window.
            Label title = new()
            {
                Style = ResUtils.GetResource("DlgCaptionLabel") as Style,
                Content = EMsg.RegisterVulcan.X(),
                FontSize = UILib.Size27,
                FontWeight = FontWeights.Bold,
                Margin = new Thickness(-20, -10, -20, 0)
            };
            // mr docks to the top, so the caption and then the information text stack in the order
            // they are added.
            mr(title);
            mr(new TextBlock
            {
                Text = EMsg.RegistrationInfo.X(),
                FontSize = UILib.Size24,
                TextWrapping = TextWrapping.Wrap,
                Margin = new Thickness(0, 20, 0, 0)
            });

            Grid grid = new()
            {
                Margin = new Thickness(0, 20, 0, 0)
            };
            // The grid is the last child added without a dock, so the DockPanel's default
            // last-child fill gives it the space left below the two text elements.
            mDockPanel.Children.Add(grid);

            //add the rows & cols
            for (int i = 0; i < 4; ++i)
                grid.RowDefinitions.Add(new RowDefinition());
            for (int i = 0; i < 2; ++i)
                grid.ColumnDefinitions.Add(new ColumnDefinition());
            // Column 0 is fixed at 200 pixels for the right-aligned labels, and column 1 takes the
            // remaining width.
            grid.ColumnDefinitions[0].Width = new GridLength(200);

            //top => registered user
            var tb = GetTextBlock(EMsg.RegisteredTo.X());
            grid.Children.Add(tb);
            mRegisteredTo = GetTextBox();
            grid.Children.Add(mRegisteredTo);
            Grid.SetColumn(mRegisteredTo, 1);

            //bot => serial
            var sn = GetTextBlock(EMsg.SerialNumber.X());
            grid.Children.Add(sn);
            Grid.SetRow(sn, 1);
            mSerial = GetTextBox();
            grid.Children.Add(mSerial);
            Grid.SetRow(mSerial, 1);
            Grid.SetColumn(mSerial, 1);

            //button
            DockPanel rowPanel = new();
            grid.Children.Add(rowPanel);
            Grid.SetRow(rowPanel, 2);
            Grid.SetColumn(rowPanel, 1);

            mRegister = GetButton(ECmd.Register.X());
            mRegister.Click += OnClick;
            rowPanel.Children.Add(mRegister);
            mCancel = GetButton(ECmd.Cancel.X());
            mCancel.Click += CloseApp;
            rowPanel.Children.Add(mCancel);

            //err msg at the bottom
            grid.RowDefinitions[3].Height = GridLength.Auto;
            // Row 3 is Auto-sized, so while this text is collapsed it takes no height; rows 0 to 2
            // keep the default star height and share the rest.
            mError = new TextBlock
                {
                    FontSize = UILib.Size17,
                    Foreground = UILib.MacSettingsUnitTxt,
                    Visibility = Visibility.Collapsed
                };
            grid.Children.Add(mError);
            Grid.SetRow(mError, 3);
            Grid.SetColumnSpan(mError, 2);
        }
        private void OnClick(object sender, RoutedEventArgs e)
        {
            TryRegister();
        }

        private Button GetButton(string txt)
        {
            return new Button
            {
                Content = txt,
                Height = 40,
                Width = 200,
                FontSize = UILib.Size24,
                Margin = new Thickness(10, 0, 0, 0)
            };
        }
        private TextBlock GetTextBlock(string txt)
        {
            return new TextBlock
            {
                Text = txt,
                FontSize = UILib.Size24,
                TextAlignment = TextAlignment.Right
            };
        }
        private TextBox GetTextBox()
        {
            return new TextBox
            {
                Margin = new Thickness(10, 0, 0, 0),
                Height = 35
            };
        }
        private void SetError(string message)
        {
            mError.Visibility = Visibility.Visible;
            mError.Text = message;
        }
        private void TryRegister()
        {
            string registeredTo = mRegisteredTo.Text;
            if (string.IsNullOrWhiteSpace(registeredTo))
            {
                SetError(EMsg.InvalidUser.X());
                mRegisteredTo.Focus();
                return;
            }
            // Only letters and digits are counted, so separators are ignored:
            // "ABCD-EFGH-IJKL-MNOP" gives 16 and passes, while 15 or 18 characters fail. The raw
            // text, separators included, is what gets passed to Permit.Register.
            var characters = mSerial.Text.Where(a => char.IsDigit(a) || char.IsLetter(a)).ToList();
            if (characters.Count != 20 && characters.Count != 16)
            {
                SetError(EMsg.InvalidSerialNo.X());
                mSerial.Focus();
                return;
            }

            // The toast stays visible while Register blocks, and the finally block hides it with
            // null whatever the outcome.
            Toast.Show(EMsg.Registering.X());
            try
            {
                bool registered = Permit.Register(mRegisteredTo.Text, mSerial.Text);
                if (registered)
                {
                    DialogResult = true;
                    Close();
                }
                else
                {
                    Application.Current.Shutdown(0);
                }
            }
            catch (Exception ex)
            {
                // Prefers the message built from Permit.LastError and falls back to the
                // exception's own message when that text is blank.
                string lastErr = Extensions.ToMsg(Permit.LastError);
                SetError(string.IsNullOrWhiteSpace(lastErr) ? ex.Message : lastErr);
            }
            finally
            {
                Toast.Show((string)null);
            }
        }
        /// <summary>
        /// Adds an element to the outer panel docked at the top; it is used for the elements above
        /// the grid.
        /// </summary>
        private void mr(UIElement elem)
        {
            mDockPanel.Children.Add(elem);
            DockPanel.SetDock(elem, Dock.Top);
        }

        private DockPanel mDockPanel;
        private TextBlock mError;
        private TextBox mRegisteredTo, mSerial;

        private Button mRegister, mCancel;
    }
}

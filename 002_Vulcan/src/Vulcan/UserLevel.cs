/*
 * A modal login dialog where the user picks a role (Operator, Setter, Programmer) from a combo box
 * and, for roles other than Operator, types a password. UserRole follows the selection, and the
 * password row is hidden while Operator is selected. A confirmation can come from the footer's
 * Done, from the Enter key through PreviewKeyDown, or from the on-screen keyboard's Enter while
 * the password box is loaded. Each confirmation ends in CheckPassword, which compares the typed
 * password with mUserAndPassword, keyed by the role's display text, and sets DialogResult. A wrong
 * password gives a false result and an error alert.
 */
using CAMLib;
using CUILib;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Vulcan
{
   public class UserLevel : Window
   {
      public UserLevel()
      {
         if (Experimental.IsSingleBorderActive)
            WindowStyle = WindowStyle.SingleBorderWindow;

         WindowStartupLocation = WindowStartupLocation.CenterOwner;
         Background = UILib.CtrlsPageBgrd;
         Style = ResUtils.GetResource("VulcanDialog") as Style;
         Topmost = true;
         Init();

         PreviewKeyDown += Verify;
         Loaded += SetFocus;
      }

      protected override void OnClosed(EventArgs e)
      {
         base.OnClosed(e);

         Loaded -= SetFocus;
         PreviewKeyDown -= Verify;

         if (mOKCancel != null)
            mOKCancel.Clicked -= SetResult;

         if (mComboBox != null)
            mComboBox.SelectionChanged -= SetUserRole;
      }

      #region Properties
      /// <summary>
      /// Set in Init from the initial selection and afterwards only by SetUserRole.
      /// </summary>
      public Lib.EUserRole UserRole { get; private set; }
      #endregion

      #region Methods
      void CheckPassword()
      {
         // The selected item is a KeyValuePair from the roles dictionary; its Key, the role's X()
         // text, is also the key into mUserAndPassword, so both tables must use the same texts.
         string role = ((KeyValuePair<string, Lib.EUserRole>)mComboBox.SelectedItem).Key;
         // A role missing from the table counts as a wrong password.
         bool right = mUserAndPassword.ContainsKey(role) ? mUserAndPassword[role] == mPasswordBox.Password : false;
         DialogResult = right;
         if (!right)
            PromptBox.Alert(EMsg.WrongPassword.X(), null, false, PromptBox.EType.Error);
      }

      void Init()
      {
         DockPanel dp = new() { Width = 440 };
         Content = dp;

         #region Local Functions
         void AddChild(UIElement elem)
         {
            dp.Children.Add(elem);
            DockPanel.SetDock(elem, Dock.Top);
         }

         #endregion

         Label caption = new()
         {
            Content = EMsg.UserLevel.X(),
            Style = ResUtils.GetResource("DlgCaptionLabel") as Style
         };

         AddChild(caption);

         Grid content = new() { Margin = new Thickness(10) };
         // Two rows and two columns: labels in a 150-wide column, inputs in a 250-wide column.
         for (int i = 0; i < 2; ++i)
         {
            content.RowDefinitions.Add(new());
            content.ColumnDefinitions.Add(new() { Width = new GridLength(i == 0 ? 150 : 250) });
         }

         void CreateTextBlock(string txt, int row, bool iPwd = false)
         {
            TextBlock txtBlock = new()
            {
               Text = txt,
               FontSize = 20,
               Margin = new Thickness(10),
               HorizontalAlignment = HorizontalAlignment.Right,
               Foreground = UILib.MacSettingsInnerTxt
            };

            content.Add(txtBlock);
            Grid.SetRow(txtBlock, row);

            if (iPwd)
            {
               mPasswordBlk = txtBlock;
               // At this point UserRole holds the first entry, Operator, so the label starts
               // collapsed, matching the password box, which is also created collapsed.
               mPasswordBlk.Visibility = UserRole == Lib.EUserRole.Operator ? Visibility.Collapsed : Visibility.Visible;
            }
         }

         CreateTextBlock(EMsg.User.X(), 0);

         Dictionary<string, Lib.EUserRole> roles = new()
         {
            { Lib.EUserRole.Operator.X(), Lib.EUserRole.Operator },
            { Lib.EUserRole.Setter.X(), Lib.EUserRole.Setter },
            { Lib.EUserRole.Programmer.X(), Lib.EUserRole.Programmer },
         };

         mComboBox = new()
         {
            ItemsSource = roles,
            DisplayMemberPath = "Key",
            SelectedValuePath = "Value",
            Margin = new Thickness(10),
            SelectedIndex = 0
         };

         Grid.SetColumn(mComboBox, 1);
         // The handler is attached after the initial SelectedIndex is applied, so UserRole is set
         // directly for that first selection.
         UserRole = ((KeyValuePair<string, Lib.EUserRole>)mComboBox.SelectedItem).Value;
         mComboBox.SelectionChanged += SetUserRole;
         content.Children.Add(mComboBox);

         CreateTextBlock(EMsg.Password.X(), 1, true);

         mPasswordBox = new()
         {
            Margin = new Thickness(10),
            Visibility = Visibility.Collapsed
         };

         // The keyboard's Enter is subscribed only while the password box is loaded and removed
         // when it unloads, so the type-level event stops calling this dialog afterwards.
         void LostFocus(object s, RoutedEventArgs t) => AlphaNumericKeyboard.OnEnterClick -= OnEnterClick;

         mPasswordBox.Loaded += OnLoaded;
         mPasswordBox.Unloaded += LostFocus;
         Grid.SetColumn(mPasswordBox, 1);
         Grid.SetRow(mPasswordBox, 1);
         content.Children.Add(mPasswordBox);

         #region Event Handlers
         void OnLoaded(object s, RoutedEventArgs t) => AlphaNumericKeyboard.OnEnterClick += OnEnterClick;
         #endregion

         AddChild(content);

         mOKCancel = new OKCancel();
         mOKCancel.Clicked += SetResult;
         AddChild(mOKCancel);
      }

      /// <summary>
      /// Enter on the on-screen keyboard counts as Done.
      /// </summary>
      private void OnEnterClick() => SetResult(true);

      private void SetFocus(object sender, RoutedEventArgs e)
      {
         // While Operator is selected the password box is collapsed, so this focus request has no
         // effect.
         mPasswordBox.Focus();
      }

      private void SetResult(bool iOK)
      {
         // Done checks the password; Cancel sets a false result.
         if (iOK)
            CheckPassword();
         else
            DialogResult = false;

         Close();
      }

      void SetUserRole(object s, SelectionChangedEventArgs e)
      {
         UserRole = ((KeyValuePair<string, Lib.EUserRole>)mComboBox.SelectedItem).Value;
         // Operator hides both the label and the box; any other role shows them.
         mPasswordBlk.Visibility = mPasswordBox.Visibility = UserRole == Lib.EUserRole.Operator ? Visibility.Collapsed : Visibility.Visible;
      }

      void Verify(object sender, KeyEventArgs e)
      {
         // Handled in the preview phase, so Enter is consumed before the focused control sees it.
         if (e.Key != Key.Enter)
            return;

         CheckPassword();
         Close();
         e.Handled = true;
      }
      #endregion

      #region Data
      /// <summary>
      /// Keys must match the role texts used in the roles dictionary; Operator maps to the empty
      /// string, which an untouched password box matches.
      /// </summary>
      Dictionary<string, string> mUserAndPassword = new()
      {
         { Lib.EUserRole.Operator.X(), "" },
         { Lib.EUserRole.Setter.X(), "<password>" },
         { Lib.EUserRole.Programmer.X(), "<password>" }
      };

      ComboBox mComboBox;
      OKCancel mOKCancel;
      PasswordBox mPasswordBox;
      TextBlock mPasswordBlk;
      #endregion
   }
}

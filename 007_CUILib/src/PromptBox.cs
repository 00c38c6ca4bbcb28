/*
 * Shows a modal message dialog with one text line per message line, an icon chosen by the dialog
 * type, and image buttons in a footer. YesNo dialogs get a cancel button on the left and a confirm
 * button on the right. Every other type gets a single confirm button. Both buttons close through
 * OnYesNoClicked, which turns the clicked button's IsDefault flag into the dialog result that
 * AskYesNo returns.
 */
using CAMLib;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace CUILib
{
   public class PromptBox : Window
   {
      const double ImageSize = 40;
      const double Gap = 10;

      /// <summary>
      /// The layout is chosen per type: YesNo changes the buttons, while Warning, Error, Info and
      /// Alert change the icon. Any other value shows the ! mark with a single button.
      /// </summary>
      public enum EType { YesNo, Alert, Info, Warning, Error, Success, Normal, Confirm, CONF, STAR }

      EType mType;

      static FontFamily sFont = UILib.PromptBoxFont;

      PromptBox(string message, EType type, bool overDialog, Window owner = null)
      {
         mType = type;
         WindowStyle = WindowStyle.ToolWindow;
         Style = ResUtils.GetResource("VulcanDialog") as Style;

         WindowStartupLocation = WindowStartupLocation.CenterOwner;
         Topmost = true;
         Name = "PromptBox";
         // overDialog only selects which of two backgrounds the window uses.
         Background = overDialog ? UILib.PromptBoxBgrd1 : UILib.PromptBoxBgrd2;

         var dp = new DockPanel { Background = UILib.PromptBoxBgrd4 };
         Content = dp;
         // With no owner given, the window is owned by Settings.WindowOwner. It is centred on that
         // owner, and the owner is activated again on close.
         Owner = owner != null ? owner : Settings.WindowOwner;

         // Children dock in the order added. The footer takes the bottom first, the rule line sits
         // above it, the message stack takes the top, and the icon, added last, fills what is
         // left.
         var footer = new DockPanel { Background = UILib.PromptBoxFooter, LastChildFill = true };
         dp.Children.Add(footer);
         DockPanel.SetDock(footer, Dock.Bottom);

         Closing += (object s, CancelEventArgs e) => { Owner?.Activate(); };

         var r = new RLine(UILib.PromptBoxRLine, 2, false) { Margin = new Thickness(-10, Gap + 5, -10, 0) };
         var bdr = new Border { BorderBrush = Brushes.Transparent, Child = r };
         dp.Children.Add(bdr);
         DockPanel.SetDock(bdr, Dock.Bottom);

         var bdr2 = new Border { BorderBrush = Brushes.Transparent, Margin = new Thickness(0, Gap + 5, 0, 0) };
         footer.Children.Add(bdr2);
         DockPanel.SetDock(bdr2, Dock.Right);

         Style s = ResUtils.GetResource("Res_ExpandOnClick") as Style;
         // In YesNo, this first button is the cancel button and has IsCancel. Otherwise it is the
         // confirm button and has IsDefault.
         bool isYesNo = mType == EType.YesNo;

         var imgYes = new Image
         {
            Source = ResUtils.GetImage(isYesNo ? "cancel.png" : "done.png"),
            Width = ImageSize,
            Height = ImageSize
         };
         var btn = new Button
         {
            Name = (isYesNo ? UILib.EVNames.BtnCancel : UILib.EVNames.BtnYes).ToString(),
            HorizontalAlignment = HorizontalAlignment.Right,
            Content = imgYes,
            Style = s,
         };
         if (isYesNo) { btn.HorizontalAlignment = HorizontalAlignment.Left; btn.IsCancel = true; }
         else btn.IsDefault = true;

         // Both buttons share this handler, and the result depends only on which button has
         // IsDefault.
         btn.PreviewMouseUp += OnYesNoClicked;

         footer.Children.Add(btn);
         DockPanel.SetDock(btn, Dock.Left);

         if (isYesNo)
         {
            imgYes = new Image
            {
               Source = ResUtils.GetImage("done.png"),
               Width = ImageSize,
               Height = ImageSize
            };

            btn = new Button
            {
               Name = UILib.EVNames.BtnYes.ToString(),
               HorizontalAlignment = HorizontalAlignment.Right,
               IsDefault = true,
               Content = imgYes,
               Style = s
            };
            footer.Children.Add(btn);
            DockPanel.SetDock(btn, Dock.Right);

            btn.PreviewMouseUp += OnYesNoClicked;
         }

         var sp = new StackPanel { MaxWidth = 600 };
         dp.Children.Add(sp);
         DockPanel.SetDock(sp, Dock.Top);

         // Each piece separated by \n becomes its own line. The lines do not wrap, and the stack
         // is limited to a width of 600.
         var arr = message.Split('\n');
         foreach (var t in arr)
         {
            sp.Children.Add(
               new TextBlock
               {
                  TextAlignment = TextAlignment.Left,
                  Text = t,
                  FontFamily = UILib.BigFont,
                  FontSize = 20,
                  Margin = new Thickness(0, 0, 0, Gap + 5),
                  TextWrapping = TextWrapping.NoWrap,
                  Foreground = UILib.MacSettingsInnerTxt
               });
         }

         if (type == EType.Warning)
         {
            var img = new Image
            {
               Source = ResUtils.GetImage("warning.png"),
               Width = ImageSize,
               Height = ImageSize,
               HorizontalAlignment = HorizontalAlignment.Right,
               Margin = new Thickness(ImageSize, 0, 0, 0)
            };
            dp.Children.Add(img);
            DockPanel.SetDock(btn, Dock.Right);
         }
         else if (type == EType.Error)
         {
            var img = new Image
            {
               Source = ResUtils.GetImage("error.png"),
               Width = ImageSize,
               Height = ImageSize,
               HorizontalAlignment = HorizontalAlignment.Right,
               Margin = new Thickness(ImageSize, 0, 0, 0)
            };
            dp.Children.Add(img);
            DockPanel.SetDock(btn, Dock.Right);
         }
         else if (type == EType.Info)
         {
            var img = new Image
            {
               Width = ImageSize,
               Height = ImageSize,
               HorizontalAlignment = HorizontalAlignment.Right,
               Margin = new Thickness(ImageSize, 0, 0, 0)
            };
            // The info image depends on the current theme.
            img.Source = Lib.IsLORMETORTheme ? ResUtils.GetImage("info2.png") : ResUtils.GetImage("info.png");
            dp.Children.Add(img);
            DockPanel.SetDock(btn, Dock.Right);
         }
         else
         {
            var txt = new TextBlock
            {
               TextAlignment = TextAlignment.Left,
               Text = type == EType.Alert ? "?" : "!",
               FontFamily = sFont,
               FontSize = 59,
               Margin = new Thickness(ImageSize, 0, 0, 0),
               Foreground = UILib.MacSettingsInnerTxt
            };
            dp.Children.Add(txt);
            DockPanel.SetDock(txt, Dock.Right);
         }
      }

      static bool Display(string message, Window owner, bool overDialog = false, EType type = EType.YesNo)
      {
         // Under test no window is shown and the answer is always yes.
         if (UILib.IsTesting) return true;
         var pb = new PromptBox(message, type, overDialog, owner);
         bool? b = pb.ShowDialog();
         // Closing the window without a button leaves the result null, which counts as no.
         return b.GetValueOrDefault();
      }

      void OnYesNoClicked(object sender, RoutedEventArgs e)
      {
         // The confirm button is the only one with IsDefault, so it yields true and the YesNo
         // cancel button yields false.
         DialogResult = (sender as Button).IsDefault;
         Close();
      }

      /// <summary>
      /// The answer is discarded. The type defaults to Alert, which gets a single confirm button.
      /// </summary>
      public static void Alert(string message, Window owner = null, bool overDialog = false, EType iWarn = EType.Alert) => Display(message, owner, overDialog, iWarn);
      /// <summary>
      /// Always a YesNo dialog, owned by Settings.WindowOwner because no owner is passed.
      /// </summary>
      public static bool AskYesNo(string message, bool overDialog = false) => Display(message, null, overDialog);
   }
}

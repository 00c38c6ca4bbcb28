/*
 * A footer bar for dialogs: a gray line on top and up to two image buttons, Cancel on the left and
 * Done on the right. A press is reported through Clicked, with true for Done and false for Cancel.
 * Each button stores its index in Tag, and the shared OnClick turns that index into the bool. The
 * Done button is kept in mOkBtn so IsOkEnabled can switch it on and off, while Cancel can be left
 * out through the constructor.
 */
using CAMLib;
using CUILib;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Vulcan
{
   public class OKCancel : DockPanel
   {
      /// <summary>
      /// The parameterless form shows both buttons.
      /// </summary>
      public OKCancel() : this(true)
      {
      }

      public OKCancel(bool showCancel)
      {
         #region Style
         Background = UILib.PromptBoxFooter;
         Height = 45;

         // Line
         RLine line = new(Brushes.Gray, 1, false);
         Children.Add(line);
         SetDock(line, Dock.Top);
         #endregion

         // Index 0 is Cancel and index 1 is Done; the Tag, button name, alignment and the bool
         // passed to Clicked all follow from this index.
         string[] titles = [ECmd.Cancel.ToS(), ECmd.Done.ToS()];
         List<Button> btns = new(2);

         #region Controls
         // Unhooks OnClick from every button created when the panel unloads; btns holds only the
         // buttons actually built.
         Unloaded += (s, e) => btns.ForEach((a) => a.Click -= OnClick);

         for (int i = 0; i < titles.Length; i++)
         {
            // With showCancel false, index 0 is skipped, so only Done is built and btns ends with
            // one entry.
            if (i == 0 && !showCancel)
               continue;

            Image img = new()
            {
               HorizontalAlignment = HorizontalAlignment.Center,
               Stretch = Stretch.Uniform,
               Height = 35,
               Width = 35,
               Source = ResUtils.GetImage(ResUtils.GetImageName(titles[i])),
            };

            Button btn = new()
            {
               Name = ((UILib.EVNames)Enum.Parse(typeof(UILib.EVNames), $"Btn{(i == 0 ? "Cancel" : "Done")}")).ToString(),
               Content = img,
               Margin = new Thickness(2, 0, 2, 0),
               Style = ResUtils.GetResource("Res_ExpandOnClick") as Style,
               Tag = i
            };

            // mOkBtn is assigned only here, and Done is never skipped, so IsOkEnabled always finds
            // a button.
            if (i == 1)
               mOkBtn = btn;

            btns.Add(btn);
            btn.Click += OnClick;
            _ = Children.Add(btn);

            // Buttons are added without SetDock, so they dock left; Done is the last child and
            // fills the remaining space, so its Right alignment pushes it to the far edge.
            btn.HorizontalAlignment = i == 0 ? HorizontalAlignment.Left : HorizontalAlignment.Right;
         }
         #endregion
      }

      public event Action<bool> Clicked;

      /// <summary>
      /// The footer has only Cancel and Done, no diagnostic button; dialogs that show none say so with false.
      /// </summary>
      public bool HasDiagnosticButton { get; set; }

      public bool IsOkEnabled
      {
         get { return miOkEnabled; }
         set
         {
            miOkEnabled = value;
            mOkBtn.IsEnabled = value;
         }
      }
      #region Data
      Button mOkBtn;

      #endregion

      #region EventHandlers
      /// <summary>
      /// Tag holds the button index, so Done (1) yields true and Cancel (0) yields false.
      /// </summary>
      void OnClick(object s, RoutedEventArgs e) => Clicked?.Invoke((int)(s as Button).Tag == 1);

      bool miOkEnabled = true;
      #endregion
   }
}

/*
 * A small topmost popup that shows the machine's speed override and lets the user change it with a
 * 0–120 slider or with Minus and Plus buttons. Both paths write the new value to Settings.Machine
 * and update the text block. The slider snaps to steps of 10 above 10, while the buttons step by 1
 * up to 10 and by 10 above it. After a button press, the value is read back from the machine and
 * pushed into the slider with its handler detached. Once loaded, the window moves left by its
 * width and up by half its height from the Left and Top it was given.
 */
using CAMLib;
using CUILib;
using System;
using System.Threading;
using System.Windows;
using System.Windows.Controls;

namespace Vulcan
{
   public class SpeedOverrideDialog : Window
   {
      public SpeedOverrideDialog()
      {
         Name = nameof(CUILib.UILib.EVNames.SpeedOverrideDialog);
         // Cached because SetMargin reads it after load to adjust the left shift.
         miSingleBorder = Experimental.IsSingleBorderActive;
         if (miSingleBorder)
            WindowStyle = WindowStyle.SingleBorderWindow;
         WindowStartupLocation = WindowStartupLocation.Manual;
         Topmost = true;
         Style = ResUtils.GetResource("VulcanDialog") as Style;

         mPanel = new DockPanel()
         {
            Width = 270,
            LastChildFill = false
         };

         Content = mPanel;
         Init();
         Loaded += SetMargin;
         MouseManager.CloseOnClickOutside(this);
      }

      protected override void OnClosed(EventArgs e)
      {
         base.OnClosed(e);
         Loaded -= SetMargin;

         if (mSlider != null)
            mSlider.ValueChanged -= OnSliderValueChanged;

         if (mToolBar != null)
            mToolBar.Click -= OnOverrideChanged;
      }

      #region Functions
      void AddChildren(UIElement elem)
      {
         mPanel.Children.Add(elem);
         DockPanel.SetDock(elem, Dock.Top);
      }

      void Init()
      {
         TextBlock GetTextBlock(string txt) => new()
         {
            FontSize = UILib.Size19,
            TextAlignment = TextAlignment.Right,
            Text = txt,
            FontFamily = UILib.BigFont,
            Margin = new Thickness(5)
         };

         IMachine machine = Settings.Machine;
         StackPanel st = new() { Orientation = Orientation.Horizontal };
         st.Children.Add(GetTextBlock(EMsg.SpeedOverride.X()));
         mOverrideTB = GetTextBlock(machine.GetSpeedOverride().ToS(0));
         st.Children.Add(mOverrideTB);
         AddChildren(st);

         mSlider = new()
         {
            Minimum = 0,
            Maximum = 120,
            Margin = new Thickness(5, 0, 5, 5),
            IsMoveToPointEnabled = true,
            Focusable = false
         };
         // The slider starts at the displayed text parsed back to a number, with 0 as the
         // fallback.
         mSlider.Value = mOverrideTB.Text.ToDouble(0);
         mSlider.ValueChanged += OnSliderValueChanged;
         AddChildren(mSlider);

         mToolBar = new(new[] { ECmd._unused_, ECmd._unused_, ECmd._unused_, ECmd.Minus, ECmd.Plus }, false)
         {
            HorizontalAlignment = HorizontalAlignment.Right
         };
         AddChildren(mToolBar);

         mToolBar.Click += OnOverrideChanged;
      }

      private void OnSliderValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
      {
         Slider sldr = sender as Slider;
         // Example: 47.3 gives rem 7.3, which is at least 5, so speed becomes 50; 43 gives rem 3,
         // so it becomes 40. Values at or below 10 are not snapped.
         double speed = Math.Round(sldr.Value, 2);

         if (speed > 10)
         {
            double rem = speed % 10;
            if (rem >= 5)
            {
               speed += 10 - rem;
               speed = Math.Ceiling(speed);
            }
            else
               speed -= rem;
         }
         // The cast truncates, so an unsnapped 7.8 becomes 7.
         int eSpeed = (int)speed;
         mOverrideTB.Text = eSpeed.ToString();
         Settings.Machine.SetSpeedOverride(eSpeed);
      }

      void OnOverrideChanged(ECmd cmd)
      {
         IMachine machine = Settings.Machine;
         double eSpeed = Math.Round(machine.GetSpeedOverride(), 2);

         switch (cmd)
         {
            case ECmd.Plus:
               // Examples: 8 goes to 9, 10 goes to 20. For Minus, 10 goes to 9 and 20 goes to 10.
               // No bound is applied here.
               eSpeed += eSpeed < 10 ? 1 : 10;
               break;

            case ECmd.Minus:
               eSpeed -= eSpeed <= 10 ? 1 : 10;
               break;

            default: return;
         }

         machine.SetSpeedOverride(eSpeed);

         // The text and slider show what the machine reports after a 100 ms pause on the calling
         // thread, not the requested eSpeed.
         Thread.Sleep(100);
         double speed = machine.GetSpeedOverride();
         mOverrideTB.Text = speed.ToS(0);

         // Detaching keeps the assignment from running OnSliderValueChanged, which would snap the
         // value and write it back to the machine.
         mSlider.ValueChanged -= OnSliderValueChanged;
         mSlider.Value = speed;
         mSlider.ValueChanged += OnSliderValueChanged;
      }

      void SetMargin(object sender, RoutedEventArgs e)
      {
         // With a single border the window shifts 10 less; for an ActualWidth of 270, Left moves
         // by 260 instead of 270.
         Left -= ActualWidth - (miSingleBorder ? 10 : 0);
         Top -= ActualHeight / 2;
      }
      #endregion

      #region Data
      DockPanel mPanel;
      Slider mSlider;
      bool miSingleBorder;
      HorizontalToolBar mToolBar;
      TextBlock mOverrideTB;

      #endregion
   }
}

/*
 * Shows short message windows and keeps at most one open through the static sIt, which each
 * constructor call replaces and Kill closes. Error(msg) shows a toast and pumps a nested
 * dispatcher frame for one second, so it returns only after the message has closed while the UI
 * stays responsive. Error(msg, ms) shows the toast modally and closes it from a timer. Show leaves
 * its toast open until the next toast or Kill, and does nothing while testing.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace CUILib;

public class Toast : Window
{
  public static void Error(string msg)
  {
    Kill();
    Toast t = new(msg);
    t.Show();
    // Waits one second while still processing window messages, then closes the toast.
    DispatcherFrame frame = new();
    DispatcherTimer wait = new() { Interval = TimeSpan.FromMilliseconds(1000) };
    wait.Tick += (s, e) =>
                 {
                   wait.Stop();
                   frame.Continue = false;
                 };
    wait.Start();
    Dispatcher.PushFrame(frame);
    Kill();
  }

  public static void Error(string msg, int milliseconds)
  {
    Kill();
    if (msg is null)
      return;
    Toast t = new(msg);
    // The timer's Kill closes the modal window, which lets ShowDialog return.
    DispatcherTimer timer = new() { Interval = TimeSpan.FromMilliseconds(milliseconds) };
    timer.Tick += (s, e) =>
                  {
                    Kill();
                    timer.Stop();
                    timer = null;
                  };
    timer.Start();
    t.ShowDialog();
  }

  public static void Kill()
  {
    if (sIt is not null)
    {
      sIt.Close();
      sIt = null;
    }
  }

  public static void Show(string msg, params object[] args)
  {
    if (UILib.IsTesting)
      return;

    Kill();
    if (msg is not null)
    {
      Toast t = new(string.Format(msg, args));
      t.Show();
    }
  }

  private Toast(string msg)
  {
    Style = ResUtils.GetResource("VulcanDialog") as Style;
    sIt = this;
    Topmost = true;
    Owner = Settings.WindowOwner;
    WindowStartupLocation = WindowStartupLocation.CenterScreen;
    Background = UILib.ToastBgrd;
    WindowStyle = WindowStyle.None;
    AllowsTransparency = true;

    Content = new TextBlock
              {
                Margin = new Thickness(MarginGap),
                Text = msg,
                FontFamily = UILib.BigFont,
                FontSize = TextSize,
                Foreground = UILib.ToastTxt,
                TextAlignment = TextAlignment.Center
              };
  }

  private const double TextSize = 25;
  private const double MarginGap = 10;

  private static Toast sIt;
}

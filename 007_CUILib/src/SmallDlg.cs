/*
 * Shows a one-line input window made of a text box followed by a done icon and a cancel icon.
 * OnMouseDown decides which icon was clicked purely by the horizontal click position relative to
 * the text box width. A click more than 45 units past the box cancels. A click between 15 and 45
 * units past it confirms, but only for non-blank text that passes IsValid, which subclasses
 * override.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace CUILib;

public class SmallDlg : Window
{
  public SmallDlg(string text)
  {
    bool isSingleBorder = Experimental.IsSingleBorderActive;
    if (isSingleBorder)
      WindowStyle = WindowStyle.SingleBorderWindow;
    Style = ResUtils.GetResource("VulcanDialog") as Style;
    Owner = Settings.WindowOwner;
    WindowStartupLocation = WindowStartupLocation.Manual;
    Topmost = true;
    Background = UILib.DlgBgrdBrush;
    Foreground = UILib.MacSettingsOuterTxt;
    Height = 48;

    StackPanel sp = new()
    {
      Orientation = Orientation.Horizontal,
      Margin = new Thickness(10)
    };

    Content = sp;

    mTextBox = new()
    {
      Width = 400,
      FontFamily = UILib.MonospacedFont,
      Text = text,
      Margin = new Thickness(0, 0, 10, 0)
    };

    sp.Children.Add(mTextBox);

    sp.Children.Add(new Image()
    {
      Source = ResUtils.GetImage("VerySmallDone.png"),
      Width = 30,
      Height = 30,
      Margin = new Thickness(0, 0, 10, 0)
    });

    sp.Children.Add(new Image()
    {
      Source = ResUtils.GetImage("VerySmallCancel.png"),
      Width = 30,
      Height = 30
    });

    Loaded += (s, e) =>
              {
                // Once its width is known, the window moves left by that width, so it ends left of
                // its given position; in single-border style the shift is 10 units smaller.
                Left -= this.ActualWidth - (isSingleBorder ? 10 : 0);

                Keyboard.Focus(mTextBox);
              };
  }

  public virtual bool IsValid => true;

  public string Text
  {
    get => mTextBox.Text;
    set => mTextBox.Text = value;
  }

  protected override void OnMouseDown(MouseButtonEventArgs e)
  {
    Point pt = e.GetPosition(this);

    Control c = mTextBox;
    if (pt.X > c.ActualWidth + 45)
    {
      DialogResult = false;
    }
    else if (pt.X > c.ActualWidth + 15)
    {
      if (string.IsNullOrWhiteSpace(Text) || !IsValid)
        return;

      DialogResult = true;
    }
  }

  private TextBox mTextBox;
}

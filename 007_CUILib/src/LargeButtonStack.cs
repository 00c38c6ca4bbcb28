/*
 * Draws a vertical stack of large icon-and-label buttons and reports which one the user picks.
 * Each entry gets its own child canvas on a 92-unit pitch, holding a 76-unit rounded square, its
 * icon and its label. Mouse handlers on the outer canvas map the pointer's Y to an index and
 * shrink that entry while it is pressed. On release they set Option, which raises OnOptionChanged.
 * Regenerate builds the label text that Init reads, so it runs first.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using System.Windows.Input;
using Flux;
using CAMLib;

namespace CUILib {
   public class LargeButtonStack : UserControl {
      public LargeButtonStack(string[] stringIDs, string[] icons) {
         mStringIDs = stringIDs;
         mIcons = icons;
         mXfm = new ScaleTransform();
         mAnimation = new DoubleAnimation() {Duration = TimeSpan.FromSeconds(.2)};
         Margin = new Thickness(154, 34, 154, 34);
         Regenerate();
         Init();
      }

      public void Regenerate() {
         mTransText = new FormattedText[mStringIDs.Length];
         mConnectionPts = new Point[mStringIDs.Length];
         for(int i = 0; i < mStringIDs.Length; ++i) {
            Typeface tw = new(UILib.BigFont, FontStyles.Normal, FontWeights.Normal, FontStretches.Normal);
            mTransText[i] = new FormattedText(mStringIDs[i].X(), System.Globalization.CultureInfo.InvariantCulture, FlowDirection.LeftToRight, tw, UILib.Size24, UILib.TextBrush, 1);
            // Points come from Left and Top at Regenerate time, 38 units down each entry, which is
            // the square's middle. Both start as NaN, so the points stay NaN until Regenerate runs
            // again after positioning.
            mConnectionPts[i] = new Point(Left, i * YPitch + 38 + Top);
         }
      }

      public Point[] ConnectionPts { get { return mConnectionPts; } }
      /// <summary>
      /// NaN never equals itself, so the first assignment always reaches Canvas.SetLeft.
      /// </summary>
      public double Left { get { return mLeft; } set { if(mLeft != value) Canvas.SetLeft(this, mLeft = value); } }
      /// <summary>
      /// The event fires on every set, even when the value is unchanged.
      /// </summary>
      public int Option { get { return mOption; } set { mOption = value; OnOptionChanged?.Invoke(this, new RoutedEventArgs()); } }
      public double Top { get { return mTop; } set { if(mTop != value) Canvas.SetTop(this, mTop = value); } }

      public event RoutedEventHandler OnOptionChanged;

      #region Implementation
      private void Init() {
         mCanvas = new Canvas();
         mCanvas.MouseDown += OnCanvasMouseDown;
         mCanvas.MouseUp += OnCanvasMouseUp;
         mCanvas.MouseLeave += OnCanvasMouseLeave;
         for(int ix = 0; ix < mStringIDs.Length; ++ix) {
            Canvas canvas = new();
            double ypos = ix * YPitch;
            // add the Rect
            Rectangle rect = new() {Fill = UILib.LargeButtonStackBgrd, RadiusX = Radius, RadiusY = Radius, Width = RectSize, Height = RectSize};
            Canvas.SetLeft(rect, 0); Canvas.SetTop(rect, ypos);
            canvas.Children.Add(rect);
            // add bitmap
            ImageSource src = ResUtils.GetImage(mIcons[ix] + ".png");
            Image img = new() {Source = src, Width = src.Width, Height = src.Height};
            Canvas.SetLeft(img, 8); Canvas.SetTop(img, ypos + 8);
            canvas.Children.Add(img);
            // add text
            TextBlock text = new() {
               Text = mTransText[ix].Text, FontFamily = UILib.BigFont, FontStyle = FontStyles.Normal, FontWeight = FontWeights.Normal, FontStretch = FontStretches.Normal,
               FontSize = UILib.Size24, FlowDirection = FlowDirection.LeftToRight, Foreground = UILib.HeaderText};
            // Centers the label on the square's middle line, 38 units below the entry's top.
            Canvas.SetLeft(text, 88); Canvas.SetTop(text, ypos + 38 - mTransText[ix].Height / 2);
            canvas.Children.Add(text);

            mCanvas.Children.Add(canvas);
         }
         Content = mCanvas;
      }

      private void Animate(int location, double from, double to) {
         // One ScaleTransform is shared, so the previously animated entry is reset to identity
         // before the transform moves to the new one. A location of -1 means there is nothing to
         // animate.
         if(mPrevOption != -1)
             mCanvas.Children[mPrevOption].RenderTransform = Transform.Identity;
         mPrevOption = location;
         if(location == -1)
            return;
         (mCanvas.Children[location] as Canvas).RenderTransform = mXfm;
         mAnimation.From = from; mAnimation.To = to;
         // Scales around the square's center, so entry 2 pivots at (38, 2*92+38 = 222).
         mXfm.CenterX = 38; mXfm.CenterY = location * YPitch + 38;
         mXfm.BeginAnimation(ScaleTransform.ScaleXProperty, mAnimation);
         mXfm.BeginAnimation(ScaleTransform.ScaleYProperty, mAnimation);
      }

      private void OnCanvasMouseDown(object sender, MouseButtonEventArgs e) {
         // The index is Y divided by 92, truncated: Y 200 gives 2. The 16-unit gap below a square
         // counts as that square.
         int location = (int)(e.GetPosition(this).Y / YPitch);
         if(location >= 0 && location < mStringIDs.Length) {
            mDownOption = location;
            Animate(mDownOption, 1, ScaleFactor);
         }
      }

      private void OnCanvasMouseLeave(object sender, MouseEventArgs e) {
         // Leaving the control while a button is pressed restores its size without selecting
         // anything.
         if(mDownOption != -1) {
            Animate(mDownOption, ScaleFactor, 1);
            mDownOption = -1;
         }
      }

      private void OnCanvasMouseUp(object sender, MouseButtonEventArgs e) {
         if(mDownOption != -1) {
            // Option is set only on release, before the shrink is reversed.
            Option = mDownOption;
            Animate(mDownOption, ScaleFactor, 1);
            mDownOption = -1;
         }
      }

      private double mLeft = double.NaN, mTop = double.NaN;

      /// <summary>
      /// Pressed entries scale to 90% of their size.
      /// </summary>
      private double ScaleFactor = .9;
      private int mOption = -1;

      private int mDownOption = -1, mPrevOption = -1;

      private Canvas mCanvas;
      private DoubleAnimation mAnimation;
      private string[] mStringIDs, mIcons;
      private ScaleTransform mXfm;
      private FormattedText[] mTransText;
      private Point[] mConnectionPts;
      const double Gap = 12, Radius = 8, RectSize = 76, YPitch = 92;
      #endregion
   }
}

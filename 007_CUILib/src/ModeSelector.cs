/*
 * A vertical mode switch: a rounded panel with a sliding knob, plus a text label beside each
 * 50-unit slot. Clicking a slot sets Selection, which slides the knob there and raises
 * ModeChanged. Clicking a blank slot wiggles the knob instead. Modes must be assigned before the
 * first click, because it sizes the panel and builds the labels and connection points. The labels
 * are rebuilt when UILib reports a BigFont or Language change while the control is loaded.
 */
using System;
using System.Linq;
using Flux;
using System.Windows;
using System.Windows.Media;
using System.Windows.Input;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Shapes;
using System.Windows.Media.Animation;
using System.Windows.Markup;

namespace CUILib {
   public class ModeSelector : UserControl {
      /// <summary>
      /// Gives the point just right of the selected label, or (0,0) when no label exists for the
      /// selection.
      /// </summary>
      public Point ConnectionPt { get { return mSelection < mPos.Count ? mPos[mSelection] : new Point(); } }
      public double Left { get { return mLeft; } set { if(mLeft != value) Canvas.SetLeft(this, mLeft = value); } }
      public string[] Modes { set {
            mModes = value;
            // Height fits every slot plus the knob. With a 40-unit panel and a 3-unit margin the
            // knob is 34, so three modes give 2*50 + 6 + 34 = 140.
            mCanvas.Height = mSelectionPnl.Height = (mModes.Length - 1) * mYPitch + 2 * mKnobMargin + KnobDiameter;
            RegenerateTextLabels();
         }
      }
      public int Selection { get { return mSelection; } set {
         // A repeated value returns early, so neither the animation nor ModeChanged fires.
         if(mSelection == value) return;
         mSelection = value;
         AnimateSelectionDot(value);
         ModeChanged?.Invoke(mSelection);
      } }

      public event Action<int> ModeChanged;

      #region Implementation stuff.
      private double KnobDiameter { get => mPnlWidth - 2 * mKnobMargin; }

      public ModeSelector() {
         mCanvas = new Canvas() { HorizontalAlignment = HorizontalAlignment.Left, VerticalAlignment = VerticalAlignment.Top };
         Content = mCanvas;
         MouseDown += OnMouseDown;
         mSelectionPnl = new Rectangle() { Width = mPnlWidth, Fill = UILib.ModeKnobPanel, RadiusX = mPnlWidth / 2, RadiusY = mPnlWidth / 2 };
         Canvas.SetLeft(mSelectionPnl, 0); Canvas.SetTop(mSelectionPnl, 0);
         mCanvas.Children.Add(mSelectionPnl);
         // Starts the knob at slot 0, matching the initial Selection of 0.
         mXfm.Y = mKnobMargin;
         Ellipse knob = new() { Fill = UILib.ModeKnobBgrd, RenderTransform = mXfm };
         knob.Width = knob.Height = KnobDiameter;
         Canvas.SetLeft(knob, mKnobMargin); Canvas.SetTop(knob, 0);
         mCanvas.Children.Add(knob);
         // to hook into the PropertyChanged event, we have to hook into the Loaded event
         void OnLoaded(object a, RoutedEventArgs b) { UILib.PropertyChanged += UILibPropertyChangedHandler; }
         // Detaching on Unloaded stops the static UILib event from holding a removed control and
         // rebuilding its labels.
         void OnUnloaded(object a, RoutedEventArgs b) { UILib.PropertyChanged -= UILibPropertyChangedHandler; }

         Loaded += OnLoaded; Unloaded += OnUnloaded;
      }

      private void AnimateSelectionDot(int to) {
         // Slot 2 puts the knob at 3 + 2*50 = 103.
         double y = mKnobMargin + to * mYPitch;
         mXfm.BeginAnimation(TranslateTransform.YProperty, new DoubleAnimation(y, TimeSpan.FromSeconds(.15)));
      }

      private void OnMouseDown(object sender, MouseButtonEventArgs e) {
         // The cast applies to Y before the integer division, so Y 120.7 gives 120/50 = 2.
         int sel = (int)e.GetPosition(this).Y / mYPitch;
         if(sel >= 0 && sel < mModes.Length)
            if(mModes[sel].Length > 0)
               Selection = sel;
            else
               Wiggle();
      }

      private void RegenerateTextLabels() {
         mPos.Clear(); Width = mPnlWidth;
         // Old labels are removed first so a rebuild never stacks duplicates. The panel and knob
         // are not TextBlocks, so they stay.
         mCanvas.Children.OfType<TextBlock>().ToList().ForEach(t => mCanvas.Children.Remove(t));
         for(int i = 0; i < mModes.Length; ++i) {
            // "_" marks a blank slot. It is stored as empty text, which OnMouseDown treats as not
            // selectable.
            if(mModes[i] == "_") mModes[i] = string.Empty;
            Point p = new(mPnlWidth, mYPitch * i);
            string str = mModes[i];
            TextBlock text = new TextBlock() {
               Text = str, FontFamily = mBigFont,
               FontSize = mTextSize, Foreground = UILib.HeaderText, Padding = new Thickness(10, 0, 0, 0)
            };
            Canvas.SetLeft(text, p.X); Canvas.SetTop(text, p.Y);
            mCanvas.Children.Add(text);
            text.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
            // The connection point sits 8 units past the label's measured right edge and 3 units
            // below its middle. Width grows to the widest such point.
            p.X += text.DesiredSize.Width + 8;
            p.Y += text.DesiredSize.Height / 2 + 3;
            mPos.Add(p);
            Width = Math.Max(Width, p.X);
         }
      }
      private void UILibPropertyChangedHandler(object sender, System.ComponentModel.PropertyChangedEventArgs e) {
         if(e.PropertyName == nameof(UILib.BigFont) || e.PropertyName == nameof(LangUtils.Language)) {
            RegenerateTextLabels();
         }
      }

      private void Wiggle() {
         // The name scope, the registered transform and the storyboard are created on first use
         // and reused afterwards.
         if(mWiggleStoryboard == null) {
            // Init the animation
            NameScope.SetNameScope(this, new NameScope());
            RegisterName("WiggleAnimation", mXfm);
            // Shakes the knob sideways to -2, then 2, then back to 0 over 0.1 s, three times. It
            // animates X, so it leaves the Y slide alone.
            DoubleAnimationUsingKeyFrames wiggle = new() { Duration = TimeSpan.FromSeconds(.1), RepeatBehavior = new RepeatBehavior(3) };
            wiggle.KeyFrames.Add(new LinearDoubleKeyFrame(-2));
            wiggle.KeyFrames.Add(new LinearDoubleKeyFrame(2));
            wiggle.KeyFrames.Add(new LinearDoubleKeyFrame(0));
            Storyboard.SetTargetName(wiggle, "WiggleAnimation");
            Storyboard.SetTargetProperty(wiggle, new PropertyPath(TranslateTransform.XProperty));
            mWiggleStoryboard = new Storyboard();
            mWiggleStoryboard.Children.Add(wiggle);
         }
         mWiggleStoryboard.Begin(this);
      }

      private double mLeft = double.NaN, mTextSize = 32, mKnobMargin = 3;
      private int mPnlWidth = 40, mSelection, mYPitch = 50;

      private string[] mModes;

      private List<Point> mPos = [];

      private Storyboard mWiggleStoryboard;

      private FontFamily mBigFont = UILib.BigFont;
      private Canvas mCanvas;
      private Rectangle mSelectionPnl;
      private TranslateTransform mXfm = new();
      #endregion
   }
}

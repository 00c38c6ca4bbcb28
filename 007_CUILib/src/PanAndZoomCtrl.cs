/*
 * A panel of command buttons that zoom and pan a scene. Init turns each command into an image
 * button tagged with its ECmd. A click reads the tag back and acts on the Scene in LuxPanelInfo,
 * whose two numbers serve as the view's width and height. Clicks do nothing while LuxPanelInfo is
 * null.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using CAMLib;
using Flux;
using Flux.API;

namespace CUILib {
   public class PanAndZoomCtrl : UserControl {
      public Tuple<Scene, double, double> LuxPanelInfo { get; set; }

      static readonly double mCmdImageSize = 30d, mPanFactor = .1;
      readonly StackPanel mCmdPanel = new StackPanel();

      public PanAndZoomCtrl(bool iVertical = true) {
         Background = UILib.RunPageBgrd; VerticalContentAlignment = VerticalAlignment.Center; VerticalAlignment = VerticalAlignment.Stretch;
         if(!iVertical) mCmdPanel.Orientation = Orientation.Horizontal;
         Init();
         Content = mCmdPanel;
      }

      private void Init() {
         ECmd[] cmds = [ECmd.ZoomPlus, ECmd.ZoomExtents, ECmd.ZoomMinus,
                        ECmd.PanLeft, ECmd.PanRight, ECmd.PanUp, ECmd.PanDown];
         foreach(var cmd in cmds) {
            string title = cmd.ToS();
            Border border = new() { BorderThickness = new Thickness(0), Margin = new Thickness(0, 0, 10, 10), CornerRadius = new CornerRadius(5),
               Padding = new Thickness(0, 0, 0, 5), Background = UILib.BackgroundBrush, Tag = cmd, Visibility = title.Length > 0 ? Visibility.Visible : Visibility.Hidden };
            Image img = new() { HorizontalAlignment = HorizontalAlignment.Center, Width = mCmdImageSize, Height = mCmdImageSize, Stretch = Stretch.Uniform, Source = ResUtils.GetImage(ResUtils.GetImageName(title)) };
            Style res = ResUtils.GetResource("Res_ExpandOnClick") as Style;
            Button button = new() { Content = img, Padding = new Thickness(0), Style = res, Tag = cmd };
            button.Click += OnClicked;
            border.Child = button;
            mCmdPanel.Children.Add(border);
         }
      }

      private void Pan(Vector2 shift) {
         var scene = LuxPanelInfo.Item1;
         var bound = scene.Bound2;
         double width = bound.Width;
         double height = bound.Height;
         // The bound is first widened to the view's aspect ratio, so a pan step is a fixed
         // fraction of what is visible. Sizes below 1 count as 1, which keeps the ratio finite.
         // For example, a 100x50 bound in a 400x400 view gives a=1 and height becomes 100, so a
         // shift X of 0.1 translates by -10.
         double a = Math.Max(LuxPanelInfo.Item2, 1) / Math.Max(LuxPanelInfo.Item3, 1);
         if(width / height > a) height = width / a; else width = height * a;
         scene.Bound2 = bound.Translated(-shift.X * width, -shift.Y * height);
      }

      private void PanZoomScene(ECmd cmd) {
         if(LuxPanelInfo == null) return;
         var scene = LuxPanelInfo.Item1;
         // Zoom pivots at the view's center, with a factor of 1.1 for in and 0.9 for out.
         double lx = LuxPanelInfo.Item2 / 2, ly = LuxPanelInfo.Item3 / 2, zf = .1;
         switch(cmd) {
         case ECmd.ZoomPlus: scene.Zoom(new Point2(lx, ly), 1 + zf); break;
         case ECmd.ZoomExtents: scene.ZoomExtents(.5); break;
         case ECmd.ZoomMinus: scene.Zoom(new Point2(lx, ly), 1 - zf); break;
         case ECmd.PanLeft: Pan(new Vector2(-mPanFactor, 0)); break;
         case ECmd.PanRight: Pan(new Vector2(mPanFactor, 0)); break;
         case ECmd.PanUp: Pan(new Vector2(0, mPanFactor)); break;
         case ECmd.PanDown: Pan(new Vector2(0, -mPanFactor)); break;
         }
      }

      private void OnClicked(object sender, RoutedEventArgs e) {
         // The Button's Tag carries the command, so one handler serves every button.
         ECmd cmd = (ECmd)((sender as Button).Tag);
         PanZoomScene(cmd);
      }
   }
}

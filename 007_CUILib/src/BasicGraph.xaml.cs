/*
 * Plots one or more point series as dots joined by a polyline, over tick-marked X and Y axes
 * scaled to the largest coordinates. The constructor first gathers every point into mPts, then
 * builds both axes, and only then draws. That order matters because SetupXAxis, SetupYAxis and
 * DrawGraph all take their maximums from mPts, and the axis labels only match the plotted
 * positions when they share those maximums. Both axes span 650 pixels in ten 65-pixel steps, which
 * is the same length DrawGraph scales to.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Media.Animation;
using System.Windows.Media.Media3D;

namespace CUILib
{
    /// <summary>
    /// Interaction logic for BasicGraph.xaml
    /// </summary>
    public partial class BasicGraph : UserControl
    {
        /// <summary>
        /// All the points that set the axis ranges. It is the pts list itself, with any extra
        /// series appended to it.
        /// </summary>
        private List<Flux.API.Point2> mPts;

        public string XLabel { get; set; }
        public string YLabel { get; set; }

        /// <summary>
        /// With ptsDatum, each tuple is a brush and its series, and each series is drawn in its
        /// brush; pts then only widens the axis ranges and is not drawn itself. Without ptsDatum,
        /// pts is drawn in the default pressed-button brush.
        /// </summary>
        public BasicGraph(List<Flux.API.Point2> pts, List<Tuple<Brush, List<Flux.API.Point2>>> ptsDatum = null)
        {
            InitializeComponent();
            mCanvas.Background = UILib.RunPageBgrd;
            DataContext = this;

                // Labels are black when several series are drawn and use the theme text brush for
                // a single plot.
                mXLabel.Foreground = mYLabel.Foreground = ptsDatum == null ? UILib.TextBrush : System.Windows.Media.Brushes.Black;
            mPts = pts;
            // AddRange appends to the caller's pts list, since mPts is that same list.
            if (ptsDatum != null)  ptsDatum.ForEach(x => mPts.AddRange(x.Item2));

            SetupXAxis();
            SetupYAxis();
            if (ptsDatum != null)  
                ptsDatum.ForEach(x => DrawGraph(x.Item1, x.Item2));
            else
                SetupGraph(pts);
        }

        private void DrawGraph(Brush stroke, List<Flux.API.Point2> pts)
        {
            // Each series scales to the shared axis maximum over mPts, so a series whose largest
            // X is 5 fills half of the 650 pixels when another reaches 10. An all-zero axis draws
            // nothing, and Max throws on an empty list.
            double maxx = mPts.Max(x => x.X);
            if (maxx == 0) return;
            const double width = 650;
            double xwidthratio = width / maxx;
            double maxy = mPts.Max(x => x.Y);
            if (maxy == 0) return;
            const double height = 650;
            double yheightratio = height / maxy;

            PointCollection pc = [];
            for (int i = 0; i < pts.Count; i++)
            {
                // Points with a negative X or Y, including negative zero, are left out of both the
                // dots and the line, so the line joins the neighbours on either side.
                if (double.IsNegative(pts[i].X) || double.IsNegative(pts[i].Y)) continue;
                else
                {
                    Ellipse el = new Ellipse() { Width = 10, Height = 10, };
                    el.Fill = stroke;
                    // The dot is 10 pixels wide, so moving it back by 5 centres it on the point.
                    // For X 5 with a maximum of 10 the ratio is 65 and the left edge lands at 320.
                    Canvas.SetLeft(el, pts[i].X * xwidthratio - 5);
                    Canvas.SetBottom(el, pts[i].Y * yheightratio - 5);
                    PlotArea.Items.Add(el);

                    // Line points use Y growing upward, in the same scale as the dots; the flip
                    // below turns the line to match the dots placed from the bottom.
                    pc.Add(new Point(pts[i].X * xwidthratio, pts[i].Y * yheightratio));
                }
            }

            Polyline pl = new Polyline() { Points = pc, Stroke = stroke, StrokeThickness = 1.5 };
            pl.LayoutTransform = new ScaleTransform(1, -1); // Flip
            PlotArea.Items.Add(pl);
        }

        private void SetupGraph(List<Flux.API.Point2> pts)
        {
            DrawGraph(UILib.CtrlsBtnsPressedForegrd, pts);
        }

        private void SetupXAxis()
        {
            // Each tick is one tenth of the largest X. With a maximum X of 20, the eleven labels
            // read 0 to 20 in steps of 2, each 65 pixels apart.
            double xscale = mPts.Max(x => x.X) / 10.0;
            for (int i = 0; i < 11; i++)
            {
                Canvas c = new Canvas();
                Canvas.SetLeft(c, 65 * i);

                Polyline pl1 = new Polyline() { Points = PointCollection.Parse("0,0,0,5") };
                pl1.Stroke = Brushes.Black;
                pl1.StrokeThickness = 1;
                c.Children.Add(pl1);

                // The label is 50 pixels wide and shifted left by 25 so it centres under its tick.
                // The "#.##" format prints up to two decimals and prints nothing for the zero
                // tick.
                TextBlock tb = new TextBlock() { Width = 50, Margin = new Thickness(-25, 0, 0, 0), TextAlignment = TextAlignment.Center, Text = (i * xscale).ToString("#.##"), Foreground = Brushes.Black };
                Canvas.SetTop(tb, 10);
                c.Children.Add(tb);

                XAxis.Items.Add(c);
            }
        }

        private void SetupYAxis()
        {
            double yscale = mPts.Max(x => x.Y) / 10.0;
            for (int i = 0; i < 11; i++)
            {
                Canvas c = new Canvas();
                // Ticks rise from the bottom by 65 pixels each, with an 80-pixel left offset that
                // leaves room for the labels drawn to their left.
                Canvas.SetBottom(c, 65 * i);
                Canvas.SetLeft(c, 80);

                Polyline pl1 = new Polyline() { Points = PointCollection.Parse("0,-0.5,-10,-0.5") };
                pl1.Stroke = Brushes.Black;
                pl1.StrokeThickness = 1;
                c.Children.Add(pl1);

                // The negative margins pull the right-aligned label back 80 pixels and up 13, so
                // its text ends just before the tick line.
                TextBlock tb = new TextBlock() { Width = 50, Margin = new Thickness(-80, -13, 0, 0), Height = 20,  TextAlignment = TextAlignment.Right, Text = (i * yscale).ToString("#.##"), Foreground = Brushes.Black };
                c.Children.Add(tb);

                YAxis.Items.Add(c);
            }
        }
    }
}

/*
 * Draws dotted connector lines, made of horizontal and vertical segments, onto its own canvas.
 * Update and Update2 each round their points, build a list of start and end pairs and pass it to
 * DrawLines, which appends one line per pair. Nothing is ever removed, so each call adds to the
 * lines already shown.
 */
using System;
using System.Collections.Generic;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Media;
using System.Windows.Shapes;

namespace CUILib
{
    public class Connector : UserControl
    {
        private Canvas mCanvas;
        /// <summary>
        /// Passed to Extensions.Round for every coordinate before anything is drawn.
        /// </summary>
        private double RoundVal = 4;

        public Connector()
        {
            mCanvas = new Canvas();

            Content = mCanvas;
        }

        public void Update(Point pt, Point pt2, Point pt3)
        {
            pt = new Point(Extensions.Round(pt.X, RoundVal), Extensions.Round(pt.Y, RoundVal));
            pt2 = new Point(Extensions.Round(pt2.X, RoundVal), Extensions.Round(pt2.Y, RoundVal));
            pt3 = new Point(Extensions.Round(pt3.X, RoundVal), Extensions.Round(pt3.Y, RoundVal));

            // A trunk runs vertically at pt3's X from pt2's Y to pt3's Y, and pt and pt2 each get
            // a horizontal branch over to it. With pt (0,10), pt2 (0,40) and pt3 (50,90), the
            // trunk is at x 50 from y 40 to 90, with branches at y 10 and y 40.
            double top = pt2.Y;
            double bottom = pt3.Y;
            double center = pt3.X;

            var path = new List<Tuple<Point, Point>>()
            {
               Tuple.Create(new Point(center, top), new Point(center, bottom)),
               Tuple.Create(pt, new Point(center, pt.Y)),
               Tuple.Create(pt2, new Point(center, pt2.Y))
            };

            DrawLines(path);
        }

        public void Update2(Point pt, Point[] pt2, Point pt3)
        {
            pt = new Point(Extensions.Round(pt.X, RoundVal), Extensions.Round(pt.Y, RoundVal));
            pt3 = new Point(Extensions.Round(pt3.X, RoundVal), Extensions.Round(pt3.Y, RoundVal));

            var path = new List<Tuple<Point, Point>>();

            double maxWidth = pt3.X;
            // The trunk sits horizontally midway between pt and pt3: for pt.X 100 and pt3.X 300 it
            // is at 200.
            double centerwidth = ((maxWidth - pt.X) / 2) + pt.X;

            foreach (Point dp in pt2)
            {
                Point dp2 = new Point(Extensions.Round(dp.X, RoundVal), Extensions.Round(dp.Y, RoundVal));
                // Each point in pt2 adds two segments: a vertical one on the trunk from its Y to
                // pt's Y, and a horizontal one from half its X over to the trunk.
                path.Add(Tuple.Create(new Point(centerwidth, dp2.Y), new Point(centerwidth, pt.Y))); path.Add(Tuple.Create(new Point(dp2.X / 2, dp2.Y), new Point(centerwidth, dp2.Y)));
            }

            // Joins pt to the trunk, starting 2 units to the left of pt.
            path.Add(Tuple.Create(new Point(pt.X - 2, pt.Y), new Point(centerwidth, pt.Y)));

            DrawLines(path);
        }

        private void DrawLines(List<Tuple<Point, Point>> lines)
        {
            // Zero-length dashes with square caps draw as square dots spaced two stroke
            // thicknesses apart, so the lines appear dotted.
            DoubleCollection dashes = new DoubleCollection() { 0, 2 };
            foreach (Tuple<Point, Point> i in lines)
            {
                UIElementCollection uec = mCanvas.Children;
                uec.Add(new Line()
                {
                    X1 = i.Item1.X, Y1 = i.Item1.Y, X2 = i.Item2.X, Y2 = i.Item2.Y,
                    Stroke = UILib.TextBrush, StrokeThickness = 2, StrokeDashArray = dashes, StrokeDashCap = PenLineCap.Square, StrokeDashOffset = 0, StrokeStartLineCap = PenLineCap.Square, StrokeEndLineCap = PenLineCap.Square
                });
            }
        }
    }
}

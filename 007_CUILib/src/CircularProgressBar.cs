/*
 * A progress bar that exposes its progress as an Angle dependency property and animates Angle over
 * 500 ms toward Value divided by Maximum times 359.999 whenever Value changes. StrokeThickness is
 * a further property that defaults to 10.
 */
using System;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace CUILib
{
    public class CircularProgressBar : ProgressBar
    {
        public static readonly System.Windows.DependencyProperty AngleProperty = DependencyProperty.Register("Angle", typeof(double), typeof(CircularProgressBar), new PropertyMetadata(0.0));

        public double Angle
        {
            get { return (double)GetValue(AngleProperty); }
            set { SetValue(AngleProperty, value); }
        }

        public static readonly System.Windows.DependencyProperty StrokeThicknessProperty = DependencyProperty.Register("StrokeThickness", typeof(double), typeof(CircularProgressBar), new PropertyMetadata(10.0));
        public double StrokeThickness
        {
            get { return (double)GetValue(StrokeThicknessProperty); }
            set { SetValue(StrokeThicknessProperty, value); }
        }

        public CircularProgressBar()
        {
            ValueChanged += CircularProgressBar_ValueChanged;
        }

        private void CircularProgressBar_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            CircularProgressBar cpb = sender as CircularProgressBar;
            double oldAngle = cpb.Angle;
            // For Value 50 with Maximum 100 the target is about 180, and a full bar stops just
            // short of 360. A Maximum of zero makes the division infinite or NaN.
            double newAngle = e.NewValue / cpb.Maximum * 359.999;
            // Reading Angle gives the current animated value, so an interrupted animation resumes
            // from where it is, and SnapshotAndReplace replaces the running one.
            DoubleAnimation da = new DoubleAnimation(oldAngle, newAngle, TimeSpan.FromMilliseconds(500));
            cpb.BeginAnimation(CircularProgressBar.AngleProperty, da, HandoffBehavior.SnapshotAndReplace);
        }
    }
}

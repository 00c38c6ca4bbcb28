/*
 * Draws a dotted horizontal or vertical line that stretches with its container. A Line with
 * zero-length, square-capped dashes renders as dots repeating every two stroke widths. It is
 * painted through a VisualBrush as the border of a Border.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Shapes;

namespace CUILib
{
    public class RLine : UserControl
    {
        public RLine(Brush brush, double strokeThickness, bool iVertical = false)
        {
            Line l = new()
            {
                Stroke = brush,
                StrokeThickness = strokeThickness,
                StrokeDashArray = [0, 2],
                StrokeDashCap = PenLineCap.Square,
                StrokeDashOffset = 0,
                StrokeStartLineCap = PenLineCap.Square,
                StrokeEndLineCap = PenLineCap.Square
            };

            // The line's end is bound to the ancestor Border's actual width or height, so its
            // length tracks the control's size.
            l.SetBinding(iVertical ? Line.Y2Property : Line.X2Property, new Binding()
            {
                Path = new PropertyPath(iVertical ? "ActualHeight" : "ActualWidth"),
                RelativeSource = new RelativeSource() { AncestorType = typeof(Border) }
            });

            Content = new Border()
            {
                BorderThickness = new Thickness(strokeThickness / 2),
                BorderBrush = new VisualBrush() { Visual = l }
            };
        }
    }
}

/*
 * Declares a receiver for contour geometry: contour starts, line and arc segments given as points,
 * then completion.
 */
using System.Windows;

namespace LSTParser
{
    internal interface IDwgBuilder
    {
        void ArcTo(Point pt, Point center, bool isCcw, bool isCircle);
        void BeginContour(Point pt, bool isClosed, bool isOuter);
        void LineTo(Point pt);
        void DwgComplete();
    }
}

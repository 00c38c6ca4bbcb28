using System;
using System.Collections.Generic;
using System.Windows;
using System.Diagnostics;

namespace LSTParser
{
    [DebuggerStepThrough]
    public static class GeoUtil
    {
        /// <summary>
        /// compute distance between 2 Points, returning magnitude
        /// </summary>
        /// <param name="pt"></param>
        /// <param name="pt2"></param>
        /// <returns></returns>
        public static double DistTo(this Point pt, Point pt2)
        {
            // The result is always non-negative and symmetric, so argument order does not matter.
            var x = pt.X - pt2.X;
            var y = pt.Y - pt2.Y;

            return Math.Sqrt((x * x) + (y * y));
        }

        /// <summary>
        /// return angle of vector from pt to pt2
        /// </summary>
        /// <param name="pt"></param>
        /// <param name="pt2"></param>
        /// <returns></returns>
        public static double AngleTo(this Point pt, Point pt2)
        {
            var dx = pt2.X - pt.X;
            var dy = pt2.Y - pt.Y;

            // Coincident points have no direction; returning 0 avoids depending on what Atan2
            // gives for (0, 0).
            if (dx == 0 && dy == 0)
                return 0;


            var ret = Math.Atan2(dy, dx);
            // Atan2 can return -PI for a vector along the negative X axis; folding it to PI keeps
            // results in (-PI, PI], so arc sweeps start from one angle for that direction.
            if (Equal(ret, -Math.PI, 0.00001))
                ret = Math.PI;
            return ret;
        }

        /// <summary>
        /// Move pt to new location by radial distance and angle
        /// </summary>
        /// <param name="pt"></param>
        /// <param name="dist"></param>
        /// <param name="radians"></param>
        /// <returns></returns>
        public static Point RadialMove(this Point pt, double dist, double radians)
        {
            // Angle is in radians, measured counter-clockwise from +X. Example: (0,0) moved 2 at
            // PI/2 gives about (0,2).
            return new Point(
                pt.X + dist * Math.Cos(radians),
                pt.Y + dist * Math.Sin(radians)
            );
        }

        /// <summary>
        /// Strict comparison: a difference exactly equal to the threshold counts as unequal.
        /// </summary>
        public static bool Equal(double a, double b, double threshold)
        {
            return Math.Abs(a - b) < threshold;
        }

        public static bool Equal(double a, double b)
        {
            return Equal(a, b, 0.000001);
        }

        /// <summary>
        /// Radius is taken from the start point only; an end point at a different radius does not
        /// change the length. A full circle ignores ptEnd and direction.
        /// </summary>
        public static double ArcLength(Point ptStart, Point ptCenter, Point ptEnd, bool isCCw, bool isCircle)
        {
            if (isCircle)
                return ptCenter.DistTo(ptStart) * 2.0 * Math.PI;

            return ptCenter.DistTo(ptStart) * ArcSpan(ptStart, ptCenter, ptEnd, isCCw);
        }

        /// <summary>
        /// compute angular span of an arc.
        /// </summary>
        /// <param name="ptStart"></param>
        /// <param name="ptCenter"></param>
        /// <param name="ptEnd"></param>
        /// <param name="isCCw">true for counter-clockwise</param>
        /// <returns></returns>
        private static double ArcSpan(Point ptStart, Point ptCenter, Point ptEnd, bool isCCw)
        {
            var angStart = ptCenter.AngleTo(ptStart);
            var angEnd = ptCenter.AngleTo(ptEnd);
            const double epsilon = 0.000001;

            // The epsilon lets an end angle slightly below the start count as equal, so a
            // near-zero arc gives a span of about 0 rather than about 2*PI.
            if (isCCw)
            {
                // Example: start 3*PI/4, end -3*PI/4, CCW: end becomes 5*PI/4 and the span is
                // PI/2.
                while (angEnd < angStart - epsilon)
                    angEnd += 2 * Math.PI;

                return angEnd - angStart;
            }
            else
            {
                // Clockwise mirrors the CCW case: the end is moved at or below the start, so the
                // span is never negative.
                while (angEnd > angStart + epsilon)
                    angEnd -= 2 * Math.PI;

                return angStart - angEnd;
            }
        }

        /// <summary>
        /// compute the XY point at a particular part of an arc. Part is in range 0.0 .. 1.0,
        /// where 0.0 is the start of the arc, and 1.0 is the end of the arc. Part values outside
        /// that range will return a point on the same circle as the arc but not on the arc.
        /// </summary>
        /// <param name="p1"></param>
        /// <param name="ptCen"></param>
        /// <param name="p2"></param>
        /// <param name="isCCW"></param>
        /// <param name="isCircle"></param>
        /// <param name="fLie"></param>
        /// <returns></returns>
        public static Point GetPointOnCurve(Point p1, Point ptCen, Point p2, bool isCCW, bool isCircle, double fLie)
        {
            // Exact 0 and 1 return the stored end points unchanged, so float round-off from the
            // angle math never shifts the arc ends.
            if (fLie == 0)
                return p1;

            if (fLie == 1)
                return p2;

            var angStart = ptCen.AngleTo(p1);
            var angEnd = ptCen.AngleTo(p2);

            // Unlike ArcSpan there is no epsilon here, so equal angles stay equal and are handled
            // by the check below.
            if (isCCW)
            {
                while (angEnd < angStart)
                    angEnd += 2 * Math.PI;
            }
            else
            {
                while (angEnd > angStart)
                    angEnd -= 2 * Math.PI;
            }

            // Equal angles mean a degenerate arc, or a full circle when isCircle is set; the
            // circle case gets a full turn in the arc's direction.
            if (Equal(angStart, angEnd))
            {
                if (!isCircle)
                    return p1;

                angEnd = angStart + (isCCW ? 2 * Math.PI : -2 * Math.PI);
            }

            // Linear blend of the angles. Example: start 0, end PI, fLie 0.5 gives PI/2.
            var angle = (angEnd * fLie) + (angStart * (1 - fLie));
            
            return ptCen.RadialMove(ptCen.DistTo(p1), angle);
        }

        /// <summary>
        /// fLie 0 gives a, 1 gives b; values outside that range extrapolate along the line.
        /// </summary>
        public static Point GetPointOnLie(Point a, Point b, double fLie)
        {
            return new Point(
                a.X + (b.X - a.X) * fLie,
                a.Y + (b.Y - a.Y) * fLie
            );
        }
    }

    static class Flex
    {
        /// <summary>
        /// Yields cSteps+1 points, including both the start and the end of the sweep.
        /// </summary>
        public static IEnumerable<Point> GenArcPts(bool ccw, Point start, Point end, Point cen)
        {
            const double Epsilon = 0.000001;
            const double TwoPi = 2 * Math.PI;
            var angStart = cen.AngleTo(start);
            var angEnd = cen.AngleTo(end);
            double angSpan;

            if (ccw)
            {
                // Uses <= plus epsilon, so equal start and end angles become a full 2*PI turn
                // instead of an empty sweep.
                while (angEnd <= angStart + Epsilon)
                    angEnd += TwoPi;

                angSpan = angEnd - angStart;
            }
            else
            {
                while (angEnd >= angStart - Epsilon)
                    angEnd -= TwoPi;

                angSpan = angStart - angEnd;
            }

            var radius = cen.DistTo(start);
            // About 32 segments per full turn and at least one. Example: a half turn gives 16
            // steps and 17 points.
            var cSteps = Math.Max(1, (int)(32 * angSpan / TwoPi));
            var delta = angSpan / cSteps;
            // Clockwise sweeps step with decreasing angles.
            if (!ccw)
                delta = -delta;

            var angle = angStart;
            for (int i = 0; i <= cSteps; i++)
            {
                yield return cen.RadialMove(radius, angle);
                angle += delta;
            }
        }
    }
}

/*
 * Moves a slice line of a layout by a signed step, along Y when its angle is zero and along X
 * otherwise, and only if the new position stays inside the layout's bound.
 */
using Flux.API;
using PelbeRex;

namespace Vulcan
{
    /// <summary>
    /// Provides extension methods for Flux.API.Layout.
    /// </summary>
    public static class LytExtensions
    {
        public static bool MoveSliceLine(this Flux.API.Layout lyt, Flux.API.SliceLine sliceLine, double stepSize)
        {
            // double.IsNegative is also true for -0.0, so a step of -0.0 counts as backward.
            var isFwd = !(double.IsNegative(stepSize)); // positive is fwd || zero
            var bound = ((IStepCollection)lyt).Bound;
            if(sliceLine.Angle == 0)
            {
                var newY = sliceLine.Pt.Y + stepSize;
                // A forward step may land exactly on the maximum, but a backward step must stay
                // strictly above the minimum. With YMin 0 and Pt.Y 5, a step of -5 gives 0, so the
                // line stays put and the method returns false.
                if (isFwd && newY <= bound.YMax || !isFwd && newY > bound.YMin)
                {
                    sliceLine.Pt = new Point2(sliceLine.Pt.X, newY);
                    return true;
                }
            }
            else
            {
                var newX = sliceLine.Pt.X + stepSize;
                if (isFwd && newX <= bound.XMax || !isFwd && newX > bound.XMin)
                {
                    sliceLine.Pt = new Point2(newX, sliceLine.Pt.Y);
                    return true;
                }
            }

            return false;
        }
    }
}

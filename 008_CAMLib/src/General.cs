/*
 * Small value types shared across the library: an operation result carrying an optional error
 * text, and an axis position with an offset.
 */
using Flux.API;
using static CAMLib.NCDrawing;

namespace CAMLib
{
    // operation result processed by higher level components to show a message
    public struct OpResult
    {
        public bool Failed;
        public string Error;

        public OpResult(string error)
        {
            Error = error;
            // Failed is derived only from Error, so new OpResult() or new OpResult(null) both mean
            // success.
            Failed = Error != null;
        }
    }

    public struct Axis
    {
        public bool Referenced;
        public double Position;
        public double Offset;
        /// <summary>
        /// For example, Position 10 with Offset 2.5 gives ActualPosition 12.5.
        /// </summary>
        public double ActualPosition => Position + Offset;

        public Axis(double position, double offset = 0.0)
        {
            // Only this constructor sets Referenced; default(Axis) leaves it false.
            Referenced = true;
            Position = position;
            Offset = offset;
        }
    }
}

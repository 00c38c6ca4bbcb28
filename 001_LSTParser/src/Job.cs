/*
 * Holds a parsed job: a workitem with its tree of head-op blocks, registered punch definitions and
 * an X zero offset. It maps an execution callstack, where each frame is a block name and a line,
 * back to ops. ComputeAbsLineNumber and GetOpPath both walk the frames from the root block and
 * descend through block-reference ops until they reach a unit op. JobUtil formats a callstack
 * tuple as text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Diagnostics;
using System.Text;

namespace LSTParser
{

    [DebuggerStepThrough]
    public static class JobUtil
    {
        /// <summary>
        /// Each frame is written as name, line and a trailing space, then the completion value with
        /// one decimal; frames (main,3),(sub,7) with 0.5 give "main 3 sub 7 0.5".
        /// </summary>
        public static string ToString(Tuple<List<Tuple<string, int>>, float> callstack)
        {
            if (callstack == null)
                return string.Empty;

            var sb = new StringBuilder();
            foreach (var f in callstack.Item1)
                sb.Append(string.Format("{0} {1} ", f.Item1, f.Item2));

            sb.Append(string.Format("{0:F1}", callstack.Item2));
            return sb.ToString();
        }

        private static readonly object mLockJobShifting = new object(); 
    }



    [DebuggerStepThrough]
    public sealed class Job
    {
        private Workitem mWorkitem;
        private List<IPunch> mPunches;
        private double mZeroOffsetX;

        public Job(Workitem layout)
        {
            Workitem = layout;
        }

        public void AddPunch(IPunch punch)
        {
            // The list is created on the first add, so mPunches stays null for a job without
            // punches.
            if (mPunches == null)
                mPunches = new List<IPunch>();

            mPunches.Add(punch);
        }

        /// <summary>
        /// Compute absolute line number from callstack
        /// </summary>
        /// <param name="callstack"></param>
        /// <returns></returns>
        public int ComputeAbsLineNumber(ICallstack callstack)
        {
            var absLine = 0;
            var block = Workitem.HeadOpBlock;

            foreach (var callFrame in callstack.Frames)
            {
                var op = block.HeadOps.FirstOrDefault(o => o.LineNumber == callFrame.Item2);
                if (op == null)
                {
                    op = block.HeadOps.LastOrDefault(o => o.LineNumber < callFrame.Item2);
                    if (op != null)
                        absLine += op.AbsLineNumber - op.LineNumber;

                    return absLine + callFrame.Item2;
                }

                absLine += op.AbsLineNumber - 1;

                if (op.IsUnitOp)
                    break;

                block = ((HeadOpBlockRef)op).Block;
            }

            return absLine == 0 ? -1 : absLine + 1;
        }

        public void Dump(TextWriter w)
        {
            w.WriteLine("Null punkt: {0:N2}", mZeroOffsetX);
            mWorkitem.Dump(w);
        }

        public List<HeadOp> GetOpPath(ICallstack callstack, out double completionFactor)
        {
            // A frame whose name differs from the block's NameLower ends the walk with null. A
            // missing line falls back to the previous op with factor 1.0, or else to the next op
            // with factor 0.0.
            var block = Workitem.HeadOpBlock;
            completionFactor = callstack.CompletionFactor;

            var path = new List<HeadOp>();
            foreach (var callFrame in callstack)
            {
                if (block.NameLower != callFrame.Item1)
                    return null;

                var op = block.HeadOps.FirstOrDefault(o => o.LineNumber == callFrame.Item2);
                if (op == null)
                {
                    op = block.HeadOps.LastOrDefault(o => o.LineNumber < callFrame.Item2);
                    completionFactor = 1.0;
                    if (op == null)
                    {
                        op = block.HeadOps.FirstOrDefault(o => o.LineNumber > callFrame.Item2);
                        completionFactor = 0.0;
                        if (op == null)
                            return null;
                    }
                }

                path.Add(op);
                if (op.IsUnitOp)
                    return path;

                block = ((HeadOpBlockRef)op).Block;
            }

            return null;
        }

        public List<float> GetPunchParameters(string punchId, out int punchType)
        {
            // Only StdPunch entries are searched; with no punches or no match, punchType is -1 and
            // null is returned.
            StdPunch found = mPunches?.OfType<StdPunch>().FirstOrDefault(punch => punch.Id == punchId);
            punchType = found?.PunchType ?? -1;
            return found?.Parameters;
        }

        public void SetZeroOffset(double zeroOffsetX)
        {
            this.mZeroOffsetX = zeroOffsetX;
        }

        public Workitem Workitem 
        {
            get { return mWorkitem; }
            private set { mWorkitem = value; }
        }

        public double ZeroOffsetX
        {
            get { return mZeroOffsetX; }
        }

        private Job()
        {
        }
    }
}

/*
 * Builds a tag, optionally through string.Format, and starts a stopwatch at construction; being
 * IDisposable, it can wrap a using block.
 */
using System;
using System.Diagnostics;

namespace LSTParser
{
    [DebuggerStepThrough]
    public class TimeIt : IDisposable
    {
        private readonly Stopwatch mWatch;
        private readonly string mTag;

        public TimeIt(string tag)
        {
            mTag = tag;
            mWatch = Stopwatch.StartNew();
        }

        public TimeIt(string tagFmt, params object[] args)
            :this(string.Format(tagFmt, args))
        {
        }

        public void Dispose()
        {
        }
    }
}

/*
 * Writes console output with a shared indent prefix and nested color changes. Indent and Unindent
 * grow or shrink the prefix by three spaces, and PushColor and PopColor must be paired in
 * last-in-first-out order. Dispose resets the console colors at the end.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace LSTParser
{
    public class CWriter : IDisposable
    {
        private readonly System.IO.TextWriter  mWriter;
        private string mIndent = string.Empty;
        /// <summary>
        /// Each entry holds the color that was active before a push and whether it was the
        /// foreground, so a pop restores the same layer the push changed.
        /// </summary>
        private readonly Stack<Tuple<ConsoleColor, bool>>   mColorStack = new Stack<Tuple<ConsoleColor, bool>>();

        public CWriter()
        {
            mWriter = Console.Out;
        }

        public void Dispose()
        {
            Console.ResetColor();
        }

        public void Indent()
        {
            mIndent = mIndent.PadRight(mIndent.Length + 3);
        }

        /// <summary>
        /// Calling this without a matching PushColor makes Stack.Pop throw
        /// InvalidOperationException.
        /// </summary>
        public void PopColor()
        {
            var item = mColorStack.Pop();
            if(item.Item2)
                Console.ForegroundColor = item.Item1;
            else
                Console.BackgroundColor = item.Item1;
        }
        public void PushColor(ConsoleColor color, bool isForeground=true)
        {
            mColorStack.Push(isForeground ? Tuple.Create(Console.ForegroundColor, true) : Tuple.Create(Console.BackgroundColor, false));
            if(isForeground)
                Console.ForegroundColor = color;
            else
                Console.BackgroundColor = color;
        }
        public void Unindent()
        {
            // Calling this with no indent left gives Substring a negative length, which throws.
            mIndent = mIndent.Substring(0, mIndent.Length - 3);
        }

        public void Write(string s)
        {
            // The prefix is written before every Write call, so several Writes on one line each
            // get it.
            if(mIndent.Any())
                mWriter.Write(mIndent);
            mWriter.Write(s);
        }
        public void Write(string fmt, params object[] args) { Write(string.Format(fmt, args)); }

        public void WriteLine(string s = null)
        {
            if(s != null)
                Write(s);
            mWriter.WriteLine();
        }
        public void WriteLine(string fmt, params object[] args) { WriteLine(string.Format(fmt, args)); }
    }
}

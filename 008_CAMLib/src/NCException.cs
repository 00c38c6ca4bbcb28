/*
 * Exception for NC program errors, built from a plain message, a message with an inner exception,
 * a format string with arguments, or a message with a type label.
 */
using System;

namespace CAMLib
{
    [Serializable]
    public class NCException : Exception
    {
        public NCException(string message) : base(message)
        {
        }

        public NCException(string message, string type) : base(message)
        {
            // The type label is stored in Source, so callers read it from there.
            Source = type;
        }

        public NCException(string message, Exception innerException) : base(message, innerException)
        {
        }

        /// <summary>
        /// A call with exactly two strings binds to the type-label constructor instead, so that
        /// second string is never formatted into the message.
        /// </summary>
        public NCException(string fmt, params object[] args) : base(string.Format(fmt, args))
        {
        }

        public enum ExceptionType
        {
            IncorrectPgmNumber = 0,
            NestedSubroutineError = 1,
            G27BlockNumberError = 2,
            G27BlockNumberMissing = 3,
            IncorrectSubPgmFile = 4,
            G27MaxValueError = 5,
            G27LoopCounterror = 6,
            IncorrectG2G3StartEndPoint = 7,
            M1014SyncError = 8,
            UnknowGCommand = 9,
            SubJobCountExceeded = 10,
        }
    }
}

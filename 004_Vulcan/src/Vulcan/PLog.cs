/*
 * Writes log messages to the console; the level argument is ignored.
 */
using System;

namespace Vulcan
{
    public static class PLog
    {
        public static void OutL(ELog log, string message)
        {
            System.Console.WriteLine(message);
        }
    }

    public enum ELog
    {
        Info = 0,
        Error = 1,
    }
}

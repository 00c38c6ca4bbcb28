/*
 * Declares error, info and warning logging, each as a plain message or as a format string with
 * arguments.
 */
namespace LSTParser
{
    public interface ILogger
    {
        void Error(string msg);
        void Error(string msgFmt, params object[] args);
        void Info(string msg);
        void Info(string msgFmt, params object[] args);
        void Warn(string msg);
        void Warn(string msgFmt, params object[] args);
    }
}

/*
 * Implements ILogger by passing each message to Debug.WriteLine with its level name in front,
 * padded so that the message texts line up in one column.
 */
namespace Evritix.Library
{
    #region Using Directives

    using System.Diagnostics;

    #endregion
    public class DebugLogger : ILogger
    {
        #region Public Methods
        public void LogDebug(string message)
        {
            // Debug.WriteLine is compiled in only when the DEBUG symbol is defined, so in a
            // release build every method here writes nothing.
            Debug.WriteLine("DEBUG:  " + message);
        }

        public void LogError(string message)
        {
            Debug.WriteLine("ERROR:  " + message);
        }

        public void LogFatal(string message)
        {
            Debug.WriteLine("FATAL:  " + message);
        }

        public void LogInfo(string message)
        {
            Debug.WriteLine("INFO:   " + message);
        }

        public void LogTrace(string message)
        {
            Debug.WriteLine("TRACE:  " + message);
        }

        public void LogWarn(string message)
        {
            Debug.WriteLine("WARN:   " + message);
        }
        #endregion
    }
}

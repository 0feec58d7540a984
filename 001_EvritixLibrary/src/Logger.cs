/*
 * Static Logger forwards every log call to an ILogger resolved from a Ninject kernel.
 * ConsoleLogger is an ILogger that writes level-prefixed lines to standard output.
 * InitialiseLogger must run before any log call, because until then the stored logger is null and
 * every call throws NullReferenceException.
 */
namespace Evritix.Library
{
    #region Using Directives

    using System;

    using Ninject;

    #endregion

    internal static class Logger
    {
        /// <summary>
        /// Resolves the ILogger; calling this again replaces the logger for all later calls.
        /// </summary>
        internal static void InitialiseLogger(IKernel kernel)
        {
            logger = kernel.Get<ILogger>();
        }

        #region Fields

        private static ILogger logger;

        #endregion

        internal static void LogDebug(string message)
        {
            logger.LogDebug(message);
        }

        internal static void LogError(string message)
        {
            logger.LogError(message);
        }

        internal static void LogFatal(string message)
        {
            logger.LogFatal(message);
        }

        internal static void LogInfo(string message)
        {
            logger.LogInfo(message);
        }

        internal static void LogTrace(string message)
        {
            logger.LogTrace(message);
        }

        internal static void LogWarn(string message)
        {
            logger.LogWarn(message);
        }
    }

    /// <summary>
    /// Uses the same prefixes and padding as the debug-output logger, but writes to the console in
    /// every build.
    /// </summary>
    public class ConsoleLogger : ILogger
    {
        #region Public Methods
        public void LogDebug(string message)
        {
            Console.WriteLine("DEBUG:  " + message);
        }

        public void LogError(string message)
        {
            Console.WriteLine("ERROR:  " + message);
        }

        public void LogFatal(string message)
        {
            Console.WriteLine("FATAL:  " + message);
        }

        public void LogInfo(string message)
        {
            Console.WriteLine("INFO:   " + message);
        }

        public void LogTrace(string message)
        {
            Console.WriteLine("TRACE:  " + message);
        }

        public void LogWarn(string message)
        {
            Console.WriteLine("WARN:   " + message);
        }
        #endregion
    }
}

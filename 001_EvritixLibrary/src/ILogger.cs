namespace Evritix.Library
{
    /// <summary>
    /// Logging interface, to plug into the builtin logger.
    /// </summary>
    public interface ILogger
    {
        /// <summary>
        /// Log a debug message.
        /// </summary>
        /// <param name="message">Message to log.</param>
        void LogDebug(string message);

        /// <summary>
        /// Log an error message.
        /// </summary>
        /// <param name="message">Message to log.</param>
        void LogError(string message);

        /// <summary>
        /// Log a fatal message.
        /// </summary>
        /// <param name="message">Message to log.</param>
        void LogFatal(string message);

        /// <summary>
        /// Log an info message.
        /// </summary>
        /// <param name="message">Message to log.</param>
        void LogInfo(string message);

        /// <summary>
        /// Log a trace message.
        /// </summary>
        /// <param name="message">Message to log.</param>
        void LogTrace(string message);

        /// <summary>
        /// Log a warning.
        /// </summary>
        /// <param name="message">Message to log.</param>
        void LogWarn(string message);
    }
}

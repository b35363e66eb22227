using System;

namespace Melmevo.Utilities
{
    /// <summary>
    /// The application log as its users see it (RLLogger.GetLogger() returns the shared one).
    /// </summary>
    public interface IRLLogger
    {
        /// <summary>Names the log file and switches file logging on or off.</summary>
        /// <param name="logName">The log file name (".log" is added when missing).</param>
        /// <param name="logToFile">False stops lines being written.</param>
        /// <param name="maxSizeMB">A log file bigger than this at start is begun afresh; 0 keeps it whatever its size.</param>
        /// <param name="showExceptions">Whether unhandled exceptions are also written to the console.</param>
        void Initialize(string logName, bool logToFile, int maxSizeMB = 100, bool showExceptions = true);

        /// <summary>Logs every exception the program does not handle.</summary>
        void LogUnhandledExceptions();

        /// <summary>Adds a provider that also keeps the exceptions logged.</summary>
        void AddProvider(ExceptionSerialization provider);

        void LogMessage(string message);

        /// <summary>Logs a one-line message (kept as the last short message).</summary>
        void LogShortMessage(string message);

        void LogException(Exception exception, bool showMessage = false);
    }
}

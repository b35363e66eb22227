namespace Melmevo.Utilities
{
    /// <summary>
    /// Static access to the application log (<see cref="RLLogger"/>) for the set-up program,
    /// which logs a line without holding the logger. Kept in this program (internal): a public
    /// Logger in Melmevo.Utilities would clash with NLog's Logger in the files that import both.
    /// </summary>
    internal static class Logger
    {
        /// <summary>Appends a time-stamped line to the application log.</summary>
        public static void LogMessage(string message)
        {
            RLLogger.GetLogger().LogMessage(message);
        }
    }
}

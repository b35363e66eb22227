/*
 * Builds one shared wrapper around an RLLogger on first access to LogManager, configuring the
 * logger before it is stored. LogException then turns an exception into a one-line summary and
 * writes it, followed by the exception itself.
 */
using System;
using System.IO;
using System.Reflection;
using Melmevo.Utilities;

namespace Melmevo.VBOXTestSuite.PluginBase
{
    public class VBOXTestSuiteLogManager
    {
        private static VBOXTestSuiteLogManager logManager;
        private readonly IRLLogger rlLogger;

        private VBOXTestSuiteLogManager(IRLLogger logger)
        {
            this.rlLogger = logger;
        }

        /// <summary>
        /// Gets the singleton instance of the log manager.
        /// </summary>
        public static VBOXTestSuiteLogManager LogManager
        {
            get
            {
                // Later reads return the stored instance; if GetLogger gave null, the wrapper
                // still exists and its logging calls do nothing.
                if (logManager == null)
                {
                    IRLLogger logger = RLLogger.GetLogger();

                    logger?.AddProvider(new ExceptionSerialization());

                    // Example: entry assembly "Foo.exe" gives log name "Foo"; with no entry
                    // assembly the name is empty.
                    logger?.Initialize(Path.GetFileNameWithoutExtension(Assembly.GetEntryAssembly()?.Location ?? string.Empty), true, 100);

                    logger?.LogUnhandledExceptions();

                    // Helps to trace back what the last log was before a crash
                    if (logger != null) ((RLLogger)logger).LogPreviousShortMessageAsAdditionalMessageInException = true;

                    logManager = new VBOXTestSuiteLogManager(logger);
                }

                return logManager;
            }
        }

        public void LogException(Exception ex, bool isterminating, string headerString = null)
        {
            // Example: header "Load", message "boom", terminating gives "CRASHED!!!,Load; Top
            // Level Message: boom", logged before the exception.
            var topLevelMessage = $"Top Level Message: {ex?.Message}";
            if (!string.IsNullOrEmpty(headerString))
                topLevelMessage = $"{headerString}; {topLevelMessage}";

            if (isterminating)
                topLevelMessage = $"CRASHED!!!,{topLevelMessage}";
            rlLogger?.LogShortMessage(topLevelMessage);
            rlLogger?.LogException(ex);
        }
    }
}

using System;
using System.Collections.Generic;

namespace Melmevo.Utilities
{
    /// <summary>
    /// A logger for integration tests: keeps the lines in memory and records whether an exception was logged.
    /// </summary>
    public class FakeRLLoggerForIntegrationTest : IRLLogger
    {
        /// <summary>A fresh logger each time, so one test's calls do not show in the next.</summary>
        public static FakeRLLoggerForIntegrationTest GetLogger() => new FakeRLLoggerForIntegrationTest();

        public List<string> Messages { get; } = new List<string>();

        public bool CalledLogException { get; private set; }

        public void Initialize(string logName, bool logToFile, int maxSizeMB = 100, bool showExceptions = true)
        {
        }

        public void LogUnhandledExceptions()
        {
        }

        /// <summary>Exceptions stay in memory here, so providers are not used.</summary>
        public void AddProvider(ExceptionSerialization provider)
        {
        }

        public void LogMessage(string message) => Messages.Add(message);

        public void LogShortMessage(string message) => Messages.Add(message);

        public void LogException(Exception exception, bool showMessage = false)
        {
            CalledLogException = true;
            Messages.Add(exception.ToString());
        }
    }
}

using System;
using System.Collections.Generic;
using System.IO;

namespace Melmevo.Utilities
{
    /// <summary>
    /// The application log: one shared logger that appends time-stamped lines to a log file.
    /// </summary>
    public class RLLogger : IRLLogger
    {
        private static readonly RLLogger Instance = new RLLogger();
        private readonly object fileLock = new object();
        private bool logToFile = true;
        private bool showExceptions = true;
        private bool unhandledHooked;
        private readonly List<ExceptionSerialization> providers = new List<ExceptionSerialization>();

        private RLLogger()
        {
            LogFileName = Path.Combine(Path.GetTempPath(), Path.GetFileNameWithoutExtension(AppDomain.CurrentDomain.FriendlyName) + ".log");
        }

        /// <summary>The file the log is appended to.</summary>
        public string LogFileName { get; set; }

        public static RLLogger GetLogger() => Instance;

        public void Initialize(string logName, bool logToFile, int maxSizeMB = 100, bool showExceptions = true)
        {
            if (!logName.EndsWith(".log", StringComparison.OrdinalIgnoreCase))
            {
                logName += ".log";
            }

            LogFileName = Path.Combine(Path.GetTempPath(), logName);
            this.logToFile = logToFile;
            this.showExceptions = showExceptions;
            var file = new FileInfo(LogFileName);
            if (maxSizeMB > 0 && file.Exists && file.Length > maxSizeMB * 1024L * 1024L)
            {
                file.Delete();
            }
        }

        public void LogUnhandledExceptions()
        {
            if (this.unhandledHooked)
            {
                return;
            }

            this.unhandledHooked = true;
            AppDomain.CurrentDomain.UnhandledException += (s, e) =>
            {
                if (e.ExceptionObject is Exception exception)
                {
                    LogException(exception, this.showExceptions);
                }
            };
        }

        public void AddProvider(ExceptionSerialization provider)
        {
            lock (this.fileLock)
            {
                this.providers.Add(provider);
            }
        }

        public void LogMessage(string message)
        {
            if (!this.logToFile)
            {
                return;
            }

            lock (this.fileLock)
            {
                try
                {
                    File.AppendAllText(LogFileName, $"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff} {message}{Environment.NewLine}");
                }
                catch (IOException)
                {
                    // The log must never stop the program: a line that cannot be written is lost.
                }
                catch (UnauthorizedAccessException)
                {
                }
            }
        }

        private string previousShortMessage;

        /// <summary>
        /// When set, an exception logged is followed by the last one-line message logged before it
        /// (what the program was doing when it failed).
        /// </summary>
        public bool LogPreviousShortMessageAsAdditionalMessageInException { get; set; }

        /// <summary>Logs a one-line message, as <see cref="LogMessage"/>.</summary>
        public void LogShortMessage(string message)
        {
            previousShortMessage = message;
            LogMessage(message);
        }

        /// <summary>Logs the exception with its stack trace; with showMessage it is also written to the console.</summary>
        public void LogException(Exception exception, bool showMessage = false)
        {
            LogMessage($"EXCEPTION: {exception}");
            if (LogPreviousShortMessageAsAdditionalMessageInException && !string.IsNullOrEmpty(previousShortMessage))
            {
                LogMessage($"Previous message: {previousShortMessage}");
            }
            if (this.logToFile)
            {
                lock (this.fileLock)
                {
                    // Providers keep the exception in an Exceptions folder beside the log file.
                    foreach (var provider in this.providers)
                    {
                        try
                        {
                            provider.Serialize(exception, Path.Combine(Path.GetDirectoryName(LogFileName), "Exceptions"));
                        }
                        catch (IOException)
                        {
                        }
                        catch (UnauthorizedAccessException)
                        {
                        }
                    }
                }
            }

            if (showMessage)
            {
                Console.Error.WriteLine(exception.Message);
            }
        }
    }
}

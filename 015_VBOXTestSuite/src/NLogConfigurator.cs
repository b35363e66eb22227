/*
 * Builds an NLog configuration that writes Warn and higher events from every logger to a daily
 * rolling file in a machine-wide application data folder. BuildConfiguration only creates the
 * configuration object, and Configure installs it on LogManager. Both take the folder from
 * GetLogDirectory. A private layout writes each event as pipe-separated fields and appends any
 * exception.
 */
using System.Globalization;
using System.IO;
using NLog;
using NLog.Config;
using NLog.Layouts;
using NLog.LayoutRenderers;
using NLog.Targets;

namespace VBOXTestSuite;

/// <summary>
/// Sets up NLog to store warnings and errors to a shared log file.
/// </summary>
public static class NLogConfigurator
{
    /// <summary>
    /// This value is both the target's Name and the key it is registered under, so looking up this
    /// name in the configuration finds the file target.
    /// </summary>
    public const string FileTargetName = "file";

    private const string LogFileName = "log.txt";
    /// <summary>
    /// NLog replaces {#} with the archive number; with rolling numbering the newest archive gets
    /// the lowest index and older ones move up.
    /// </summary>
    private const string ArchiveFileName = "log.{#}.txt";
    /// <summary>
    /// With daily archiving, this keeps about a week of past logs before the oldest archive is
    /// removed.
    /// </summary>
    private const int MaxArchiveFileCount = 7;
    private const string LogDirectoryName = "Logs";
    private const string CompanyFolderName = "Melmevo";
    private const string ProductFolderName = "VBOXTestSuite";
    private const string AllLoggersPattern = "*";

    /// <summary>
    /// Install the Warning-and-above file logger as the active NLog configuration.
    /// Safe to call once during application start-up. On any failure the
    /// configuration is reset to an empty (no-op) configuration and the
    /// exception is rethrown.
    /// </summary>
    public static void Configure()
    {
        try
        {
            LogManager.Configuration = BuildConfiguration();
        }
        catch
        {
            // Reset to a clean empty config so any partial state is discarded
            // and LogManager remains usable.
            LogManager.Configuration = new LoggingConfiguration();
            throw;
        }
    }

    /// <summary>
    /// Build the file-logging configuration without touching the global <see cref="LogManager"/>.
    /// </summary>
    public static LoggingConfiguration BuildConfiguration()
    {
        string logDirectory = GetLogDirectory();

        FileTarget fileTarget = new FileTarget
        {
            Name = FileTargetName,
            FileName = Path.Combine(logDirectory, LogFileName),
            ArchiveFileName = Path.Combine(logDirectory, ArchiveFileName),
            ArchiveEvery = FileArchivePeriod.Day,
            ArchiveNumbering = ArchiveNumberingMode.Rolling,
            MaxArchiveFiles = MaxArchiveFileCount,
            Layout = new WarningLogLayout(),
        };

        LoggingConfiguration config = new LoggingConfiguration();
        config.AddTarget(FileTargetName, fileTarget);
        // The wildcard matches every logger name, and Warn is the minimum level, so Info, Debug
        // and Trace events are never written.
        config.LoggingRules.Add(new LoggingRule(AllLoggersPattern, LogLevel.Warn, fileTarget));
        return config;
    }

    /// <summary>
    /// CommonApplicationData is shared by all users, so every account on the machine writes to the
    /// same log folder.
    /// </summary>
    public static string GetLogDirectory() =>
        Path.Combine(
            System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData),
            CompanyFolderName,
            ProductFolderName,
            LogDirectoryName);

    /// <summary>
    /// Layout used by the file logger: "yyyy-MM-dd HH:mm:ss.ffff|LEVEL|Logger|Message"
    /// with an inline-appended exception when the event carries one.
    /// </summary>
    private sealed class WarningLogLayout : Layout
    {
        private const string LongDateFormat = "yyyy-MM-dd HH:mm:ss.ffff";
        private const string FieldSeparator = "|";
        private const string ExceptionPrefix = "Exception:";
        private const string ExceptionFormat = "type,message,stacktrace";
        private const string InnerExceptionFormat = "shortType,message,stacktrace";
        private const int MaxInnerExceptionLevel = 5;

        /// <summary>
        /// Writes the outer exception with its full type name, message and stack trace, followed by
        /// up to five inner exceptions using short type names.
        /// </summary>
        private readonly ExceptionLayoutRenderer exceptionRenderer = new()
        {
            Format = ExceptionFormat,
            MaxInnerExceptionLevel = MaxInnerExceptionLevel,
            InnerFormat = InnerExceptionFormat,
        };

        protected override string GetFormattedMessage(LogEventInfo? logEvent)
        {
            if (logEvent is null)
                return string.Empty;

            // For example, an Error from logger Main with message "Failed" gives
            // "<timestamp>|ERROR|Main|Failed " with a trailing space; a null level leaves that
            // field empty.
            string baseMessage = logEvent.TimeStamp.ToString(LongDateFormat, CultureInfo.InvariantCulture)
                       + FieldSeparator + logEvent.Level?.Name?.ToUpperInvariant()
                       + FieldSeparator + logEvent.LoggerName
                       + FieldSeparator + logEvent.FormattedMessage
                       + " ";

            // Without an exception, the trailing space stays at the end of the line.
            if (logEvent.Exception == null)
                return baseMessage;

            // The exception text follows the trailing space directly, with no space after the
            // prefix's colon.
            return baseMessage + ExceptionPrefix + exceptionRenderer.Render(logEvent);
        }
    }
}

using System;
using Melmevo.Utilities;

namespace Melmevo.Licensing
{
    /// <summary>
    /// Writes the errors of the licensing web calls (registration, usage reports) to the application log;
    /// those calls carry on without the server.
    /// </summary>
    internal static class LicensingLog
    {
        public static void Report(Exception exception, string operation)
        {
            RLLogger.GetLogger().LogMessage($"Licensing: {operation} failed");
            RLLogger.GetLogger().LogException(exception);
        }
    }
}

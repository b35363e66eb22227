using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Melmevo.DataSource;
using Melmevo.FileRoutines;
using Melmevo.FileRoutines.MelmevoDataFile;

namespace Melmevo.SessionManager
{
    /// <summary>
    /// What the host's file information, test runs and test API read of any session, whichever kind
    /// it is: the spread of its positions, the IMU whose channels it carries, its records as a VBO file.
    /// </summary>
    public static class SessionBaseFileInfoExtension
    {
        /// <summary>
        /// The distance from the mean position within which the given percentage of the session's
        /// positions lie (0 when it has no position).
        /// </summary>
        public static double? CalculateCEP(this SessionBase session, double percentage)
        {
            return session is VbbSession vbb
                ? VbbSessionExtension.CalculateCEP(vbb, percentage)
                : InMemorySessionBaseExtension.CalculateCEP((InMemorySessionBase)session, percentage);
        }

        /// <summary>
        /// The name of the IMU module whose channels the session has (its channel group's name, e.g.
        /// "IMU05-S"); empty when it has none.
        /// </summary>
        public static string GetIMUName(this SessionBase session)
        {
            return session.AllAvailableChannels?.FirstOrDefault(c => c.GroupName != null && c.GroupName.IndexOf("IMU", StringComparison.OrdinalIgnoreCase) >= 0)?.GroupName
                ?? string.Empty;
        }

        /// <summary>
        /// Writes the session's records between the two UTC times (including the day; null for the
        /// session's start or end) as a VBO file, on a worker thread, with the session's standard and
        /// CAN channels and creation line. <paramref name="completed"/> then gets (null, 100) once the
        /// file is written, or the error that stopped it. VBO numbers are written in the invariant
        /// format whatever the culture.
        /// </summary>
        public static void SaveAsVbo(this SessionBase session, string fileName, double? startUtcTimeIncludingDay, double? endUtcTimeIncludingDay,
            CultureInfo culture, Action<(Exception error, double percentage)> completed, List<SessionChannelInfo> channelsToInclude = null)
        {
            Task.Run(() =>
            {
                try
                {
                    List<Sample> samples = (session is VbbSession vbb
                        ? vbb.GetSamplesToExportAsVbo(channelsToInclude, false, startUtcTimeIncludingDay, endUtcTimeIncludingDay)
                        : ((InMemorySessionBase)session).GetSamplesToExportAsVbo(channelsToInclude, false, startUtcTimeIncludingDay, endUtcTimeIncludingDay)).ToList();
                    var details = new Melmevo.FileRoutines.MelmevoDataFile.File.Details
                    {
                        CreationDateTime = session.CreationDateTime,
                        LineCount = samples.Count,
                        AvailableChannels = samples.Where(c => c.StandardChannels != null).SelectMany(c => c.StandardChannels.Channels)
                            .Select(c => c.StandardChannel).Distinct().Aggregate(VBoxChannel.None, (mask, channel) => mask | channel),
                        AvailableCanChannels = samples.Where(c => c.CanChannels != null).SelectMany(c => c.CanChannels.Channels)
                            .GroupBy(c => c.Name).Select(c => new Melmevo.FileRoutines.MelmevoDataFile.File.CanChannel(c.Key, c.First().Units)).ToList(),
                    };
                    Melmevo.FileRoutines.MelmevoDataFile.MelmevoDataFile.SaveToVbo(new ParsedData { Details = details }, samples, fileName, true, null, null, null, false);
                    completed?.Invoke((null, 100));
                }
                catch (Exception ex)
                {
                    completed?.Invoke((ex, 0));
                }
            });
        }
    }
}

using Melmevo.DataSource;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using static Melmevo.FileRoutines.MelmevoDataFile.VbbFile;

namespace Melmevo.SessionManager
{
    internal abstract partial class SessionBaseService<SessionClass>
    {
        /// <summary>
        /// Passes the session's records through the calculated channels and counts them as its GNSS
        /// records; a cancelled scan stops at the record it reached.
        /// </summary>
        protected static void CountRecordsWithCalculatedChannels(CalculatedChannelService calculatedChannelService, SessionClass session, IEnumerable<ChannelsRecord> records, CancellationToken? cancellationToken)
        {
            int count = 0;
            foreach (var record in calculatedChannelService.PopulateForModifiedSessions(session, records))
            {
                cancellationToken?.ThrowIfCancellationRequested();
                count++;
            }

            session.GPSGroupRecordCount = count;
        }

        /// <summary>
        /// Writes the session back to its file with the channels added to it. Only sessions kept in
        /// a file that can take added channels (VBB) are saved this way.
        /// </summary>
        internal virtual Task SaveFileAsync(SessionClass session, bool addPrefixForAdditionalChannels, List<SessionChannelInfo> additionalChannelsToSave,
            string saveasfileName = null, Action<double> PercentComplete = null, CancellationToken? cancellationToken = null,
            Action<ValueTuple<Exception, bool>> SaveCompletedCallBack = null)
        {
            throw new NotSupportedException($"A {session.GetType().Name} is not saved back to a file.");
        }

        internal virtual Task SaveBackAsync(SessionClass session,
            List<ValueTuple<List<ChannelDefinition>, List<ValueTuple<double, List<double>>>>> additionalChannelvals, List<ChannelInformationDefinition> sessionChannels,
            Action<double> PercentComplete = null)
        {
            throw new NotSupportedException($"A {session.GetType().Name} is not saved back to a file.");
        }
    }
}

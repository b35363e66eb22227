using Melmevo.DataSource;
using Melmevo.SessionManager.Database;
using Melmevo.DataSource.Database;
using Melmevo.DataSource.Utils;
using Melmevo.Geodetics;
using System;
using Melmevo.SessionManager.Messages;
using System.Linq;
using Melmevo.FileRoutines.MelmevoDataFile;
using Melmevo.FileRoutines;
using Melmevo.SessionManager.Analog.Channels;

namespace Melmevo.SessionManager {
    using Melmevo.Core;
    
    /// <summary>
    /// Class to provide the methods accessible to the user (host)
    /// </summary>
    internal class OnlineSessionService : InMemorySessionService {
        private CalculatedChannelService calculatedchannelservice = new CalculatedChannelService();
     
        #region Internal Methods

        /// <summary>
        /// Records for a null or muted session are ignored. Gps latency is worked out once, from
        /// the first record, and kept for the session.
        /// </summary>
        internal void AddRecord(OnlineSession session, GNSSGroupChannelsRecord record) {
            if (session == null) return;
            if (session.Mute) return;
#if GPS_LATENCY_TABLE
            // left out: the latency table of the devices (VBoxData.GetGpsLatency) is not in the
            // tree, so an online session has no GPS latency
            if (!session.GpsLatency.HasValue) {
                // The predictive latency is used only when the session has the flag channel and
                // this first record's flag equals 1.
                bool usePredictiveGPSForGPSLatency = session.AllAvailableChannels.Any(c => c.StandardChannel == VBoxChannel.UsePredictiveFlag) && record.GetChannelValue(VBoxChannel.UsePredictiveFlag) == 1;
                session.GpsLatency = VBoxData.GetGpsLatency(session.Type, session.EngineType, session.FirmWareVersion, usePredictiveGPSForGPSLatency);
            }
#endif
            //If this is the first record and our session isn't an empty session - set the previous record as null 
            //so that the two locations at the start aren't used to calculate smoothing factors
            if (session.LastRecordReceived == null && !(session is OnlineEmptySession)) {
                // The smoothing state is shared through OnlineEmptySession.LastInstance, so it
                // must be cleared before the calculated channels are added.
                OnlineEmptySession.LastInstance.PreviousRecord = null;
            }
            GNSSGroupChannelsRecord nrecord = this.calculatedchannelservice.AddCalculatedChannels(session, record, OnlineEmptySession.LastInstance.PreviousRecord, session.LogRate, OnlineEmptySession.LastInstance.RelativeHeightSmoother, OnlineEmptySession.LastInstance.CalculatedYawRateSmoother, OnlineEmptySession.LastInstance.ImuYawRateChannel, OnlineEmptySession.LastInstance.HasVerticalVelocity, OnlineEmptySession.LastInstance.HasROT, false);
            // When no calculated record comes back, nothing is stored, LastRecordReceived keeps
            // its old value and no event is raised.
            if (nrecord != null) {
                bool isTestingFitRecord = false;
                // This is set even for the empty session, so the next session can carry smoothing
                // on from it.
                OnlineEmptySession.LastInstance.PreviousRecord = nrecord;
                //Don't store the first record
                if (!(session is OnlineEmptySession)) {
                    if (!record.DashboardOnlyData) {
                        bool fitfordashboard;
                        double absUTCtime;
                        datastorageservice.Add(session.Storage, session, nrecord.GetUtcTime(), nrecord.Sample, 0, out fitfordashboard, out absUTCtime);
                        this.calculatedchannelservice.PopulateUtcTimeMaps(session, record, absUTCtime);
                        session.GPSGroupRecordCount++;
                        // FitForTest can be true only for a record that was stored. Dashboard-only
                        // records and empty-session records always keep false.
                        isTestingFitRecord = !fitfordashboard;
                    }           
                }
                session.LastRecordReceived = record;
                record.FitForTest = isTestingFitRecord;
                SessionsMaster.RaiseDataReceivedEvent(new DataReceivedMessage() { Session = session, RecordReceived = record, ProgressPercentage = 0 });
            }
        }

        #endregion
        #region Internal Properties
        /// <summary>
        /// Lookup order is: replaced channel, then context-based channel, then session-level
        /// channel, then any available channel. The last two must match both the key and the group
        /// id.
        /// </summary>
        internal override SessionChannelInfo GetSessionChannelInfo(InMemorySessionBase session, MelmevoChannel channel, string contextId) {
            OnlineSession onlineSession = session as OnlineSession;
            if (!onlineSession.HasMultipleChannelGroups) return base.GetSessionChannelInfo(session, channel, contextId);
            VbbMelmevoChannel vbbchannel = channel as VbbMelmevoChannel;
            byte? groupId = (byte?)vbbchannel?.GroupId;
            if (!groupId.HasValue) return base.GetSessionChannelInfo(session, channel, contextId);
            SessionChannelInfo ret = null;
            if (!string.IsNullOrEmpty(contextId)) {
                ret = session.GetReplacedChannel(contextId, channel);
                if (ret == null) {
                    ret = session.GetContextBasedChannel(contextId, channel);
                }
            }
            
            if (ret == null) ret = session.AvailableSessionLevelChannels.FirstOrDefault(c => c.ToMelmevoChannel().GetKey() == channel.GetKey() && c.GroupId == groupId.Value);

            if (ret == null) {
                ret = session.AllAvailableChannels.FirstOrDefault(c => c.ToMelmevoChannel().GetKey() == channel.GetKey() && c.GroupId == groupId.Value);
            }
            return ret;
        }
        #endregion
    }
}

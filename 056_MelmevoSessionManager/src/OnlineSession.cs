using Melmevo.Core;
using Melmevo.DataSource;
using Melmevo.FileRoutines;
using Melmevo.Utilities;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Melmevo.SessionManager
{
    /// <summary>
    /// Online session with GNSS Records, Tracker data and ENV data.
    /// </summary>
    public partial class OnlineSession : InMemorySessionBase
    {
        internal const string OnlineSessionKeyPrefix = "Session";

        /// <summary>
        /// Is the session paused (Receiving another thread)
        /// </summary>
        public bool IsPaused { get; set; }

        /// <summary>
        /// Port name, which this session is connected to
        /// </summary>
        public string PortName { get; set; }

        /// <summary>
        /// SO whether the session has trigger time.
        /// This is set when there is trigger_time in the gpgga sentence.
        /// </summary>
        public bool HasTriggerEventTime { get; set; }

        /// <summary>
        /// Whether the session carries tracker data
        /// </summary>
        public bool HasMultipleChannelGroups { get; private set; }

        /// <summary>
        /// com port channel information read from the device.
        /// </summary>
        public List<CanChannel> ComPortChannels { get; private set; }

        /// <summary>
        /// Does the session have video
        /// </summary>
        public override bool HasVideo
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// LastRecordReceived
        /// </summary>
        public ChannelsRecord LastRecordReceived { get; internal set; }

        /// <summary>
        /// To mute Online device mode.
        /// </summary>
        public bool Mute { get; set; }

        static string GenerateSessionName(string hostid, string prefix)
        {
            int lastIndex = 0;
            var sessions = SessionsMaster.Instance.GetSessions(hostid);
            if (sessions != null && sessions.Count > 0)
            {
                var lastsession = sessions.Last();
                // Names are numbered on from the last session only when its name starts with the
                // prefix and the rest parses as a number.
                if (!string.IsNullOrEmpty(lastsession.SessionDisplayName) && lastsession.SessionDisplayName.StartsWith(prefix))
                {
                    string numberStr = lastsession.SessionDisplayName.Replace(prefix, string.Empty).Trim();
                    
                    if (int.TryParse(numberStr, out lastIndex))
                    {
                        string newCaption = string.Format(Properties.Resources.OnlineSessionDefaultTitle, (lastIndex + 1).ToString());
                        // Counts up past names already taken. Example: last is "Session 3" and
                        // "Session 4" exists, so it gives "Session 5".
                        while (sessions.Any(c => c.SessionDisplayName == newCaption))
                        {
                            lastIndex++;
                            newCaption = string.Format(Properties.Resources.OnlineSessionDefaultTitle, (lastIndex + 1).ToString());
                        }
                        return newCaption;
                    }
                }

            }
            // Otherwise the number is one past the count of online sessions for this host, which
            // may already be in use.
            return string.Format(Properties.Resources.OnlineSessionDefaultTitle, (SessionsMaster.Instance.OnlineSessionCount(hostid) + 1).ToString());
        }
    }
}

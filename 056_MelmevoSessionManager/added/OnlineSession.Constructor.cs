using Melmevo.Core;
using Melmevo.DataSource;
using System.Collections.Generic;
using System.Linq;

namespace Melmevo.SessionManager
{
    public partial class OnlineSession
    {
        /// <summary>
        /// A session of the records a unit sends while connected. It is named after the host's
        /// sessions before it ("Session n") and starts at the unit's UTC time.
        /// </summary>
        public OnlineSession(string hostid, string sessionKey, VBoxType type, byte? unitType, GpsEngineType engineType, byte firmWareVersion,
            double logRate, List<SessionChannelInfo> availableChannels, string creationDateTime, double startUtcTime, UnitInformation unitInfo,
            List<CanChannel> comPortChannels)
            : base(hostid, sessionKey, GenerateSessionName(hostid, OnlineSessionKeyPrefix), type, unitType, engineType, firmWareVersion, logRate, 0,
                  availableChannels, new List<KeyValuePair<string, string>>(), creationDateTime, (TimeSeconds)startUtcTime, null, unitInfo, null)
        {
            this.ComPortChannels = comPortChannels;
            this.HasMultipleChannelGroups = this.AllAvailableChannels.Select(c => c.GroupId).Distinct().Count() > 1;
        }
    }
}

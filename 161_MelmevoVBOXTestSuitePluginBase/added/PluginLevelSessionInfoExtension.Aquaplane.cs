using System.Collections.Generic;
using Melmevo.DataSource;
using Melmevo.SessionManager;

namespace Melmevo.VBOXTestSuite.PluginBase
{
    /// <summary>A plug-in's session read at a time with the standard channels and the other channels (by name) that the caller needs.</summary>
    public static class PluginLevelSessionInfoRecordExtension
    {
        public static ChannelsRecord GetRecordAt(this PluginLevelSessionInfo sessionInfo, double utcTimeIncludingDay, VBoxChannel requiredStandardChannels, List<string> requiredOtherChannels = null)
        {
            return sessionInfo.Parent != null
                ? sessionInfo.Parent.GetRecordAt(sessionInfo.SessionKey, utcTimeIncludingDay, requiredStandardChannels, requiredOtherChannels)
                : sessionInfo.Session?.GetRecordAt(utcTimeIncludingDay, requiredStandardChannels);
        }
    }
}

using System.Collections.Generic;
using System.Linq;
using Melmevo.DataSource;
using Melmevo.SessionManager;

namespace Melmevo.VBOXTestSuite.PluginBase
{
    /// <summary>
    /// Reading a session's record at a time for the graph, map, video and replay, and the plug-in's
    /// own linear channels (channels that rise through a run like distance and elapsed time).
    /// </summary>
    public abstract partial class PluginViewModelBase
    {
        /// <summary>
        /// The record of the session the arguments name at their time (the session's first or last
        /// time when they ask for the minimum or maximum). With <paramref name="noInterpolation"/>
        /// the nearest logged record is given as it is. The standard channels and the named channels
        /// are those read; none of either reads them all.
        /// </summary>
        public ChannelsRecord GetRecordAt(PositionChangedEventArgs args, bool noInterpolation = false, VBoxChannel requiredStandardChannels = VBoxChannel.None, List<string> requiredOtherChannels = null)
        {
            if (args == null)
            {
                return null;
            }

            SessionBase session = GetSessionForRecord(args.SessionName);
            if (session == null)
            {
                return null;
            }

            double time = args.Time;
            if (args.IsMaxTime && session.EndTime.HasValue)
            {
                time = session.EndTime.Value;
            }
            else if (args.IsMinTime && session.StartTime.HasValue)
            {
                time = session.StartTime.Value;
            }

            return session.GetRecordAt(time, GetChannelsRequired(requiredStandardChannels, requiredOtherChannels), !noInterpolation);
        }

        /// <summary>The record of a session at a time (UTC including the day).</summary>
        public ChannelsRecord GetRecordAt(string sessionKey, double utcTimeIncludingDay, VBoxChannel requiredStandardChannels = VBoxChannel.None, List<string> requiredOtherChannels = null)
        {
            return GetRecordAt(new PositionChangedEventArgs(sessionKey, utcTimeIncludingDay), false, requiredStandardChannels, requiredOtherChannels);
        }

        /// <summary>
        /// True when the name is one of the channels this plug-in computes as a linear channel; the
        /// unit kind of that channel is given out.
        /// </summary>
        public bool IsPluginDefinedLinearChannel(string channelName, out ParameterUnitType unitType)
        {
            unitType = ParameterUnitType.None;
            if (string.IsNullOrEmpty(channelName))
            {
                return false;
            }

            bool isLinear = ChannelsComputedByPluginMain.Any(c => c.IsLinearChannel && c.Channel?.Name == channelName);
            if (isLinear)
            {
                unitType = AvailableChannels.FirstOrDefault(c => c.DefinedByPlugin && c.ChannelName == channelName)?.UnitType ?? ParameterUnitType.None;
            }

            return isLinear;
        }

        private SessionBase GetSessionForRecord(string sessionKey)
        {
            if (sessionKey == null)
            {
                return CurrentSession?.Session;
            }

            return SessionInfos.TryGetValue(sessionKey, out var info) && info.Session != null
                ? info.Session
                : SessionsMaster.Instance.GetSession(HostId, sessionKey);
        }

        private List<MelmevoChannel> GetChannelsRequired(VBoxChannel requiredStandardChannels, List<string> requiredOtherChannels)
        {
            if (requiredStandardChannels == VBoxChannel.None && (requiredOtherChannels == null || requiredOtherChannels.Count == 0))
            {
                return null;
            }

            var channels = new List<MelmevoChannel>();
            foreach (VBoxChannel standardChannel in System.Enum.GetValues(typeof(VBoxChannel)))
            {
                ulong bit = (ulong)standardChannel;
                if (bit != 0 && (bit & (bit - 1)) == 0 && (requiredStandardChannels & standardChannel) == standardChannel
                    && !channels.Any(c => c.StandardChannel == standardChannel))
                {
                    channels.Add(new MelmevoChannel(string.Empty, 0, standardChannel));
                }
            }

            foreach (string name in requiredOtherChannels ?? Enumerable.Empty<string>())
            {
                var channel = AvailableChannels.FirstOrDefault(c => c.ChannelName == name)?.Channel ?? new MelmevoChannel(name, 0);
                channels.Add(channel);
            }

            return channels;
        }
    }
}

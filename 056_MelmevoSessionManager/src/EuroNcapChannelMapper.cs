/*
 * Builds the list of session channels to export under fixed EuroNCAP channel codes.
 * GetMappedChannels calls one lookup helper per code in a fixed order. Each helper searches the
 * session-level channel list captured by the constructor, or the session's IMU or calculated
 * channels, and adds at most one MappedChannel. A code whose source channel is absent is left out,
 * so the result can hold fewer entries than codes, and its order follows the calls.
 */
using Melmevo.DataSource;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Melmevo.SessionManager
{
    public class EuroNcapChannelMapper
    {
        /// <summary>
        /// Pairs an export code with its source channel and an optional second channel; an entry
        /// that carries the second channel counts as composite.
        /// </summary>
        public class MappedChannel
        {
            public MappedChannel(
                string channelCode,
                SessionChannelInfo channel,
                SessionChannelInfo secondaryChannel = null)
            {
                ChannelCode = channelCode;
                Channel = channel;
                SecondaryChannel = secondaryChannel;
            }

            public string ChannelCode { get; }
            public SessionChannelInfo Channel { get; }
            public SessionChannelInfo SecondaryChannel { get; }

            public bool IsCompositeChannel => SecondaryChannel != null;

            /// <summary>
            /// Adds two angles and wraps the sum into the range from 0 up to but not including 360.
            /// For example, 350 + 20 gives 370 % 360 = 10. Also, -30 + 10 gives -20, which the C#
            /// remainder keeps negative, so 360 is added to reach 340.
            /// </summary>
            public double ComputeValue(double primaryValue, double secondaryValue)
            {
                var result = (primaryValue + secondaryValue) % 360.0;

                if (result < 0)
                    result += 360.0;

                return result;
            }
        }

        private readonly SessionBase session;
        private readonly List<SessionChannelInfo> availableChannels;

        /// <summary>
        /// AddTargetChannel tries these in this order, and the first suffix that names an existing
        /// channel wins.
        /// </summary>
        private static readonly string[] TargetSuffixes = { "tg1", "tg2", "tg3", "st1", "st2", "st3" };

        public EuroNcapChannelMapper(SessionBase session)
        {
            this.session = session;
            // Keeps the session's list reference; a null list makes every name-based helper add
            // nothing through the null-conditional lookups.
            this.availableChannels = session.AvailableSessionLevelChannels;
        }

        public List<MappedChannel> GetMappedChannels()
        {
            var mapped = new List<MappedChannel>();

            AddTargetChannel(mapped, "T2Csv-", "10TTTC000000TI00");
            AddCalculatedAccelChannel(mapped, true, "10VEHC000000ACXP");
            AddCalculatedAccelChannel(mapped, false, "10VEHC000000ACYP");
            AddDirectChannel(mapped, "Long Vel", "10VEHC000000VEXP");
            AddDirectChannel(mapped, "Lat Vel", "10VEHC000000VEYP");
            AddGnssSpeedChannel(mapped, "10VEHC000000VE0P");
            AddDirectChannel(mapped, "Pos_X", "10VEHC000000DSXP");
            AddDirectChannel(mapped, "Pos_Y", "10VEHC000000DSYP");
            AddImuYawRateChannel(mapped, "10VEHC000000AVZP");
            AddDirectChannel(mapped, "RobotHead", "10VEHC000000ANZP");
            AddTargetChannel(mapped, "Accel-", "20VEHC000000ACXP");
            AddTargetChannel(mapped, "X_pos-", "20VEHC000000DSXP");
            AddTargetChannel(mapped, "Y_pos-", "20VEHC000000DSYP");
            AddTargetChannel(mapped, "Angle-", "20VEHC000000ANZP");
            AddTargetChannel(mapped, "LatSsv-", "20VEHC000000VEYP");
            AddTargetChannel(mapped, "LngSsv-", "20VEHC000000VEXP");
            AddTargetChannel(mapped, "Spd-", "20VEHC000000VE0P");
            AddTargetChannel(mapped, "YawRat-", "20VEHC000000AVZP");
            AddTargetChannel(mapped, "Range-", "10VEHC00DI00DSXP");

            return mapped;
        }

        private void AddDirectChannel(List<MappedChannel> mapped, string channelName, string channelCode)
        {
            // Matches the name against either the channel name or its key, ignoring case, and
            // takes the first hit.
            var channel = availableChannels?.FirstOrDefault(c =>
                string.Compare(c.ChannelName, channelName, StringComparison.OrdinalIgnoreCase) == 0 ||
                string.Compare(c.ChannelKey, channelName, StringComparison.OrdinalIgnoreCase) == 0);

            if (channel != null)
            {
                mapped.Add(new MappedChannel(channelCode, channel));
            }
        }

        private void AddGnssSpeedChannel(List<MappedChannel> mapped, string channelCode)
        {
            // Matches on the standard speed channel type instead of on a name.
            var channel = availableChannels?.FirstOrDefault(c =>
                c.StandardChannel == VBoxChannel.Speed);

            if (channel != null)
            {
                mapped.Add(new MappedChannel(channelCode, channel));
            }
        }

        private void AddImuYawRateChannel(List<MappedChannel> mapped, string channelCode)
        {
            // Item1 of the session's IMU tuple is the yaw-rate source, and its Name is compared
            // with channel keys only.
            var imuYawRate = session.ImuChannels.Item1;
            if (imuYawRate == null)
                return;

            var channel = availableChannels?.FirstOrDefault(c =>
                string.Compare(c.ChannelKey, imuYawRate.Name, StringComparison.OrdinalIgnoreCase) == 0);

            if (channel != null)
            {
                mapped.Add(new MappedChannel(channelCode, channel));
            }
        }

        private void AddCalculatedAccelChannel(List<MappedChannel> mapped, bool isLongitudinal, string channelCode)
        {
            // Item3 of the calculated-channel tuple serves the longitudinal code and Item4 the
            // lateral one; neither is checked against the available list.
            var channel = isLongitudinal
                ? session.CalculatedChannels.Item3
                : session.CalculatedChannels.Item4;

            if (channel != null)
            {
                mapped.Add(new MappedChannel(channelCode, channel));
            }
        }

        private void AddTargetChannel(List<MappedChannel> mapped, string channelPrefix, string channelCode)
        {
            foreach (var suffix in TargetSuffixes)
            {
                // For prefix "Spd-" the names Spd-tg1 and Spd-tg2, and so on through Spd-st3, are
                // tried. The break stops at the first one found, so each code gets at most one
                // channel.
                var targetName = channelPrefix + suffix;
                var channel = availableChannels?.FirstOrDefault(c =>
                    string.Compare(c.ChannelName, targetName, StringComparison.OrdinalIgnoreCase) == 0 ||
                    string.Compare(c.ChannelKey, targetName, StringComparison.OrdinalIgnoreCase) == 0);

                if (channel != null)
                {
                    mapped.Add(new MappedChannel(channelCode, channel));
                    break;
                }
            }
        }
    }
}

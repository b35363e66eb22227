using Melmevo.DataSource;
using Melmevo.FileRoutines;
using System;
using System.Globalization;
using System.Linq;

namespace Melmevo.SessionManager
{
    /// <summary>
    /// The keys a channel is stored and looked up under in the sessions.
    /// </summary>
    public static class MelmevoChannelExtension
    {
        /// <summary>
        /// Channels whose values are whole numbers (fix quality, counts, status words).
        /// </summary>
        private static readonly VBoxChannel[] IntegerStandardChannels = { VBoxChannel.Satellites, VBoxChannel.SolutionType, VBoxChannel.Dgps, VBoxChannel.DualAntenna, VBoxChannel.KalmanFilterStatus, VBoxChannel.GlonassSatellites, VBoxChannel.GpsSatellites, VBoxChannel.GalileoSatellites, VBoxChannel.BeiDouSatellites, VBoxChannel.VideoFileName, VBoxChannel.WavFileIndex };

        /// <summary>
        /// The key of the channel in memory sessions: the standard channel's name, else the
        /// channel's own name.
        /// </summary>
        public static string GetKey(this MelmevoChannel channel)
        {
            if (channel.StandardChannel != VBoxChannel.None)
            {
                return channel.StandardChannel.ToString();
            }

            return channel.StandardChannel2 != VBoxChannel2.None ? channel.StandardChannel2.ToString() : channel.Name;
        }

        /// <summary>
        /// The key of the channel in a VBB file: the standard channel's file key, else its name.
        /// </summary>
        public static string GetVbbChannelKey(this MelmevoChannel channel)
        {
            return channel.StandardChannel != VBoxChannel.None ? channel.StandardChannel.GetVbbChannelKey() : channel.Name;
        }

        /// <summary>
        /// The key of the channel that replaces this one in a test context.
        /// </summary>
        public static string GetReplacedChannelKey(this MelmevoChannel channel, bool isVbb, string contextId)
        {
            return (isVbb ? channel.GetVbbChannelKey() : channel.GetKey()) + SessionChannelInfo.ReplacedChannelKeyPart
                + (!string.IsNullOrEmpty(contextId) ? SessionChannelInfo.ContextSpecificChannelKeyPart + contextId : string.Empty);
        }

        /// <summary>
        /// Whether the session works the channel out itself (elapsed time, distance, accelerations,
        /// relative height, radius of turn).
        /// </summary>
        public static bool IsCalculatedChannel(this MelmevoChannel channel)
        {
            return channel.StandardChannel == VBoxChannel.None && CalculatedChannelService.IsCalculatedChannel(MelmevoDataFile.VbbFile.GpsGroupIdentifier, channel.Name);
        }

        public static bool IsIntegerChannel(this MelmevoChannel channel)
        {
            var standard = channel.StandardChannel != VBoxChannel.None ? channel.StandardChannel : ChannelDefinitionExtension.GetStandardChannelIfApplicable(channel.Name ?? string.Empty);
            if (standard == VBoxChannel.None && Enum.TryParse(channel.Name, out VBoxChannel named))
            {
                standard = named;
            }

            return IntegerStandardChannels.Contains(standard) || string.Compare(channel.Name, ChannelNames.KalmanFilterStatusChannelName, true) == 0;
        }

        /// <summary>The key of the channel as one test context stores it (the channel's key when there is no context).</summary>
        public static string GetContextBasedChannelKey(this MelmevoChannel channel, string contextId)
        {
            return string.IsNullOrEmpty(contextId) ? channel.GetKey() : channel.GetKey() + SessionChannelInfo.ContextSpecificChannelKeyPart + contextId;
        }

        /// <summary>The channel without the test context its name carries; the channel itself when it carries none.</summary>
        public static MelmevoChannel GetChannelWithoutContext(this MelmevoChannel channel)
        {
            int index = channel.Name?.IndexOf(SessionChannelInfo.ContextSpecificChannelKeyPart, StringComparison.Ordinal) ?? -1;
            if (index < 0)
            {
                return channel;
            }

            return new MelmevoChannel(channel.Name.Substring(0, index), channel.Value, channel.StandardChannel, channel.Units) { StandardChannel2 = channel.StandardChannel2, GroupId = channel.GroupId };
        }
    }
}

using System;
using Melmevo.DataSource;
using Melmevo.SessionManager;

namespace Melmevo.VBOXTestSuite.PluginBase
{
    public static partial class Extensions
    {
        /// <summary>The standard channels of the satellite-positioning group, asked for as one set.</summary>
        internal const VBoxChannel GpsGroupStandardChannels = VBoxChannel.Satellites | VBoxChannel.Time | VBoxChannel.Latitude | VBoxChannel.Longitude
            | VBoxChannel.Speed | VBoxChannel.Heading | VBoxChannel.Height | VBoxChannel.VerticalVelocity;

        /// <summary>The group of the session that the channel (in the given test context) is in; 0 when the session does not have it.</summary>
        public static int GetGroupId(this MelmevoChannel channel, SessionBase session, string contextId)
        {
            if (channel == null || session == null)
            {
                return 0;
            }
            return session.GetSessionChannelInfo(channel, contextId)?.GroupId ?? 0;
        }

        /// <summary>Whether the channel (in the given test context) is of the session's satellite-positioning group.</summary>
        public static bool IsInGpsChannelGroup(this MelmevoChannel channel, SessionBase session, string contextId)
        {
            if (channel == null || session == null)
            {
                return false;
            }
            var info = session.GetSessionChannelInfo(channel, contextId);
            return info == null ? channel is not VbbMelmevoChannel grouped || grouped.GroupId == MelmevoDataFile.VbbFile.GpsGroupIdentifier : info.IsGpsGroup();
        }
    }

    /// <summary>Conversion factors between units that the files' positions use.</summary>
    internal static class DataConversion
    {
        /// <summary>Degrees in a radian.</summary>
        public const double RADIANS_TO_DEGREES = 180d / Math.PI;
    }

    public partial class PluginLevelSessionInfo
    {
        /// <summary>A plug-in's session stands for the session it holds.</summary>
        public static implicit operator SessionBase(PluginLevelSessionInfo sessionInfo)
        {
            return sessionInfo?.Session;
        }
    }
}

namespace Melmevo.VBOXTestSuite.PluginBase
{
    public static partial class Extensions
    {
        /// <summary>Adds or sets a channel's value on the record outside any test context (e.g. a calibration's channels).</summary>
        public static SessionManager.ChannelsRecord AddOrModifyChannelValue(this SessionManager.ChannelsRecord record, SessionManager.SessionBase session, DataSource.MelmevoChannel channelAndValue)
        {
            return SessionManager.ChannelsRecordExtension.AddOrModifyChannelValue(record, session, channelAndValue, (string)null);
        }
    }
}

namespace Melmevo.VBOXTestSuite.PluginBase
{
    public static partial class Extensions
    {
        /// <summary>A colour that is already a WPF colour (a lane's colour) as it is.</summary>
        public static System.Windows.Media.Color ToMediaColour(this System.Windows.Media.Color colour)
        {
            return colour;
        }

        /// <summary>A brush of a WPF colour.</summary>
        public static System.Windows.Media.Brush ToMediaBrush(this System.Windows.Media.Color colour)
        {
            return new System.Windows.Media.SolidColorBrush(colour);
        }
    }
}

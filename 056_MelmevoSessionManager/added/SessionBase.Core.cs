using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Melmevo.DataSource;
using Melmevo.FileRoutines;

namespace Melmevo.SessionManager
{
    public abstract partial class SessionBase
    {
        /// <summary>
        /// Whether the session's first valid record (found by the start validator) lies after the
        /// session's first record, so that records before it are left out.
        /// </summary>
        public bool IsStartPointShifted => this.ValidRecordStartPoint.HasValue && this.StartTime.HasValue
            && this.ValidRecordStartPoint.Value.utcTimeIncludingDay > (double)this.StartTime.Value;

        /// <summary>Whether the details of the session are being saved to its file (a save is queued).</summary>
        public bool CurrentlySavingSessionDetailsInFile => this.SessionSavingAttemptWaitingInQueue;

        /// <summary>
        /// The records of the satellite-positioning group between two times (including day), with
        /// the given channels read from any group.
        /// </summary>
        public IEnumerable<GNSSGroupChannelsRecord> GetGNSSRecordsInRange(double? startTimeIncludingDay, double? endTimeIncludingDay, List<SessionChannelInfo> channelsRequired)
        {
            return this.GetRecordsInRange(startTimeIncludingDay, endTimeIncludingDay, channelsRequired).OfType<GNSSGroupChannelsRecord>();
        }

        /// <summary>
        /// The channels that tracking another vehicle needs: the best heading channel, the track
        /// distance and the yaw rate, those the session has.
        /// </summary>
        public IEnumerable<SessionChannelInfo> GetRequiredADASForTracking()
        {
            var heading = this.GetAllHeadingChannels().FirstOrDefault();
            if (heading != null)
            {
                yield return heading;
            }
            var distance = this.AvailableSessionLevelChannels.Find(c => c.StandardChannel == VBoxChannel.Distance);
            if (distance != null)
            {
                yield return distance;
            }
            var yawRate = this.AvailableSessionLevelChannels.Find(c => string.Compare(c.ChannelKey, ChannelNames.IMUYawRate, true) == 0)
                ?? this.AvailableSessionLevelChannels.Find(c => string.Compare(c.ChannelKey, ChannelNames.TwinAntennaYawRate, true) == 0);
            if (yawRate != null)
            {
                yield return yawRate;
            }
        }

        /// <summary>
        /// The records of a range read against the primary channel's timing (its group's records,
        /// with the other channels' values at those times), whichever kind of session this is.
        /// </summary>
        public IEnumerable<ChannelsRecord> GetRecordsInRangeAgainstPrimaryChannel(MelmevoChannel primaryChannel, List<MelmevoChannel> otherChannelsRequired, string contextId = null, double? startTimeIncludingDay = null, double? endTimeIncludingDay = null)
        {
            return this is VbbSession vbb
                ? VbbSessionExtension.GetRecordsInRangeAgainstPrimaryChannel(vbb, primaryChannel, otherChannelsRequired, contextId, startTimeIncludingDay, endTimeIncludingDay)
                : InMemorySessionBaseExtension.GetRecordsInRangeAgainstPrimaryChannel((InMemorySessionBase)this, primaryChannel, otherChannelsRequired, contextId, startTimeIncludingDay, endTimeIncludingDay);
        }

        /// <summary>
        /// The date and time the session's file was made, read from its creation line ("File
        /// created on dd/MM/yyyy @ HH:mm:ss" or a plain date); DateTime.MinValue when it has none.
        /// </summary>
        public DateTime GetCreationDateTime()
        {
            var text = this.CreationDateTime;
            if (string.IsNullOrWhiteSpace(text))
            {
                return DateTime.MinValue;
            }
            text = text.Trim();
            const string prefix = "File created on ";
            if (text.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
            {
                text = text.Substring(prefix.Length).Trim();
            }
            if (DateTime.TryParseExact(text, new[] { "dd/MM/yyyy @ HH:mm:ss", "dd/MM/yyyy HH:mm:ss", "dd/MM/yyyy" }, CultureInfo.InvariantCulture, DateTimeStyles.None, out var created)
                || DateTime.TryParse(text, CultureInfo.InvariantCulture, DateTimeStyles.None, out created))
            {
                return created;
            }
            return DateTime.MinValue;
        }
    }

    public partial class SessionChannelInfo
    {
        /// <summary>
        /// The channel as the records carry it; with removeContextSuffix a context-specific
        /// channel becomes the channel it stands for, and with removeReplacedChannelSuffix so does
        /// a replaced channel (a replaced channel keeps its own key otherwise).
        /// </summary>
        public MelmevoChannel ToMelmevoChannel(bool removeContextSuffix, bool removeReplacedChannelSuffix)
        {
            if (!removeReplacedChannelSuffix && this.VbbChannelDefinition != null && this.VbbChannelDefinition.Key.Contains("_|_ReplacedChannel_|_"))
            {
                return this.ToMelmevoChannel(false);
            }
            return this.ToMelmevoChannel(removeContextSuffix || removeReplacedChannelSuffix);
        }
    }

    public static class SessionChannelInfoGroupExtension
    {
        /// <summary>Whether the channel is of the satellite-positioning group (group 0 in a file without groups).</summary>
        public static bool IsGpsGroup(this SessionChannelInfo channel)
        {
            return channel.GroupId == 0 || channel.GroupId == MelmevoDataFile.VbbFile.GpsGroupIdentifier;
        }
    }

    public partial class CalculatedChannelService
    {
        /// <summary>
        /// Defines again the calculated channels that a session's channels allow (elapsed time and
        /// turn radius need a log rate, turn radius a heading, relative height a vertical velocity):
        /// after a change of the session they may be others than at load.
        /// </summary>
        public static void RegisterDynamicCalculatedChannels(SessionBase session)
        {
            if (session == null)
            {
                return;
            }
            new CalculatedChannelService().AddNecessaryCalculatedChannelDefinitionsOnSessionInitiate(session);
        }

        /// <summary>Whether the session has calculated channels that depend on its data.</summary>
        public static bool HasAnyDynamicCalculatedChannels(SessionBase session)
        {
            if (session == null)
            {
                return false;
            }
            var channels = session.CalculatedChannels;
            return channels.eta != null || channels.distance != null || channels.longAccel != null || channels.latAccel != null || channels.RelativeHeight != null || channels.ROT != null;
        }
    }
}

namespace Melmevo.SessionManager.Messages
{
    public partial class SessionEnableChangedMessage
    {
        /// <summary>The session that was enabled or disabled.</summary>
        public SessionBase Session { get; set; }
    }
}

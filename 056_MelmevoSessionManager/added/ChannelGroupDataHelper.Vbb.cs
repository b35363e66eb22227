using System.Collections.Generic;
using System.Linq;

namespace Melmevo.SessionManager
{
    internal partial class ChannelGroupDataHelper
    {
        /// <summary>
        /// The rows already read for channels of one group (the group of the first channel), walked
        /// in time order.
        /// </summary>
        internal ChannelGroupDataHelper((List<SessionChannelInfo> channels, List<(double UtcTime, List<double> Values)> rows) groupData)
            : this(groupData.channels.FirstOrDefault()?.GroupId ?? 0, groupData.channels, groupData, true)
        {
        }

        /// <summary>
        /// The values of one channel that has its own times (a channel of a log kept beside the file).
        /// </summary>
        internal ChannelGroupDataHelper((SessionChannelInfo channel, List<(double utcTime, double value)> values) channelData)
            : this(channelData.channel.GroupId, channelData.channel, channelData.values)
        {
        }

        /// <summary>Whether there is a record to walk (the rows of a group, or the values of a channel).</summary>
        internal bool HasRecords => (this.vbbValues?.Count ?? this.ascValues?.Count ?? 0) > 0;

        /// <summary>Moves to the record at the index of the rows; false when there is none there.</summary>
        internal bool MoveTo(int recordIndex)
        {
            if (this.vbbValues == null || recordIndex >= this.vbbValues.Count)
            {
                return false;
            }

            this.index = recordIndex;
            return true;
        }
    }

    internal static class ChannelGroupDataHelperExtension
    {
        /// <summary>
        /// Appends the channels of a group whose values are interpolated at the primary group's
        /// times, in the order its values are appended to each row.
        /// </summary>
        internal static List<SessionChannelInfo> GetInterpolatedChannels(this List<SessionChannelInfo> channels, ChannelGroupDataHelper otherGroup)
        {
            channels.AddRange(otherGroup.SessionChannels);
            return channels;
        }
    }
}

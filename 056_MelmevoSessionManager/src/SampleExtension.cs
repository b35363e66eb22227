/*
 * Resolves a channel's value from a sample, first trying a CAN channel matched by name and group
 * id and otherwise using the general lookup in SampleExtensions.
 */
using Melmevo.DataSource;
using Melmevo.FileRoutines;
using System;
using System.Linq;

namespace Melmevo.SessionManager
{
    public  static class SampleExtension
    {
        
        static double? GetChannelValue(this Sample sample, string channelName, int groupid)
        {
            var channel = sample.CanChannels.Channels
                .FirstOrDefault(c => c is VbbMelmevoChannel vbb
                            && string.Equals(c.Name, channelName, StringComparison.InvariantCultureIgnoreCase)
                            && vbb.GroupId == groupid);

            return channel?.Value;
        }

        public static double? GetChannelValue(this Sample sample, VbbMelmevoChannel chnl)
        {
            // Group ids of 0 or 1 go straight to the general lookup. For group 3 with no matching
            // name, the group search returns null and the same fallback runs.
            if (chnl.GroupId <= 1)
                return SampleExtensions.GetChannelValue(sample, (MelmevoChannel)chnl);

            var v = sample.GetChannelValue(chnl.Name, chnl.GroupId);
            return v.HasValue ? v : SampleExtensions.GetChannelValue(sample, (MelmevoChannel)chnl);
        }
    }
}

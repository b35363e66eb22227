using System.Linq;
using Melmevo.DataSource;
using Melmevo.SessionManager;

namespace Melmevo.VBOXTestSuite.PluginBase.MultipleRunsTest
{
    public abstract partial class TestRunResultBase
    {
        /// <summary>
        /// The time (UTC including the day) at which the channel first takes the value between the
        /// two times, so that the grid can find a column's value in the data; null when the session
        /// has no such channel or the channel never takes the value there.
        /// </summary>
        protected double? FindTimeOfChannelValue(double value, MelmevoChannel channel, TimeSeconds startTime, TimeSeconds endTime)
        {
            IResultRegion region = this;
            SessionChannelInfo sessionChannel = region.Session?.GetSessionChannelInfo(channel, region.Plugin?.ContentID);
            if (sessionChannel == null)
            {
                return null;
            }
            var values = region.Session.GetChannelValsIncludingInterPolatedStartAndEndVal(sessionChannel, (double)startTime, (double)endTime, out _, out _);
            return values?.Where(c => c.value == value).Select(c => (double?)c.timestamp).FirstOrDefault();
        }

        /// <summary>The time at which the chosen channel first takes the value between the two times.</summary>
        protected double? FindTimeOfChannelValue(double value, ChannelInfo channel, TimeSeconds startTime, TimeSeconds endTime)
        {
            return channel == null ? null : FindTimeOfChannelValue(value, channel.Channel, startTime, endTime);
        }
    }
}

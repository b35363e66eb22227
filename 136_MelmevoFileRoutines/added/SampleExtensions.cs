using System;
using System.Collections.Generic;
using System.Linq;
using Melmevo.DataSource;

namespace Melmevo.FileRoutines
{
    /// <summary>
    /// Reading one sample's channels and time, and the sample between two samples.
    /// </summary>
    public static class SampleExtensions
    {
        /// <summary>
        /// The value of the channel in the sample: a standard channel by which one it is, any
        /// other by name among the CAN and calculated channels (case ignored); null when absent.
        /// </summary>
        public static double? GetChannelValue(this Sample sample, MelmevoChannel channel)
        {
            return Find(sample, channel)?.Value;
        }

        /// <summary>The value of a standard channel, null when the sample lacks it.</summary>
        public static double? GetChannelValue(this Sample sample, VBoxChannel channel)
        {
            return sample.StandardChannels?.Channels.Find(c => c.StandardChannel == channel)?.Value;
        }

        /// <summary>The value of a CAN or calculated channel by name (case ignored).</summary>
        public static double? GetChannelValue(this Sample sample, string channelName)
        {
            return Find(sample, new MelmevoChannel(channelName, 0))?.Value;
        }

        /// <summary>UTC time of day in seconds, null when the sample has no time channel.</summary>
        public static TimeSeconds? GetUtcTime(this Sample sample)
        {
            return sample.StandardChannels?.Channels.Find(c => c.StandardChannel == VBoxChannel.Time)?.Value;
        }

        /// <summary>The days the logger had crossed midnight (the Day channel), 0 without it.</summary>
        public static int GetDay(this Sample sample)
        {
            var day = sample.CanChannels?.Channels.Find(c => string.Equals(c.Name, ChannelNames.DayChannelName, StringComparison.InvariantCultureIgnoreCase));
            return day == null ? 0 : (int)day.Value;
        }

        /// <summary>UTC time with the days crossed added (86400 s each).</summary>
        public static TimeSeconds? GetUtcTimeIncludingDay(this Sample sample)
        {
            var utc = sample.GetUtcTime();
            return utc.HasValue ? (TimeSeconds?)((double)utc.Value + sample.GetDay() * 86400d) : null;
        }

        /// <summary>
        /// The sample at a time between this sample and a later one: every channel both carry is
        /// interpolated in a straight line, the others keep this sample's value.
        /// </summary>
        public static Sample GetInterpolatedSample(this Sample sample, Sample endingSample, TimeSeconds time)
        {
            var result = sample.Clone();
            double start = sample.GetUtcTimeIncludingDay() ?? 0;
            double end = endingSample.GetUtcTimeIncludingDay() ?? 0;
            if (end == start)
            {
                return result;
            }

            double ratio = ((double)time - start) / (end - start);
            foreach (var channel in All(result))
            {
                var endValue = Find(endingSample, channel);
                if (endValue != null)
                {
                    channel.Value += (endValue.Value - channel.Value) * ratio;
                }
            }

            return result;
        }

        private static IEnumerable<MelmevoChannel> All(Sample sample)
        {
            return (sample.StandardChannels?.Channels ?? Enumerable.Empty<MelmevoChannel>())
                .Concat(sample.CanChannels?.Channels ?? Enumerable.Empty<MelmevoChannel>())
                .Concat(sample.CalculatedChannels?.Channels ?? Enumerable.Empty<MelmevoChannel>());
        }

        private static MelmevoChannel Find(Sample sample, MelmevoChannel channel)
        {
            if (channel.StandardChannel != VBoxChannel.None)
            {
                return sample.StandardChannels?.Channels.Find(c => c.StandardChannel == channel.StandardChannel);
            }

            return (sample.CanChannels?.Channels ?? Enumerable.Empty<MelmevoChannel>())
                .Concat(sample.CalculatedChannels?.Channels ?? Enumerable.Empty<MelmevoChannel>())
                .FirstOrDefault(c => string.Equals(c.Name, channel.Name, StringComparison.InvariantCultureIgnoreCase));
        }
    }
}

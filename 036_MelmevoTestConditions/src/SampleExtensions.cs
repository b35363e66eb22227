using System;
using System.Collections.Generic;
using System.Linq;
using Melmevo.DataSource;
using Melmevo.FileRoutines;

namespace Melmevo.TestConditions
{
    public static class SampleExtensions
    {
        public static LineResult ConvertToLineResult(this Sample sample, double testStartTime, double testStartDistance)
        {
            // A missing time, distance, speed or channel value becomes 0 in the result line.
            TimeSeconds? utc = sample.GetUtcTime();
            double? distance = sample.GetChannelValue(ChannelNames.Distance);
            List<MelmevoChannelResult> channels = sample.StandardChannels.Channels
                .Select(c => new MelmevoChannelResult(string.Empty, sample.GetChannelValue(c.StandardChannel).GetValueOrDefault(), c.StandardChannel, true)).ToList();
            // CAN channels are optional; without them only standard channels are output.
            if (sample.CanChannels?.Channels != null)
            {
                channels.AddRange(sample.CanChannels.Channels
                    .Select(c => new MelmevoChannelResult(c.Name, sample.GetChannelValue(c.Name).GetValueOrDefault(), c.Units, true)));
            }
            // The duration field takes testStartTime as given, and distance is made relative to
            // the start of the test.
            return new LineResult(
                utcTime: utc.GetValueOrDefault(),
                pace: null,
                duration: testStartTime,
                distance: distance.GetValueOrDefault() - testStartDistance,
                elevation: null,
                lineSpeed: sample.GetSpeed().GetValueOrDefault(),
                xtd: null,
                map: null,
                channels: new System.Collections.ObjectModel.Collection<MelmevoChannelResult>(channels),
                initialDelayMs: 0);
        }

        /// <summary>
        /// Returns the value of the channel with the channelName, case insensitive
        /// </summary>
        /// <param name="channels">This list of channels</param>
        /// <param name="channelName">The name of the channel to search for, case insensitive</param>
        /// <returns>null if the channel could not be found, or the value of the channel if found</returns>
        public static double? GetChannelValue(this System.Collections.ObjectModel.ReadOnlyCollection<MelmevoChannelResult> channels, string channelName)
        {
            // Returns the first match when names repeat.
            return channels.FirstOrDefault(c => string.Equals(c.Name, channelName, StringComparison.InvariantCultureIgnoreCase))?.Value;
        }

        /// <summary>
        /// Returns the value of the standard channel
        /// </summary>
        /// <param name="channels">This list of channels</param>
        /// <param name="channel">The standard channel to search for</param>
        /// <returns>null if the channel could not be found, or the value of the channel if found</returns>
        public static double? GetChannelValue(this System.Collections.ObjectModel.ReadOnlyCollection<MelmevoChannelResult> channels, VBoxChannel channel)
        {
            // Returns the first match when a standard channel appears more than once.
            return channels.FirstOrDefault(c => c.StandardChannel == channel)?.Value;
        }
    }
}

using System;
using System.Linq;
using Melmevo.DataSource;

namespace Melmevo.FileRoutines
{
    /// <summary>
    /// Channel look-ups on one sample: its GPS heading and speed, the true heading that a robot or
    /// IMU logs as a CAN channel, and writing a result into a CAN channel.
    /// </summary>
    public static class SampleChannelExtensions
    {
        /// <summary>The GPS heading, null when the sample has none.</summary>
        public static AngleDegrees? GetHeading(this Sample sample)
            => sample.StandardChannels?.Channels.Find(c => c.StandardChannel == VBoxChannel.Heading)?.Value;

        /// <summary>The GPS speed in km/h, null when the sample has none.</summary>
        public static SpeedKilometresPerHour? GetSpeed(this Sample sample)
            => sample.StandardChannels?.Channels.Find(c => c.StandardChannel == VBoxChannel.Speed)?.Value;

        /// <summary>Whether a true heading (robot, filtered, IMU) is logged among the CAN channels.</summary>
        public static bool HasNonStandardHeadingChannel(this Sample sample) => sample.GetNonStandardHeadingChannel() != null;

        /// <summary>
        /// The true heading CAN channel, in the order RobotHead, TrueHeadFil, TrueHeading2,
        /// TrueHeading, HeadingImu, HeadingImu2; null when there is none.
        /// </summary>
        public static MelmevoChannel GetNonStandardHeadingChannel(this Sample sample)
        {
            var channels = sample.CanChannels?.Channels;
            if (channels == null)
            {
                return null;
            }

            return new[] { ChannelNames.RobotHead, ChannelNames.TrueHeadFil, ChannelNames.TrueHeading2, ChannelNames.TrueHeading, ChannelNames.HeadingImu, ChannelNames.HeadingImu2 }
                .Select(name => channels.Find(c => string.Equals(c.Name, name, StringComparison.InvariantCultureIgnoreCase)))
                .FirstOrDefault(c => c != null);
        }

        /// <summary>The value of the true heading CAN channel; null when there is none.</summary>
        public static double? GetNonStandardHeadingValue(this Sample sample) => sample.GetNonStandardHeadingChannel()?.Value;

        /// <summary>The true heading where one is logged, else the GPS heading; null without either.</summary>
        public static double? GetBestHeadingValue(this Sample sample)
            => sample.GetNonStandardHeadingChannel()?.Value ?? (double?)sample.GetHeading();

        /// <summary>Sets the value of the CAN channel of that name, adding the channel when the sample lacks it.</summary>
        public static void SetCanChannel(this Sample sample, string name, double value, string units)
        {
            if (sample.CanChannels == null)
            {
                sample.CanChannels = new CanChannels();
            }

            var channel = sample.CanChannels.Channels.Find(c => c.Name == name);
            if (channel == null)
            {
                sample.CanChannels.Channels.Add(new MelmevoChannel(name, value, units));
            }
            else
            {
                channel.Value = value;
            }
        }
    }
}

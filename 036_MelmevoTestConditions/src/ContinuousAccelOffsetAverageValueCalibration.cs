/*
 * Provides an offset calibration that works during acceleration and removes a learned average from
 * each channel. Its settings singleton lowers the required duration to 2 seconds. The calibration
 * singleton tells the accel/decel base class to look for acceleration, and it publishes each input
 * channel under the "_avcal" suffix. That value is offset-corrected once calibrated and raw while
 * bypassed or not yet calibrated.
 */
using System;
using Melmevo.DataSource;
using Melmevo.DataTypes;
using Melmevo.FileRoutines;
using Melmevo.Maths;
using Melmevo.Utilities;

namespace Melmevo.TestConditions
{
    /// <summary>
    /// Overrides only the duration, and the rest of the accel/decel settings keep their base
    /// defaults.
    /// </summary>
    public class ContinuousAccelOffsetAverageValueCalibrationSettings : AccelDecelCalibrationBaseSettings
    {
		/// <summary>
		/// Time in seconds to be over the required power input.
		/// </summary>
		public override double DurationTimeSeconds { get; set; } = 2;

        private ContinuousAccelOffsetAverageValueCalibrationSettings()
        {
        }

        public static CalibrationSettings Instance => instance;

        private static CalibrationSettings instance = new ContinuousAccelOffsetAverageValueCalibrationSettings();
    }

    public class ContinuousAccelOffsetAverageValueCalibration : AccelDecelCalibrationBase
    {
        private ContinuousAccelOffsetAverageValueCalibration()
        {
        }

        /// <summary>
        /// Returning true selects the acceleration case of the accel/decel base instead of
        /// deceleration.
        /// </summary>
        protected override bool CheckForAcceleration => true;

        public static Calibration Instance => instance;

        public override string ChannelPostFix => "_avcal";

        public override CalibrationSettings Settings => ContinuousAccelOffsetAverageValueCalibrationSettings.Instance;

        public override void ClearCalibration() => base.ClearCalibration();

        protected override void GetCalibratedData(Sample sample, params object[] channels)
        {
            CheckChannelsAreValid(channels);

            // Is this a pass through sample?
            if (BypassCalibration || (Status & TestStatus.Calibrated) == TestStatus.Calibrated)
            {
                // The count check is skipped when bypassing, because values pass through unchanged
                // and no stored averages are read.
                if (BypassCalibration || ChannelValues.Length == channels.Length)
                {
                    for (int i = 0; i < channels.Length; i++)
                    {
                        MelmevoChannel channel = (MelmevoChannel)channels[i];
                        // The average for index i is subtracted from channel i, so the caller must
                        // pass channels in their calibration order; a reading of 1.3 with an
                        // average of 0.3 becomes 1.0.
                        MelmevoChannel testChannel = new MelmevoChannel(channel.Name + ChannelPostFix, BypassCalibration ? channel.Value : channel.Value - ChannelAverageValues[i], channel.Units);
                        channel = sample.CanChannels.Channels.Find(x => x.Equals(testChannel));

                        if (channel == null)
                        {
                            // Channel not already present so add it to the sample
                            sample.CanChannels.Channels.Add(testChannel);
                        }
                        else
                        {
                            // Channel already present so update it with new value
                            channel.Value = testChannel.Value;
                        }
                    }
                }
                else
                {
                    // Thrown when the channel count changed after calibration, which would
                    // misalign the per-index averages.
                    throw new ArgumentException($"Length of {nameof(channels)} data has changed since calibration began.");
                }
            }
            else
            {
                // Not our sample so just pass back as calibrated but do not perform any calibration.
                for (int i = 0; i < channels.Length; i++)
                {
                    MelmevoChannel channel = (MelmevoChannel)channels[i];
                    // Until the calibration completes, the unmodified value is written under the
                    // suffixed name so the channel is present in every sample.
                    MelmevoChannel testChannel = new MelmevoChannel(channel.Name + ChannelPostFix, channel.Value, channel.Units);

                    channel = sample.CanChannels.Channels.Find(x => x.Equals(testChannel));

                    if (channel == null)
                    {
                        // Channel not already present so add it to the sample
                        sample.CanChannels.Channels.Add(testChannel);
                    }
                    else
                    {
                        // Channel already present so update it with new value
                        channel.Value = testChannel.Value;
                    }
                }
            }
        }

        private static Calibration instance = new ContinuousAccelOffsetAverageValueCalibration();
    }
}

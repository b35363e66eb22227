/*
 * Provides a zero-speed calibration that learns an average value for each channel and then
 * subtracts it from later samples. A private singleton settings object supplies the target speed,
 * tolerance and the LegacyMode switch, and the singleton calibration reads it through Settings.
 * ProcessData records the sample rate before passing the data to the base class.
 * CalculateChannelAverageValues chooses between the legacy SAE J2263 averaging, which is given the
 * stored rate through a delegate, and the base averaging. GetCalibratedData writes a copy of each
 * input channel under the "_avcal" suffix, corrected or raw depending on bypass and calibration
 * status.
 */
using System;
using System.Collections.Generic;
using Melmevo.DataSource;
using Melmevo.DataTypes;
using Melmevo.FileRoutines;
using Melmevo.Maths;
using Melmevo.SessionManager;
using Melmevo.Utilities;

namespace Melmevo.TestConditions
{
    /// <summary>
    /// With the defaults of 0 and 1 km/h, the inherited CalibrationRange is -1 to +1 km/h, so the
    /// calibration only works while the vehicle is close to stationary.
    /// </summary>
    public class ConstantSpeedOffsetAverageValueCalibrationSettings : ConstantSpeedCalibrationBaseSettings
    {
        /// <summary>
        /// GPS Speed to be held at during calibration.
        /// </summary>
        public override double SpeedKmh { get; set; } = 0;

        /// <summary>
        /// GPs speed tolerance required
        /// </summary>
        public override double SpeedToleranceKmh { get; set; } = 1;

        /// <summary>
        /// Uses legacy coastdown algorithm
        /// </summary>
        public bool LegacyMode { get; set; } = true;

        /// <summary>
        /// The constructor is private, so the single shared settings object is only reachable
        /// through Instance.
        /// </summary>
        private ConstantSpeedOffsetAverageValueCalibrationSettings()
        {
        }

        public static CalibrationSettings Instance => instance;

        private static CalibrationSettings instance = new ConstantSpeedOffsetAverageValueCalibrationSettings();
    }

    public class ConstantSpeedOffsetAverageValueCalibration : ConstantSpeedCalibrationBase
    {
        private ConstantSpeedOffsetAverageValueCalibration()
        {
        }

        public static Calibration Instance => instance;

        public override string ChannelPostFix => "_avcal";

        public override CalibrationSettings Settings => ConstantSpeedOffsetAverageValueCalibrationSettings.Instance;

        /// <summary>
        /// Holds the rate from the latest ProcessData call, which GetSampleRateHz hands to the
        /// legacy averaging.
        /// </summary>
        private double SampleRateHz { get; set; } = 0;

        public override void ClearCalibration() => base.ClearCalibration();

        public override void ProcessData(string sessionkey, VBoxType vboxType, bool readonlymode, double gpsLatency, System.Collections.ObjectModel.Collection<Sample> data, double sampleRateHz, int index, params object[] calibrationData)
        {
            // This is set before the base call, so any legacy averaging that runs during that call
            // sees this call's rate rather than the previous one.
            SampleRateHz = sampleRateHz;
            
            base.ProcessData(sessionkey, vboxType, readonlymode, gpsLatency, data, sampleRateHz, index, calibrationData);
        }

        protected override void CalculateChannelAverageValues(List<double>[] channelValues, ref double[] channelAverageValues)
        {
            // The cast holds because Settings always returns the
            // ConstantSpeedOffsetAverageValueCalibrationSettings singleton.
            if (((ConstantSpeedOffsetAverageValueCalibrationSettings)Settings).LegacyMode)
            {
                CoastdownSaeJ2263.CalculateChannelAverageValues(channelValues, GetSampleRateHz, ref channelAverageValues);
            }
            else
            {
                base.CalculateChannelAverageValues(channelValues, ref channelAverageValues);
            }
        }

        protected override void GetCalibratedData(Sample sample, params object[] channels)
        {
            CheckChannelsAreValid(channels);

            // Is this a pass through sample?
            if (BypassCalibration || (Status & TestStatus.Calibrated) == TestStatus.Calibrated)
            {
                // With bypass on, the channel-count check is skipped, because raw values are
                // passed through and no stored averages are indexed.
                if (BypassCalibration || ChannelValues.Length == channels.Length)
                {
                    for (int i = 0; i < channels.Length; i++)
                    {
                        MelmevoChannel channel = (MelmevoChannel)channels[i];
                        // The offset is removed by index, so the channel order must match the
                        // order used while calibrating; for example, a value of 5.2 with a stored
                        // average of 0.2 gives 5.0.
                        MelmevoChannel testChannel = new MelmevoChannel(channel.Name + ChannelPostFix, BypassCalibration ? channel.Value : channel.Value - ChannelAverageValues[i], channel.Units);

                        // A channel that MelmevoChannel.Equals matches is updated in place,
                        // otherwise it is added, so repeated calls reuse the suffixed channel.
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
                    // Thrown when the number of channels differs from the number held when
                    // calibration was done, because the per-index averages would no longer line
                    // up.
                    throw new ArgumentException($"Length of {nameof(channels)} data has changed since calibration began.");
                }
            }
            else
            {
                // Not our sample so just pass back as calibrated but do not perform any calibration.
                for (int i = 0; i < channels.Length; i++)
                {
                    MelmevoChannel channel = (MelmevoChannel)channels[i];
                    // Before calibration completes, the raw value is still published under the
                    // suffixed name, so downstream consumers can always find the channel.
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

        private double GetSampleRateHz() => SampleRateHz;

        private static Calibration instance = new ConstantSpeedOffsetAverageValueCalibration();
    }
}

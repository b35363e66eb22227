namespace Melmevo.TestConditions
{
    using Melmevo.DataSource;
    using Melmevo.FileRoutines;
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;

    /// <summary>
    /// Calibration Class to perform Constant Speed Offset Average Value.
    /// </summary>
    public class ConstantSpeedOffsetAverageValueCalibration : ConstantSpeedCalibrationBase
    {
        /// <summary>
        /// Singleton so can only create one instance
        /// </summary>
        private static Calibration instance = new ConstantSpeedOffsetAverageValueCalibration();

        private ConstantSpeedOffsetAverageValueCalibration()
        {
        }

        /// <summary>
        /// Gets an instance of the ConstantSpeedOffsetAverageValueCalibration object.
        /// </summary>
        public static Calibration Instance
        {
            get
            {
                return instance;
            }
        }

        /// <summary>
        /// Gets a string used to differentiate the Channel ID Name from other similar calibrations e.g. _incCal.
        /// </summary>
        public override string ChannelPostFix
        {
            get
            {
                return "_avcal";
            }
        }

        /// <summary>
        /// Gets the settings for this calibration.
        /// </summary>
        public override CalibrationSettings Settings
        {
            get
            {
                return ConstantSpeedOffsetAverageValueCalibrationSettings.Instance;
            }
        }

        private double SampleRateHz
        {
            get;
            set;
        }

        /// <summary>
        /// Clears any previous calibration.
        /// </summary>
        public override void ClearCalibration()
        {
            base.ClearCalibration();
        }

        /// <summary>
        /// Process calibration data.
        /// </summary>
        /// <param name="sessionkey">The session key.</param>
        /// <param name="vboxType">The VBox device type.</param>
        /// <param name="readonlymode">Indicates Read Only Mode.</param>
        /// <param name="gpsLatency">The GPS Latency in seconds.</param>
        /// <param name="data">The collection of all data samples.</param>
        /// <param name="sampleRateHz">The data (IMU) sample rate.</param>
        /// <param name="index">The index of the current sample.</param>
        /// <param name="calibrationData">Array of channels to calibrate.</param>
        public override void ProcessData(string sessionkey, VBoxType vboxType, bool readonlymode, double gpsLatency, Collection<Sample> data, double sampleRateHz, int index, params object[] calibrationData)
        {
            // Stored before the base call so the legacy averaging reads this sample's rate through
            // GetSampleRateHz.
            this.SampleRateHz = sampleRateHz;
            base.ProcessData(sessionkey, vboxType, readonlymode, gpsLatency, data, sampleRateHz, index, calibrationData);
        }

        protected override void CalculateChannelAverageValues(List<double>[] channelValues, ref double[] channelAverageValues)
        {
            if (((ConstantSpeedOffsetAverageValueCalibrationSettings)this.Settings).LegacyMode)
            {
                CoastdownSaeJ2263.CalculateChannelAverageValues(channelValues, this.GetSampleRateHz, ref channelAverageValues);
            }
            else
            {
                base.CalculateChannelAverageValues(channelValues, ref channelAverageValues);
            }
        }

        /// <summary>
        /// If calibration is valid, subtract ChannelAverageValue from channel value.
        /// </summary>
        /// <param name="sample">Sample to write data to.</param>
        /// <param name="channels">Input channel data.</param>
        protected override void GetCalibratedData(Sample sample, params object[] channels)
        {
            this.CheckChannelsAreValid(channels);

            if (this.BypassCalibration || (this.Status & TestStatus.Calibrated) == TestStatus.Calibrated)
            {
                // The channel count must match the one used during calibration so each average
                // lines up with its channel index.
                if (this.BypassCalibration || this.ChannelValues.Length == channels.Length)
                {
                    for (int index = 0; index < channels.Length; index++)
                    {
                        MelmevoChannel currentChannel = (MelmevoChannel)channels[index];
                        // Each output is named by appending "_avcal" to the input channel name and
                        // holds the input less its averaged offset.
                        var newChannel = new MelmevoChannel($"{currentChannel.Name}{this.ChannelPostFix}", this.BypassCalibration ? currentChannel.Value : currentChannel.Value - this.ChannelAverageValues[index], currentChannel.Units);
                        currentChannel = sample.CanChannels.Channels.Find(x => x.Equals(newChannel));
                        if (currentChannel == null)
                        {
                            sample.CanChannels.Channels.Add(newChannel);
                        }
                        else
                        {
                            currentChannel.Value = newChannel.Value;
                        }
                    }
                }
                else
                {
                    throw new ArgumentException("Length of channels data has changed since calibration began.");
                }
            }
            else
            {
                // Until calibrated, uncorrected values are copied so the output channels are
                // always present.
                for (int index = 0; index < channels.Length; index++)
                {
                    MelmevoChannel currentChannel = (MelmevoChannel)channels[index];
                    var newChannel = new MelmevoChannel($"{currentChannel.Name}{this.ChannelPostFix}", currentChannel.Value, currentChannel.Units);
                    currentChannel = sample.CanChannels.Channels.Find(x => x.Equals(newChannel));
                    if (currentChannel == null)
                    {
                        sample.CanChannels.Channels.Add(newChannel);
                    }
                    else
                    {
                        currentChannel.Value = newChannel.Value;
                    }
                }
            }
        }

        private double GetSampleRateHz()
        {
            return this.SampleRateHz;
        }
    }
}

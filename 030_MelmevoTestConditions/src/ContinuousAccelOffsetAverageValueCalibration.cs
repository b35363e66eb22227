namespace Melmevo.TestConditions
{
    using Melmevo.DataSource;
    using Melmevo.FileRoutines;
    using System;

    /// <summary>
    /// Calibration Class to perform Continuous Acceleration Offset Average Value.
    /// </summary>
    public class ContinuousAccelOffsetAverageValueCalibration : AccelDecelCalibrationBase
    {
        /// <summary>
        /// Singleton so can only create one instance
        /// </summary>
        private static Calibration instance = new ContinuousAccelOffsetAverageValueCalibration();

        /// <summary>
        /// Prevents a default instance of the <see cref="ContinuousAccelOffsetAverageValueCalibration"/> class from being created.
        /// </summary>
        private ContinuousAccelOffsetAverageValueCalibration()
        {
        }

        /// <summary>
        /// Gets a value indicating whether to check for acceleration or deceleration.
        /// </summary>
        protected override bool CheckForAcceleration
        {
            // Tells the base class to look for acceleration rather than deceleration.
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Gets an instance of the ContinuousAccelOffsetAverageValueCalibration object.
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
                return ContinuousAccelOffsetAverageValueCalibrationSettings.Instance;
            }
        }

        /// <summary>
        /// Clears any previous calibration.
        /// </summary>
        public override void ClearCalibration()
        {
            base.ClearCalibration();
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
                // Channel count must match calibration so each average applies to the same channel
                // index.
                if (this.BypassCalibration || this.ChannelValues.Length == channels.Length)
                {
                    for (int index = 0; index < channels.Length; index++)
                    {
                        MelmevoChannel currentChannel = (MelmevoChannel)channels[index];
                        // Output is the input less its averaged offset, named with the "_avcal"
                        // suffix, so it shares a name with the constant-speed calibration's
                        // output.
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
                // Before calibration, raw values are copied so the output channels exist on every
                // sample.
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
    }
}

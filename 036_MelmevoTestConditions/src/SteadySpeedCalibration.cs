using Melmevo.DataSource;
using Melmevo.FileRoutines;
using Melmevo.SessionManager;
using System;
using System.Linq;
using System.Threading;

namespace Melmevo.TestConditions
{
    /// <summary>
    /// Contains the settings required by the <see cref="SteadySpeedCalibration"/> calibration.
    /// </summary>
    public class SteadySpeedCalibrationSettings : ConstantSpeedCalibrationBaseSettings
    {
        private SteadySpeedCalibrationSettings()
        {
        }

        /// <summary>
        /// Gets an instance of <see cref="SteadySpeedCalibrationSettings"/>.
        /// </summary>
        public static CalibrationSettings Instance => instance;

        private static CalibrationSettings instance = new SteadySpeedCalibrationSettings();
    }

    /// <summary>
    /// Calibration to check for steady speed to make sure that wheel revolutions and gps speed are comparable while at the speed requried.
    /// </summary>
    public class SteadySpeedCalibration : ConstantSpeedCalibrationBase
    {
        /// <summary>
        /// One multiplier per wheel speed channel; each converts wheel speed to GPS speed.
        /// </summary>
        private double[] wheelToGpsSpeedMultipliers;
        private SemaphoreSlim calibrationLock = new SemaphoreSlim(1);

        private SteadySpeedCalibration()
        {
        }

        /// <summary>
        /// Gets an instance of <see cref="SteadySpeedCalibration"/>.
        /// </summary>
        public static Calibration Instance => instance;

        /// <summary>
        /// Gets the string that needs to be added to the end of the channel names when processing calibrated data
        /// </summary>
        public override string ChannelPostFix => "_sscal";

        /// <summary>
        /// Gets the <see cref="SteadySpeedCalibrationSettings"/> for this <see cref="SteadySpeedCalibration"/>.
        /// </summary>
        public override CalibrationSettings Settings => SteadySpeedCalibrationSettings.Instance;

        /// <summary>
        /// Gets the wheel to gps speed multipliers.
        /// </summary>
        public double[] WheelToGpsSpeedMultipliers => ((Status & TestStatus.Calibrated) == TestStatus.Calibrated) ? wheelToGpsSpeedMultipliers : null;

        private double GpsSpeedTotal { get; set; }

        private double[] WheelSpeedTotal { get; set; }

        /// <summary>
        /// Clears this calibration.
        /// </summary>
        public override void ClearCalibration()
        {
            // If the lock is not gained within one second, nothing is cleared.
            bool entered = calibrationLock.Wait(1000);

            if (entered)
            {
                try
                {
                    base.ClearCalibration();
                    wheelToGpsSpeedMultipliers = null;
                    WheelSpeedTotal = null;
                    GpsSpeedTotal = 0;
                }
                finally
                {
                    calibrationLock.Release();
                }
            }
        }

        /// <summary>
        /// Performs validation of the channel objects passed to <see cref="PerformCalibration(string, Sample, object[])"/> and <see cref="GetCalibratedData(Sample, object[])"/> methods.
        /// </summary>
        /// <param name="channels">The channels passed to <see cref="PerformCalibration(string, Sample, object[])"/> and <see cref="GetCalibratedData(Sample, object[])"/> methods.</param>
        /// <exception cref="ArgumentNullException">Thrown when <paramref name="channels"/> is null.</exception>
        /// <exception cref="ArgumentException">
        /// Thrown when 
        /// <list type="bullet">
        /// <item><paramref name="channels"/> contains no channels</item>
        /// <item><paramref name="channels"/> contains null objects</item>
        /// <item><paramref name="channels"/> contains objects other than <see cref="Melmevo.DataSource.MelmevoChannel"/></item>
        /// </list>
        /// </exception>
        protected override void CheckChannelsAreValid(params object[] channels)
        {
            if (channels == null)
            {
                // The messages name wheelSpeed because these channels are wheel speeds.
                throw new ArgumentNullException("wheelSpeed cannot be null");
            }

            if (channels.Length == 0)
            {
                throw new ArgumentException("wheelSpeed must contain at least one Melmevo.DataSource.MelmevoChannel");
            }

            foreach (object obj in channels)
            {
                if (!(obj is MelmevoChannel))
                {
                    throw new ArgumentException("wheelSpeed can only contain objects of type Melmevo.DataSource.MelmevoChannel");
                }
            }
        }

        /// <summary>
        /// Performs calibration with the given channels and sample.
        /// </summary>
        /// <param name="sessionkey">Identifying key of the session calling this method.</param>
        /// <param name="sample">The sample to perform calibration with.</param>
        /// <param name="wheelSpeed">The channels to perform calibration with.</param>
        /// <returns>The status of calibration after this sample.</returns>
        protected override TestStatus PerformCalibration(string sessionkey, Sample sample, params object[] wheelSpeed)
        {
            CheckChannelsAreValid(wheelSpeed);

            // Do we have a wheel speed?
            if (wheelSpeed.Cast<MelmevoChannel>().Any(c => c.Value == 0))
            {
                return TestStatus.None;
            }

            TestStatus status = base.PerformCalibration(sessionkey, sample, wheelSpeed);
            // The base decides status first; only the running totals are accumulated under the
            // lock.
            bool entered = calibrationLock.Wait(1000);

            if (entered)
            {
                try
                {
                    // Get gps speed
                    double gpsSpeed = sample.StandardChannels.Channels.Find(c => c.StandardChannel == VBoxChannel.Speed).Value;

                    // Add gps speed to total if we have just started calibration or are performing calibration.
                    if ((status & TestStatus.CalibrationStarted) == TestStatus.CalibrationStarted)
                    {
                        WheelSpeedTotal = new double[wheelSpeed.Length];

                        // Start the gps speed total with the current value
                        GpsSpeedTotal = gpsSpeed;

                        // Start the wheel speed totals with the current values
                        for (int count = 0; count < WheelSpeedTotal.Length; count++)
                        {
                            WheelSpeedTotal[count] += ((MelmevoChannel)wheelSpeed[count]).Value;
                        }
                    }

                    // The sample that finishes calibration is still added, once, before
                    // multipliers are calculated.
                    if ((status & TestStatus.PerformingCalibration) == TestStatus.PerformingCalibration
                        || (status == TestStatus.Calibrated && wheelToGpsSpeedMultipliers == null))
                    {
                        // Add gps speed and wheel speed to totals
                        GpsSpeedTotal += gpsSpeed;

                        // Totals are summed per index, so the wheel channel count must stay the
                        // same throughout.
                        if (WheelSpeedTotal.Length == wheelSpeed.Length)
                        {
                            for (int count = 0; count < WheelSpeedTotal.Length; count++)
                            {
                                WheelSpeedTotal[count] += ((MelmevoChannel)wheelSpeed[count]).Value;
                            }
                        }
                        else
                        {
                            throw new ArgumentException($"Length of {nameof(wheelSpeed)} data has changed since calibration began.");
                        }
                    }

                    // Got calibration status?
                    if (status == TestStatus.Calibrated && wheelToGpsSpeedMultipliers == null)
                    {
                        // Can we calculate a valid multiplier now?
                        if (GpsSpeedTotal != 0)
                        {
                            // Each multiplier is total GPS speed over that wheel's total speed,
                            // for example 200 / 190 ≈ 1.053.
                            wheelToGpsSpeedMultipliers = new double[WheelSpeedTotal.Length];
                            for (int count = 0; count < WheelSpeedTotal.Length; count++)
                            {
                                if (WheelSpeedTotal[count] != 0)
                                {
                                    wheelToGpsSpeedMultipliers[count] = GpsSpeedTotal / WheelSpeedTotal[count];
                                }
                                else
                                {
                                    // The lock is released before ClearCalibration because that
                                    // method waits on the same non-reentrant semaphore and would
                                    // otherwise time out.
                                    if (entered)
                                    {
                                        calibrationLock.Release();
                                        entered = false;

                                        ClearCalibration();
                                    }

                                    // A zero wheel total ends the calculation; the calibration has
                                    // been cleared.
                                    break;
                                }
                            }

                            RaisePropertyChanged(nameof(WheelToGpsSpeedMultipliers));
                        }
                        else
                        {
                            // A zero GPS total gives no usable ratio, so the calibration is
                            // cleared here too.
                            if (entered)
                            {
                                calibrationLock.Release();
                                entered = false;

                                ClearCalibration();
                            }
                        }
                    }

                    return status;
                }
                finally
                {
                    // Entered is false after a release on an early path, which prevents a second
                    // release.
                    if (entered)
                    {
                        calibrationLock.Release();
                    }
                }
            }

            return TestStatus.None;
        }

        /// <summary>
        /// Gets the calibrated data for the given channel objects already calibrated with from a previous call to <see cref="PerformCalibration(string, Sample, object[])"/>.
        /// </summary>
        /// <param name="sample">The sample to get the calibrated data for.</param>
        /// <param name="wheelSpeed">The channel objects to get the calibrated data for.</param>
        /// <exception cref="ArgumentNullException">Thrown when <paramref name="wheelSpeed"/> is null</exception>
        /// <exception cref="ArgumentException">Thrown when <paramref name="wheelSpeed"/> does not contain any channel objects.</exception>
        protected override void GetCalibratedData(Sample sample, params object[] wheelSpeed)
        {
            CheckChannelsAreValid(wheelSpeed);

            // Is this a pass through sample?
            if (BypassCalibration || (Status & TestStatus.Calibrated) == TestStatus.Calibrated)
            {
                // Without totals no output channel is written even when bypassed.
                if (WheelSpeedTotal != null)
                {
                    if (BypassCalibration || WheelSpeedTotal.Length == wheelSpeed.Length)
                    {
                        for (int count = 0; count < wheelSpeed.Length; count++)
                        {
                            MelmevoChannel channel = (MelmevoChannel)wheelSpeed[count];
                            // Calibrated output is wheel speed times its multiplier; bypass
                            // multiplies by 1.
                            MelmevoChannel testChannel = new MelmevoChannel(channel.Name + ChannelPostFix, channel.Value * (BypassCalibration ? 1 : WheelToGpsSpeedMultipliers[count]), channel.Units);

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
                        throw new ArgumentException($"Length of {nameof(wheelSpeed)} data has changed since calibration began.");
                    }
                }
            }
            else
            {
                // Not our sample so just pass back as calibrated but do not perform any calibration.
                for (int count = 0; count < wheelSpeed.Length; count++)
                {
                    MelmevoChannel channel = (MelmevoChannel)wheelSpeed[count];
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

        private static Calibration instance = new SteadySpeedCalibration();
    }
}

/*
 * Averages each supplied channel over a fixed time window, which the derived class makes an
 * acceleration or a deceleration run. Calibration.ProcessData calls PerformCalibration once per
 * sample until Status includes Calibrated. The first in-range sample only seeds prevSpeed, the
 * next one starts the window, and later samples append channel values until the configured
 * duration has elapsed. prevSpeed, StartTime and ChannelValues are shared state, guarded by a
 * single-count semaphore that ClearCalibration also takes. A speed outside the configured range, a
 * speed reversal beyond tolerance or a time that does not advance clears the run so it starts
 * again.
 */
namespace Melmevo.TestConditions
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;
    using Melmevo.Core;
    using Melmevo.DataSource;
    using Melmevo.FileRoutines;

    /// <summary>
    /// AccelDecelCalibrationBase class.
    /// </summary>
    public abstract class AccelDecelCalibrationBase : Calibration
    {
        /// <summary>
        /// This field holds whether standard deviation is calculated.
        /// </summary>
        private bool calculateStandardDeviation = false;

        /// <summary>
        /// This field is to store previous speed.
        /// </summary>
        private double prevSpeed = double.NaN;

        /// <summary>
        /// Field for array of channel average values.
        /// </summary>
        private double[] channelAverageValues;

        /// <summary>
        /// Lock object for calibration.
        /// </summary>
        private SemaphoreSlim calibrationLock = new SemaphoreSlim(1);

        /// <summary>
        /// Gets a value indicating whether acceleration (rather than deceleration) is checked.
        /// </summary>
        protected abstract bool CheckForAcceleration { get; }

        /// <summary>
        /// Gets or sets a value indicating whether to calculate standard deviation.
        /// It sends true if standard deviation has to be calculated; otherwise return false if standard deviation not calculated.
        /// </summary>
        public bool CalculateStandardDeviation
        {
            get
            {
                return this.calculateStandardDeviation;
            }

            set
            {
                this.calculateStandardDeviation = value;
            }
        }

        /// <summary>
        /// Gets the channel average values for the test. Returns null if result is different from Calibrated.
        /// </summary>
        public double[] ChannelAverageValues
        {
            get
            {
                // The averages are exposed only while the Calibrated flag is set in the status
                // field, so a run that has not finished, or has been cleared, reads as null.
                return (this.status & TestStatus.Calibrated) == TestStatus.Calibrated ? this.channelAverageValues : null;
            }
        }

        /// <summary>
        /// Gets Percentage complete update delay.
        /// </summary>
        protected internal override TimeSpan PercentCompleteUpdateDelay
        {
            get
            {
                // Overrides the base 0.1 second throttle, so during this run PercentComplete
                // change notifications go out at most about once per second.
                return TimeSpan.FromSeconds(1);
            }
        }

        /// <summary>
        /// Gets or sets the channel values.
        /// </summary>
        internal List<double>[] ChannelValues { get; private set; }

        /// <summary>
        /// Clears the calibration.
        /// </summary>
        public override void ClearCalibration()
        {
            // The wait lasts up to one second. If the semaphore is still held, the whole reset is
            // skipped without any signal to the caller.
            if (this.calibrationLock.Wait(1000))
            {
                try
                {
                    this.prevSpeed = double.NaN;
                    // The base call sets Status to NotCalibrated. When that is a change, the
                    // Status setter also resets PercentComplete to 0.
                    base.ClearCalibration();
                    this.StartTime = null;
                    this.EndTime = null;
                    this.channelAverageValues = null;
                    this.ChannelValues = null;
                }
                finally
                {
                    this.calibrationLock.Release();
                }
            }
        }

        /// <summary>
        /// Checks if channels are valid or not.
        /// </summary>
        /// <param name="data">Params.</param>
        protected override void CheckChannelsAreValid(params object[] data)
        {
            // Calibration.ProcessData already runs this check before PerformCalibration, and
            // PerformCalibration runs it again, so each sample is validated twice.
            if (data == null)
            {
                throw new ArgumentNullException(") cannot be null");
            }

            if (data.Length == 0)
            {
                throw new ArgumentException(") must contain at least one Melmevo.DataSource.MelmevoChannel");
            }

            // Every element must be a MelmevoChannel, because later steps cast data[i] directly to
            // read its Value.
            foreach (var item in data)
            {
                if (!(item is MelmevoChannel))
                {
                    throw new ArgumentException(") can only contain objects of type Melmevo.DataSource.MelmevoChannel");
                }
            }
        }

        /// <summary>
        /// Check calibration.
        /// </summary>
        /// <param name="sessionkey">Session Key.</param>
        /// <param name="sample">Sample.</param>
        /// <param name="data">Params.</param>
        /// <returns>Returns calibration status.</returns>
        protected override TestStatus PerformCalibration(string sessionkey, Sample sample, params object[] data)
        {
            // PerformCalibration and ClearCalibration share this semaphore, and neither can
            // re-enter it. Each branch below that calls ClearCalibration therefore releases the
            // semaphore first. Otherwise the clear would wait one second and then skip the reset.
            bool lockTaken = this.calibrationLock.Wait(1000);
            if (lockTaken)
            {
                try
                {
                    this.CheckChannelsAreValid(data);
                    TestStatus status = TestStatus.NotCalibrated;
                    // List.Find returns null when no channel matches. The time and speed channels
                    // are then reported as missing through the exceptions at the end of this
                    // method.
                    var timeChannel = sample.StandardChannels.Channels.Find(c => c.StandardChannel == VBoxChannel.Time);
                    if (timeChannel != null)
                    {
                        var speedChannel = sample.StandardChannels.Channels.Find(c => c.StandardChannel == VBoxChannel.Speed);
                        if (speedChannel != null)
                        {
                            if (speedChannel.Value >= ((AccelDecelCalibrationBaseSettings)this.Settings).MinimumSpeedKmh && speedChannel.Value <= ((AccelDecelCalibrationBaseSettings)this.Settings).MaximumSpeedKmh)
                            {
                                // The first in-range sample after a clear only records the speed,
                                // so there is something to compare against. The window itself
                                // starts on the next in-range sample.
                                if (double.IsNaN(this.prevSpeed))
                                {
                                    this.prevSpeed = speedChannel.Value;
                                    return status;
                                }

                                // For acceleration, a drop larger than the tolerance restarts the
                                // run. With the default tolerance of 0.5, going from 50.0 to 49.4
                                // is a drop of 0.6 and clears the run, while going to 49.6
                                // continues it.
                                if (this.CheckForAcceleration && this.prevSpeed - speedChannel.Value > ((AccelDecelCalibrationBaseSettings)this.Settings).SpeedToleranceKmh)
                                {
                                    // Setting lockTaken to false keeps the finally block from
                                    // releasing a second time. That second release would raise the
                                    // semaphore count above one.
                                    if (lockTaken)
                                    {
                                        this.calibrationLock.Release();
                                        lockTaken = false;
                                    }

                                    this.ClearCalibration();
                                    return status;
                                }

                                // This is the deceleration mirror: a rise of more than the
                                // tolerance since the previous sample restarts the run.
                                if (!this.CheckForAcceleration && speedChannel.Value - this.prevSpeed > ((AccelDecelCalibrationBaseSettings)this.Settings).SpeedToleranceKmh)
                                {
                                    if (lockTaken)
                                    {
                                        this.calibrationLock.Release();
                                        lockTaken = false;
                                    }

                                    this.ClearCalibration();
                                    return status;
                                }

                                this.prevSpeed = speedChannel.Value;
                                if (this.StartTime.HasValue)
                                {
                                    // Time must move strictly past the start time. An equal or
                                    // earlier time stamp clears the run instead of adding values.
                                    if (timeChannel.Value > this.StartTime.Value)
                                    {
                                        // The number of channels is fixed when the window starts
                                        // (see the allocation in the start branch below), so a
                                        // different count later is rejected rather than
                                        // misaligned.
                                        if (this.ChannelValues.Length == data.Length)
                                        {
                                            for (int i = 0; i < this.ChannelValues.Length; i++)
                                            {
                                                this.ChannelValues[i].Add(((MelmevoChannel)data[i]).Value);
                                            }
                                        }
                                        else
                                        {
                                            throw new ArgumentException("Length of data has changed since calibration began.");
                                        }

                                        status |= TestStatus.PerformingCalibration;
                                        // Progress is elapsed time divided by duration. With the
                                        // default 5 seconds and 2 seconds elapsed, 100 * (2 / 5)
                                        // gives 40. SetPercentComplete clamps the value to the
                                        // range 0 to 100.
                                        this.SetPercentComplete(100 * ((timeChannel.Value - this.StartTime.Value) / ((AccelDecelCalibrationBaseSettings)this.Settings).DurationTimeSeconds));

                                        // The window ends once the elapsed time is not reported as
                                        // less than DurationTimeSeconds under the 1E-11 tolerance.
                                        // With a 5 second duration, the sample at 5.0 seconds
                                        // elapsed completes the run.
                                        if (Maths.Compare(timeChannel.Value - this.StartTime.Value, ((AccelDecelCalibrationBaseSettings)this.Settings).DurationTimeSeconds, 1E-11) != ValueIs.Less)
                                        {
                                            if (this.ChannelValues[0].Count > 0)
                                            {
                                                this.channelAverageValues = new double[this.ChannelValues.Length];
                                                for (int i = 0; i < this.ChannelValues.Length; i++)
                                                {
                                                    // Each average covers every value collected,
                                                    // including the one recorded in the start branch
                                                    // when the window opened.
                                                    this.channelAverageValues[i] = this.ChannelValues[i].Average();
                                                }

                                                // The getter returns the array only once Status
                                                // includes Calibrated. ProcessData assigns Status
                                                // from this method's return value, which happens
                                                // after this notification.
                                                this.RaisePropertyChanged("ChannelAverageValues");
                                            }
                                            else
                                            {
                                                if (lockTaken)
                                                {
                                                    this.calibrationLock.Release();
                                                    lockTaken = false;
                                                }

                                                this.ClearCalibration();
                                            }

                                            this.EndTime = timeChannel.Value;
                                            // Status is replaced here rather than combined with
                                            // other flags. Once ProcessData stores Calibrated, it
                                            // stops calling PerformCalibration until the
                                            // calibration is cleared.
                                            status = TestStatus.Calibrated;
                                        }
                                    }
                                    else
                                    {
                                        if (lockTaken)
                                        {
                                            this.calibrationLock.Release();
                                            lockTaken = false;
                                        }

                                        this.ClearCalibration();
                                    }
                                }
                                else
                                {
                                    // The first sample of the window sets StartTime and seeds each
                                    // channel list with its value. The returned status then
                                    // carries CalibrationStarted.
                                    this.StartTime = timeChannel.Value;
                                    this.ChannelValues = new List<double>[data.Length];
                                    for (int i = 0; i < this.ChannelValues.Length; i++)
                                    {
                                        this.ChannelValues[i] = new List<double> { ((MelmevoChannel)data[i]).Value };
                                    }

                                    status |= TestStatus.CalibrationStarted;
                                }
                            }
                            else
                            {
                                // A speed outside the MinimumSpeedKmh to MaximumSpeedKmh range
                                // (0.8 to 400 by default) discards any partial run, including
                                // prevSpeed.
                                if (lockTaken)
                                {
                                    this.calibrationLock.Release();
                                    lockTaken = false;
                                }

                                this.ClearCalibration();
                            }
                        }
                        else
                        {
                            throw new System.ArgumentException("sample must contain speed");
                        }
                    }
                    else
                    {
                        throw new System.ArgumentException("sample must contain speed");
                    }

                    return status;
                }
                finally
                {
                    if (lockTaken)
                    {
                        this.calibrationLock.Release();
                    }
                }
            }

            // When the semaphore cannot be taken within one second, the method returns None, and
            // ProcessData stores that as the Status.
            return TestStatus.None;
        }
    }
}

/*
 * Collects channel values while vehicle speed stays inside the settings' calibration range, and
 * averages each channel once the samples span SteadySpeedTimeSeconds. PerformCalibration runs a
 * small state machine. The first in-range sample sets StartTime and seeds one list per channel,
 * and later samples are appended. Reaching the duration computes the averages and returns
 * Calibrated, while an out-of-range sample clears everything. Subclasses supply settings and
 * output channels and may replace CalculateChannelAverageValues. ChannelAverageValues is exposed
 * only once the status has the Calibrated flag.
 */
namespace Melmevo.TestConditions
{
    using Melmevo.Core;
    using Melmevo.DataSource;
    using Melmevo.DataTypes;
    using Melmevo.FileRoutines;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;

    /// <summary>
    /// Calibration for Constant Speed Offset Average Value.
    /// </summary>
    public abstract class ConstantSpeedCalibrationBase : Calibration
    {
        private uint maximumStandardDeviationsFromAverage = 3;

        private bool calculateStandardDeviation;

        /// <summary>
        /// Private to this class, so it is separate from any subclass lock. ClearCalibration and
        /// the collecting part of PerformCalibration each wait up to one second for it.
        /// </summary>
        private SemaphoreSlim calibrationLock = new SemaphoreSlim(1);

        /// <summary>
        /// Filled by reference in CalculateChannelAverageValues when collection finishes; null
        /// before that and after any reset.
        /// </summary>
        private double[] channelAverageValues;

        /// <summary>
        /// Initializes a new instance of the <see cref="ConstantSpeedCalibrationBase"/> class. 
        /// Prevents a default instance of the <see cref="ConstantSpeedCalibrationBase"/> class from being created.
        /// </summary>
        protected ConstantSpeedCalibrationBase()
        {
        }

        /// <summary>
        /// Gets or sets a value indicating whether to calculate the standard deviations.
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
        /// Gets the channel average values.
        /// </summary>
        public double[] ChannelAverageValues
        {
            get
            {
                // Returns null unless the status has the Calibrated flag, even if averages were
                // already computed.
                if ((this.status & TestStatus.Calibrated) != TestStatus.Calibrated)
                {
                    return null;
                }

                return this.channelAverageValues;
            }
        }

        /// <summary>
        /// Gets or sets the maximum number of standard deviations data can deviate from the average.
        /// </summary>
        public uint MaximumStandardDeviationsFromAverage
        {
            get
            {
                return this.maximumStandardDeviationsFromAverage;
            }

            set
            {
                this.maximumStandardDeviationsFromAverage = value;
            }
        }

        /// <summary>
        /// Increment percent complete by this amount at regular intervals.
        /// </summary>
        protected internal override TimeSpan PercentCompleteUpdateDelay
        {
            get
            {
                return TimeSpan.FromSeconds(1);
            }
        }

        /// <summary>
        /// Gets the calibration channel values.
        /// </summary>
        internal List<double>[] ChannelValues
        {
            // One list per input channel, in the order of the data array, seeded by the first
            // in-range sample; null before that and after any reset.
            get;
            private set;
        }

        private Range<double> CalibrationRange
        {
            get
            {
                // Rebuilt from the settings on every read, so changed settings apply from the next
                // sample. Example: SpeedKmh 80.4672 with tolerance 2.0 gives 78.4672 to 82.4672.
                return ((ConstantSpeedCalibrationBaseSettings)this.Settings).CalibrationRange;
            }
        }

        /// <summary>
        /// Clears any previous calibration.
        /// </summary>
        public override void ClearCalibration()
        {
            // If the lock is not free within one second, nothing is cleared.
            if (this.calibrationLock.Wait(1000))
            {
                try
                {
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
        /// Checks all channels are correct type.
        /// </summary>
        /// <param name="data">Channel values to calibrate.</param>
        protected override void CheckChannelsAreValid(params object[] data)
        {
            if (data == null)
            {
                throw new ArgumentNullException($"{nameof(data)} cannot be null");
            }

            if (data.Length == 0)
            {
                throw new ArgumentException($"{nameof(data)} must contain at least one Melmevo.DataSource.MelmevoChannel");
            }

            foreach (var channel in data)
            {
                if (!(channel is MelmevoChannel))
                {
                    throw new ArgumentException($"{nameof(data)} can only contain objects of type Melmevo.DataSource.MelmevoChannel");
                }
            }
        }

        /// <summary>
        /// Gets the calibrated channel values.
        /// </summary>
        /// <param name="sessionkey">The session key.</param>
        /// <param name="sample">The sample to calibrate.</param>
        /// <param name="data">Channel values to calibrate.</param>
        /// <returns>Test status.</returns>
        protected override TestStatus PerformCalibration(string sessionkey, Sample sample, params object[] data)
        {
            // Validation runs first, so a null, empty or non-channel array throws before any state
            // changes.
            this.CheckChannelsAreValid(data);

            TestStatus returnTestStatus = TestStatus.Initialising;
            var time = sample.StandardChannels.Channels.Find(c => c.StandardChannel == VBoxChannel.Time);

            // A sample with no Time channel is ignored and leaves the collection state untouched.
            if (time == null)
            {
                return TestStatus.Initialising;
            }

            var speed = sample.StandardChannels.Channels.Find(c => c.StandardChannel == VBoxChannel.Speed);

            if (speed == null)
            {
                throw new ArgumentException($"{nameof(sample)} must contain speed");
            }

            // In-range samples drive the collection below; any out-of-range sample discards
            // everything collected so far.
            if (this.CalibrationRange.Contains(speed.Value))
            {
                // If the lock is not taken within one second, the sample is dropped and
                // Initialising is returned.
                if (this.calibrationLock.Wait(1000))
                {
                    try
                    {
                        if (this.StartTime.HasValue)
                        {
                            // Only samples strictly later than StartTime are added. A repeated or
                            // earlier time resets every field below, so the next in-range sample
                            // starts a new collection.
                            if (time.Value > this.StartTime.Value)
                            {
                                // Each value goes to the list at the same index, so the channel
                                // count must match the count recorded when collection started.
                                if (this.ChannelValues.Length == data.Length)
                                {
                                    for (int i = 0; i < this.ChannelValues.Length; i++)
                                    {
                                        this.ChannelValues[i].Add(((MelmevoChannel)data[i]).Value);
                                    }
                                }
                                else
                                {
                                    throw new ArgumentException($"Length of {nameof(data)} has changed since calibration began.");
                                }

                                returnTestStatus |= TestStatus.Synchronising;
                                // Percent of SteadySpeedTimeSeconds elapsed; with 5 s and a sample
                                // 2 s after StartTime, this is 40.
                                this.SetPercentComplete(100 * ((time.Value - this.StartTime.Value) / ((ConstantSpeedCalibrationBaseSettings)this.Settings).SteadySpeedTimeSeconds));
                                // Collection ends once the elapsed time is not less than
                                // SteadySpeedTimeSeconds, as judged by Maths.Compare with a 1e-11
                                // tolerance.
                                if (Maths.Compare(time.Value - this.StartTime.Value, ((ConstantSpeedCalibrationBaseSettings)this.Settings).SteadySpeedTimeSeconds, 1e-11) != ValueIs.Less)
                                {
                                    if (this.ChannelValues[0].Count > 0)
                                    {
                                        // Subclasses may replace this averaging, as the nested
                                        // coastdown calibration does.
                                        this.CalculateChannelAverageValues(this.ChannelValues, ref this.channelAverageValues);

                                        this.RaisePropertyChanged(nameof(this.ChannelAverageValues));
                                    }
                                    else
                                    {
                                        this.ClearCalibration();
                                    }

                                    this.EndTime = time.Value;
                                    // Replaces rather than adds to the flags. StartTime stays set,
                                    // so later in-range samples keep appending, recompute the
                                    // averages and return Calibrated again.
                                    returnTestStatus = TestStatus.Calibrated;
                                }
                            }
                            else
                            {
                                base.ClearCalibration();
                                this.StartTime = null;
                                this.EndTime = null;
                                this.channelAverageValues = null;
                                this.ChannelValues = null;
                            }
                        }
                        else
                        {
                            // First in-range sample: records StartTime, creates one list per
                            // channel holding this sample's value, and reports Synchronised.
                            this.StartTime = time.Value;
                            this.ChannelValues = new List<double>[data.Length];
                            for (int i = 0; i < this.ChannelValues.Length; i++)
                            {
                                this.ChannelValues[i] = new List<double> { ((MelmevoChannel)data[i]).Value };
                            }

                            returnTestStatus |= TestStatus.Synchronised;
                        }
                    }
                    finally
                    {
                        this.calibrationLock.Release();
                    }
                }
            }
            else
            {
                // The lock is not held on this path, so ClearCalibration can take it itself.
                this.ClearCalibration();
            }

            return returnTestStatus;
        }

        /// <summary>
        /// The default reads this.ChannelValues, which is the same array PerformCalibration passes
        /// in. On that path each list holds at least its seeding value, so Average always has data.
        /// </summary>
        protected virtual void CalculateChannelAverageValues(List<double>[] channelValues, ref double[] channelAverageValues)
        {
            channelAverageValues = new double[this.ChannelValues.Length];
            for (int i = 0; i < this.ChannelValues.Length; i++)
            {
                channelAverageValues[i] = this.ChannelValues[i].Average();
            }
        }
    }
}

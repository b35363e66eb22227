using Melmevo.DataSource;
using Melmevo.FileRoutines;
using Melmevo.FileRoutines.MelmevoDataFile;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Melmevo.TestConditions
{
    /// <summary>
    /// Test states for Acceleration
    /// </summary>
    public class AccelerationState
    {
        private AccelerationType accelerationType;

        private int decelerationCount = 0;

        private bool endOfAccelerationReached = false;

        private SmoothedData longitudinalAcceleration;

        /// <summary>
        /// Gets or sets the type of the current acceleration.
        /// </summary>
        /// <value>
        /// The type of the acceleration.
        /// </value>
        internal AccelerationType AccelerationType
        {
            get
            {
                return this.accelerationType;
            }

            private set
            {
                this.accelerationType = value;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the end of acceleration (smoothed deceleration for at least 1 second) has been reached.
        /// </summary>
        /// <value>
        /// <c>true</c> if [end of acceleration reached]; otherwise, <c>false</c>.
        /// </value>
        internal bool EndOfAccelerationReached
        {
            get
            {
                return this.endOfAccelerationReached;
            }
        }

        /// <summary>
        /// Gets the longitudinal acceleration.
        /// </summary>
        /// <value>
        /// The longitudinal acceleration.
        /// </value>
        internal SmoothedData LongitudinalAcceleration
        {
            get
            {
                return this.longitudinalAcceleration;
            }
        }

        /// <summary>
        /// Checks for acceleration.
        /// </summary>
        /// <param name="speedKmh">The current speed in km/h.</param>
        /// <param name="oldSpeedKmh">The old speed in km/h.</param>
        /// <param name="data">The list of data samples.</param>
        /// <param name="sampleRateHz"> The Sample Data Rate.</param>
        /// <param name="index">The sample index.</param>
        /// <param name="status">The current status of the calculations.</param>
        internal void CheckAcceleration(double speedKmh, double oldSpeedKmh, Collection<Sample> data, double sampleRateHz, int index, TestStatus status)
        {
            // The type found here is stored only after every branch has run; a sample that cannot
            // be read leaves it at None rather than keeping the previous value.
            AccelerationType protoType = AccelerationType.None;
            // Clamped to the last sample; when fewer than 11 samples remain after index, the
            // forward index is data.Count - 1.
            int sampleIndexForward = (index + 10) < data.Count ? index + 10 : data.Count - 1;
            int sampleIndexBackwards1 = sampleIndexForward;
            int sampleIndexBackwards2 = sampleIndexForward;

            // At 20 Hz or slower the look-back is 2 and 10 samples; faster logs look back 10 and
            // 50 samples, so the speed change is measured over a comparable stretch of time.
            if (sampleRateHz <= 20)
            {
                // Indices below the look-back distance clamp to 0, so early samples compare
                // against the first sample.
                sampleIndexBackwards1 = index > 1 ? index - 2 : 0;
                sampleIndexBackwards2 = index > 9 ? index - 10 : 0;
            }
            else
            {
                sampleIndexBackwards1 = index > 9 ? index - 10 : 0;
                sampleIndexBackwards2 = index > 49 ? index - 50 : 0;
            }

            // Determine ACC type
            double speedA = 0;
            double speedB = 0;

            // Use GPS speed instead of accelerometer for ACC state
            if (data[sampleIndexBackwards1] != null)
            {
                if (data[sampleIndexBackwards1].StandardChannels != null)
                {
                    MelmevoChannel channel = data[sampleIndexBackwards1].StandardChannels.Channels.Find(c => c.StandardChannel == VBoxChannel.Speed);
                    if (channel != null)
                    {
                        speedA = channel.Value;

                        if (data[sampleIndexBackwards2] != null)
                        {
                            if (data[sampleIndexBackwards2].StandardChannels != null)
                            {
                                channel = data[sampleIndexBackwards2].StandardChannels.Channels.Find(c => c.StandardChannel == VBoxChannel.Speed);
                                // Find returns null when the older sample has no GPS speed
                                // channel, and the type then stays None.
                                if (channel != null)
                                {
                                    speedB = channel.Value;

                                    // Below 5 km/h the deceleration test uses the short look-back,
                                    // with a threshold of 0.36 km/h instead of 0.5.
                                    if (speedKmh < 5)
                                    {
                                        if (speedKmh - speedA <= -0.36)
                                        {
                                            protoType = AccelerationType.Decelerating;
                                        }
                                        else if (speedB - speedKmh >= 0.25)
                                        {
                                            protoType = AccelerationType.Accelerating;
                                        }
                                    }
                                    else
                                    {
                                        if (speedKmh - speedB <= -0.5)
                                        {
                                            protoType = AccelerationType.Decelerating;
                                        }
                                        else if (speedKmh - speedB >= 0.25)
                                        {
                                            protoType = AccelerationType.Accelerating;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            this.AccelerationType = protoType;

            // End of Acc detection
            double longitudinalAccelerationValue = (speedKmh - oldSpeedKmh)
                * SpeedConstants.KilometresPerHourToMetresPerSecond * sampleRateHz // Difference in speed to GPS acceleration conversion
                / AccelerationConstants.GToMetresPerSecondSquared;                // Convert from GPS Acc to G units

            // End detection runs only once both the start and pre-end flags are set; a sample rate
            // of zero would make the count threshold meaningless.
            if (((status & TestStatus.StartConditionMet) == TestStatus.StartConditionMet) &&
                ((status & TestStatus.PreEndConditionMet) == TestStatus.PreEndConditionMet) &&
                sampleRateHz > 0)
            {
                // A 500 Hz rate is counted as 100 Hz only for the duration threshold below; the
                // acceleration value above was already computed with 500.
                if (sampleRateHz == 500)
                {
                    sampleRateHz = 100;
                }

                // Check speed is not below the minimum GPS speed
                if (speedKmh < SpeedConstants.MinimumGpsSpeedKilometresPerHour)
                {
                    speedKmh = SpeedConstants.MinimumGpsSpeedKilometresPerHour;
                }

                // Check old speed is not below the minimum GPS speed
                if (oldSpeedKmh < SpeedConstants.MinimumGpsSpeedKilometresPerHour)
                {
                    oldSpeedKmh = SpeedConstants.MinimumGpsSpeedKilometresPerHour;
                }

                double val = this.longitudinalAcceleration.GetSmoothedValue(longitudinalAccelerationValue);

                // Smoothed deceleration beyond -0.1 g must hold for sampleRateHz consecutive
                // samples, which is one second; a single sample at or above -0.1 g restarts the
                // count.
                if (val < -0.1)
                {
                    this.decelerationCount++;
                }
                else
                {
                    this.decelerationCount = 0;
                }

                if (this.decelerationCount >= sampleRateHz)
                {
                    // Once set, this flag stays true until Reset is called.
                    this.endOfAccelerationReached = true;
                }
            }
        }

        /// <summary>
        /// Resets the state.
        /// </summary>
        internal void Reset()
        {
            this.endOfAccelerationReached = false;
            this.decelerationCount = 0;
            this.accelerationType = AccelerationType.None;
            // Reset creates a fresh smoother over 10 values, so smoothing history never carries
            // over between runs.
            this.longitudinalAcceleration = new SmoothedData(10);
        }

        /// <summary>
        /// Checks acceleration for VBB samples
        /// </summary>
        /// <param name="vbb">The VBB object</param>
        /// <param name="speedKmh">The speed kmh.</param>
        /// <param name="oldSpeedKmh">The old speed kmh.</param>
        /// <param name="gpsGroup">The gps group.</param>
        /// <param name="sampleRecords">The sample records.</param>
        /// <param name="speedChannel">The speed channel.</param>
        /// <param name="currentIndex">Index of the current.</param>
        /// <param name="sampleRateHz">The sample rate hz.</param>
        /// <param name="status">The status.</param>
        internal void CheckAcceleration(
            VbbFile vbb,
            double speedKmh, 
            double oldSpeedKmh, 
            VbbFile.ChannelGroupDefinition gpsGroup, 
            List<(int sampleNo, VbbFile.GroupRecord groupRecord, List<(int subSampleNo, List<VbbFile.GroupRecord> groupRecords)> )> sampleRecords, 
            VbbFile.ChannelDefinition speedChannel, 
            int currentIndex, 
            double sampleRateHz, 
            TestStatus status)
        {
            AccelerationType protoType = AccelerationType.None;
            int sampleIndexForward = (currentIndex + 10) < sampleRecords.Count ? currentIndex + 10 : sampleRecords.Count - 1;
            int sampleIndexBackwards1 = sampleIndexForward;
            int sampleIndexBackwards2 = sampleIndexForward;

            if (sampleRateHz <= 20)
            {
                sampleIndexBackwards1 = currentIndex > 1 ? currentIndex - 2 : 0;
                sampleIndexBackwards2 = currentIndex > 9 ? currentIndex - 10 : 0;
            }
            else
            {
                sampleIndexBackwards1 = currentIndex > 9 ? currentIndex - 10 : 0;
                sampleIndexBackwards2 = currentIndex > 49 ? currentIndex - 50 : 0;
            }

            // Determine ACC type 
            var speedA = gpsGroup.GetChannelValueAsDouble(vbb, sampleRecords[sampleIndexBackwards1].groupRecord, speedChannel);
            var speedB = gpsGroup.GetChannelValueAsDouble(vbb, sampleRecords[sampleIndexBackwards2].groupRecord, speedChannel);
            
            if (speedKmh < 5)
            {
                if (speedKmh - speedA <= -0.36)
                {
                    protoType = AccelerationType.Decelerating;
                }
                else if (speedB - speedKmh >= 0.25)
                {
                    protoType = AccelerationType.Accelerating;
                }
            }
            else
            {
                if (speedKmh - speedB <= -0.5)
                {
                    protoType = AccelerationType.Decelerating;
                }
                else if (speedKmh - speedB >= 0.25)
                {
                    protoType = AccelerationType.Accelerating;
                }
            }
            
            this.AccelerationType = protoType;

            // End of Acc detection
            double longitudinalAccelerationValue = (speedKmh - oldSpeedKmh)
                * SpeedConstants.KilometresPerHourToMetresPerSecond * sampleRateHz // Difference in speed to GPS acceleration conversion
                / AccelerationConstants.GToMetresPerSecondSquared;                 // Convert from GPS Acc to G units

            if (((status & TestStatus.StartConditionMet) == TestStatus.StartConditionMet) &&
                ((status & TestStatus.PreEndConditionMet) == TestStatus.PreEndConditionMet) &&
                sampleRateHz > 0)
            {
                // Check speed is not below the minimum GPS speed
                if (speedKmh < SpeedConstants.MinimumGpsSpeedKilometresPerHour)
                    speedKmh = SpeedConstants.MinimumGpsSpeedKilometresPerHour;

                // Check old speed is not below the minimum GPS speed
                if (oldSpeedKmh < SpeedConstants.MinimumGpsSpeedKilometresPerHour)
                    oldSpeedKmh = SpeedConstants.MinimumGpsSpeedKilometresPerHour;

                var val = this.longitudinalAcceleration.GetSmoothedValue(longitudinalAccelerationValue);

                if (val < -0.1)
                {
                    this.decelerationCount++;
                }
                else
                {
                    this.decelerationCount = 0;
                }

                if (this.decelerationCount >= sampleRateHz)
                {
                    this.endOfAccelerationReached = true;
                }
            }
        }
    }
}

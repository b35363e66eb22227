/*
 * Gathers channel values while a vehicle holds a steady speed, then averages them once a
 * configured duration has elapsed. Each sample goes through PerformCalibration, which accepts it
 * either by the configured speed range or, in trigger mode, by a distance flag and a latched start
 * speed. The first accepted sample sets StartTime and seeds one list per channel, and later
 * samples append to those lists. A rejected sample clears everything, so a run has to be
 * continuous. One single-slot semaphore guards the lists and times shared by PerformCalibration
 * and ClearCalibration.
 */
using Melmevo.Core;
using Melmevo.DataSource;
using Melmevo.DataTypes;
using Melmevo.FileRoutines;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace Melmevo.TestConditions
{
    /// <summary>
    /// Base class for all calibration types that require a constant speed to be maintained over a period
    /// of time.
    /// </summary>
    /// <remarks>
    /// Vehicle speed must be the first channel passed in through the <paramref name="data"/> parameter.
    /// </remarks>
    public abstract class ConstantSpeedCalibrationBase : Calibration
    {
        /// <summary>
        /// Allows one holder at a time. Every Wait here times out after 1000 ms, and the guarded
        /// work is then skipped without any error.
        /// </summary>
        private SemaphoreSlim calibrationLock = new SemaphoreSlim(1);
        /// <summary>
        /// Holds one average per data channel, in the order the channels were passed. It stays null
        /// until a run reaches the steady-speed duration.
        /// </summary>
        private double[] channelAverageValues;
        private bool calculateStandardDeviation = false;
        private uint maximumStandardDeviationsFromAverage = 3;

        /// <summary>
        /// Constructor
        /// </summary>
        protected ConstantSpeedCalibrationBase()
        {
        }

        #region Properties

        /// <summary>
        /// Indicates whether <see cref="Melmevo.TestConditions.ConstantSpeedCalibrationBase.ChannelAverageValues"/> should be calculated.
        /// </summary>
        public bool CalculateStandardDeviation { get => calculateStandardDeviation; set => calculateStandardDeviation = value; }
        
        /// <summary>
        /// Contains the average value of all calibration channels.
        /// </summary>
        public double[] ChannelAverageValues => (Status & TestStatus.Calibrated) == TestStatus.Calibrated ? channelAverageValues : null;

        /// <summary>
        /// Maximum number of standard deviations from the average, beyond which a value is considered to be
        /// too far away from the norm.
        /// </summary>
        /// <remarks>
        /// This value must be greater than 0 if 
        /// <see cref="Melmevo.TestConditions.ConstantSpeedCalibrationBase.CalculateStandardDeviation"/>
        /// is <see langword="true"/>.
        /// </remarks>
        public uint MaximumStandardDeviationsFromAverage
        {
            get { return maximumStandardDeviationsFromAverage; }
            set { maximumStandardDeviationsFromAverage = value; }
        }

        /// <summary>
        /// Contains all channel values as a <see cref="System.Collections.Generic.List{T}"/> of
        /// type <see cref="System.Double"/>.
        /// </summary>
        internal List<double>[] ChannelValues { get; private set; }

        /// <summary>
        /// The <see cref="Melmevo.DataTypes.Range{T}"/> within which the vehicle speed must remain
        /// to continue calibration.
        /// </summary>
        Melmevo.DataTypes.Range<double> CalibrationRange => ((ConstantSpeedCalibrationBaseSettings)Settings).CalibrationRange;
        /// <summary>
        /// Gives the base class a one-second interval as the percent-complete update delay.
        /// </summary>
        protected internal override TimeSpan PercentCompleteUpdateDelay => TimeSpan.FromSeconds(1);

        #endregion

        #region Methods (public)

        /// <summary>
        /// Implementation of <see cref="Melmevo.TestConditions.Calibration"/>.
        /// </summary>
        public override void ClearCalibration()
        {
            // If the lock is busy for more than a second, nothing is cleared and the existing run
            // state remains.
            if (calibrationLock.Wait(1000))
            {
                try
                {
                    base.ClearCalibration();
                    // With StartTime null, the next accepted sample in PerformCalibration begins a
                    // new run instead of appending to the old one.
                    StartTime = null;
                    EndTime = null;
                    channelAverageValues = null;
                    ChannelValues = null;
                }
                finally
                {
                    calibrationLock.Release();
                }
            }
        }

        #region Methods (protected)

        protected override void CheckChannelsAreValid(params object[] data)
        {
            if (data == null)
            {
                throw new ArgumentNullException(") cannot be null");
            }
            // An empty array is rejected because PerformCalibration later reads ChannelValues[0]
            // to tell whether any values were collected.
            if (data.Length == 0)
            {
                throw new ArgumentException(") must contain at least one Melmevo.DataSource.MelmevoChannel");
            }

            foreach (object item in data)
            {
                if (!(item is MelmevoChannel))
                {
                    throw new ArgumentException(") can only contain objects of type Melmevo.DataSource.MelmevoChannel");
                }
            }
        }

        protected override TestStatus PerformCalibration(string sessionkey, Sample sample, params object[] data)
        {
            CheckChannelsAreValid(data);

            TestStatus returnValue = TestStatus.NotCalibrated;

            // A sample with no time channel is ignored: NotCalibrated is returned and any run in
            // progress stays as it is.
            MelmevoChannel timeChannel = sample.StandardChannels.Channels.Find(c => c.StandardChannel == VBoxChannel.Time);
            if (timeChannel != null)
            {
                MelmevoChannel speedChannel = sample.StandardChannels.Channels.Find(c => c.StandardChannel == VBoxChannel.Speed);
                // The casts to long let the standard channel be compared with a value from a
                // different enum, VBoxExtendedChannel.
                MelmevoChannel distanceChannel = sample.StandardChannels.Channels.Find(c => (long)c.StandardChannel == (long)VBoxExtendedChannel.Distance);

                ConstantSpeedCalibrationBaseSettings config = (ConstantSpeedCalibrationBaseSettings)Settings;
                if (speedChannel != null)
                {
                    // In trigger mode, a distance value of 0 drops the latched start speed, so the
                    // next triggered run latches a new one.
                    if (config.UseTrigger == true && config.TriggerStartSpeed.HasValue == true && distanceChannel != null && distanceChannel.Value == 0.0d)
                    {
                        config.TriggerStartSpeed = null;
                    }
                    // Without a trigger, the speed must lie in CalibrationRange. With a trigger,
                    // distance must equal 1, and the speed must be within SpeedToleranceKmh of the
                    // latched TriggerStartSpeed, or above the minimum speed if none is latched
                    // yet. For example, a latched 80 km/h with tolerance 2 accepts speeds from 78
                    // to 82.
                    if ((config.UseTrigger == false && CalibrationRange.Contains(speedChannel.Value) == true) || ((config.UseTrigger == true && distanceChannel != null && distanceChannel.Value == 1) == true && ((config.TriggerStartSpeed.HasValue == true && speedChannel.Value <= (double)config.TriggerStartSpeed.Value + config.SpeedToleranceKmh && speedChannel.Value >= (double)config.TriggerStartSpeed.Value - config.SpeedToleranceKmh) || (config.TriggerStartSpeed.HasValue == false && speedChannel.Value > (double)SpeedConstants.MinimumSpeedKilometresPerHour))))
                    {
                        // The speed gate is checked before the lock is taken. If the wait times
                        // out, this sample is dropped and NotCalibrated is returned.
                        if (calibrationLock.Wait(1000) == true)
                        {
                            try
                            {
                                if (StartTime.HasValue == true)
                                {
                                    // A time at or before StartTime, such as a repeated or rewound
                                    // sample, discards the run rather than appending out of order.
                                    if (timeChannel.Value > StartTime.Value)
                                    {
                                        // Every list was sized from the first sample's data, so a
                                        // change in channel count stops the run with an exception.
                                        if (ChannelValues.Length == data.Length)
                                        {
                                            for (int index = 0; index < ChannelValues.Length; index++)
                                            {
                                                ChannelValues[index].Add(((MelmevoChannel)data[index]).Value);
                                            }
                                        }
                                        else
                                        {
                                            throw new ArgumentException("Length of data has changed since calibration began.");
                                        }
                                        returnValue |= TestStatus.PerformingCalibration;

                                        // Progress is elapsed time as a share of
                                        // SteadySpeedTimeSeconds. For example, 4 s elapsed of a 10
                                        // s target gives 40.
                                        SetPercentComplete((timeChannel.Value - StartTime.Value) / ((ConstantSpeedCalibrationBaseSettings)Settings).SteadySpeedTimeSeconds * 100);
                                        // The tolerance of 1e-11 lets an elapsed time that equals
                                        // the target within rounding count as finished.
                                        if (Melmevo.Core.Maths.Compare(timeChannel.Value - StartTime.Value, ((ConstantSpeedCalibrationBaseSettings)Settings).SteadySpeedTimeSeconds, 0.00000000001) != ValueIs.LessThan)
                                        {
                                            // Have enough data to calculate steady speed.
                                            if (ChannelValues[0].Count > 0)
                                            {
                                                // All lists are seeded and appended together, so the
                                                // count of the first list stands for every channel.
                                                // Checking it first keeps Average away from an empty
                                                // list.
                                                CalculateChannelAverageValues(ChannelValues, ref channelAverageValues);
                                                RaisePropertyChanged(nameof(ChannelAverageValues));
                                            }
                                            else
                                            {
                                                ClearCalibration();
                                            }
                                            // Once Calibrated is returned, ChannelAverageValues
                                            // exposes the averages to callers.
                                            EndTime = timeChannel.Value;
                                            returnValue = TestStatus.Calibrated;
                                        }
                                    }
                                    else
                                    {
                                        // This clear runs while the lock is held, so the state is
                                        // reset here directly.
                                        base.ClearCalibration();
                                        // The lock is still held at this point, so the fields are
                                        // reset directly instead of calling ClearCalibration,
                                        // which would wait on the same lock.
                                        StartTime = null;
                                        EndTime = null;
                                        channelAverageValues = null;
                                        ChannelValues = null;
                                    }
                                }
                                else
                                {
                                    // The first accepted speed becomes the reference that later
                                    // triggered samples must stay near.
                                    config.TriggerStartSpeed = (SpeedKilometresPerHour)speedChannel.Value;
                                    StartTime = timeChannel.Value;
                                    // One list per data channel is created, each holding this
                                    // sample's value, so the first sample counts toward the
                                    // average.
                                    ChannelValues = new List<double>[data.Length];
                                    for (int index = 0; index < ChannelValues.Length; index++)
                                    {
                                        ChannelValues[index] = new List<double>() { ((MelmevoChannel)data[index]).Value };
                                    }
                                    returnValue |= TestStatus.CalibrationStarted;
                                }
                            }
                            finally
                            {
                                calibrationLock.Release();
                            }
                        }
                    }
                    else
                    {
                        // Any sample outside the speed window discards the whole run, so
                        // collection restarts from the next accepted sample.
                        ClearCalibration();
                    }
                }
                else
                {
                    // A sample that has a time channel but no speed channel is treated as invalid
                    // input.
                    throw new ArgumentException("sample must contain speed");
                }
            }

            // This is NotCalibrated when the sample was skipped or the run was reset. Otherwise it
            // carries CalibrationStarted or PerformingCalibration, or equals Calibrated when the
            // run finished.
            return returnValue;
        }
        #endregion

        /// <summary>
        /// Called after all of the channel data has been collected.  Calculates the average value of all channels.
        /// </summary>
        /// <param name="channelValues"></param>
        /// <param name="channelAverageValues"></param>
        protected virtual void CalculateChannelAverageValues(List<double>[] channelValues, ref double[] channelAverageValues)
        {
            // A new array is created on every call, and each entry is the mean of the matching
            // list in the ChannelValues property.
            channelAverageValues = new double[ChannelValues.Length];
            for (int index = 0; index < ChannelValues.Length; index++)
            {
                channelAverageValues[index] = ChannelValues[index].Average();
            }
        }
        #endregion
    }
}

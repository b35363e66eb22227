/*
 * Runs a bi-directional calibration repeatedly until a required number of runs is done, and then
 * averages the per-channel results across the runs. The constructor wraps the given Calibration in
 * a BiDirectionalCalibration and listens to its PropertyChanged events, and that handler drives
 * all progress. Each time the inner calibration reports Calibrated, the handler stores that run's
 * start and end times, channel samples and averages, advances the run counter, sets the next
 * target speed and clears the inner calibration for the next run. After the last run, the summed
 * averages are divided by the run count and Status becomes Calibrated. ProcessData and
 * ClearCalibration share a semaphore, and either call does nothing if the semaphore is not free
 * within one second.
 */
using Melmevo.DataSource;
using Melmevo.FileRoutines;
using Melmevo.SessionManager;
using Melmevo.Utilities;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Threading;

namespace Melmevo.TestConditions
{
    /// <summary>
    /// Base class for multiple bi-directional calibration runs.
    /// </summary>
    internal class MultiRunBiDirectionalCalibration : BasePropertyChanged
    {
        #region Fields

        /// <summary>
        /// This is the number of finished bi-directional runs and is also the index at which the
        /// next run's data is stored.
        /// </summary>
        private int biDirectionalRunsComplete = 0;
        /// <summary>
        /// Holds the running sum of each run's channel averages until the last run, when it is
        /// divided by the number of runs.
        /// </summary>
        private double[] channelAverageValues;
        private bool bypassCalibration = false;
        private TestStatus status = TestStatus.NotCalibrated;
        private double percentComplete = 0;
        /// <summary>
        /// This semaphore admits one holder at a time, so ProcessData and ClearCalibration never
        /// run together.
        /// </summary>
        private SemaphoreSlim calibrationLock = new SemaphoreSlim(1);

        #endregion

        #region Constructors

        /// <summary>
        /// Creates an instance of <see cref="MultiRunBiDirectionalCalibration"/>.
        /// </summary>
        /// <param name="calibration">The <see cref="Calibration"/> to use.</param>
        /// <param name="numberOfRuns">The number of bi-directional runs required.</param>
        internal MultiRunBiDirectionalCalibration(Calibration calibration, int numberOfRuns, bool percentCompleteForEachDirection = false, List<double> speeds = null)
        {
            // When speeds are given, the list decides the number of runs and numberOfRuns is
            // ignored; each entry is the target speed for one run in order.
            Speeds = speeds;

            // This inner calibration is reused for every run and is cleared between runs rather
            // than replaced.
            RequiredCalibration = new BiDirectionalCalibration(calibration, false);

            if (Speeds != null)
            {
                ResetSpeed();

                NumberOfRunsRequired = Speeds.Count;
            }
            else
            {
                NumberOfRunsRequired = numberOfRuns;
            }

            RequiredCalibration.PropertyChanged += new PropertyChangedEventHandler((s, e)
                =>
            {
                // StartTime is forwarded before the Calibrated check, so listeners still hear of
                // it after all runs are done.
                if (String.Equals(e.PropertyName, nameof(StartTime)))
                {
                    RaisePropertyChanged(nameof(StartTime));
                }

                // Once the overall calibration is Calibrated, other inner notifications are
                // ignored until ClearCalibration resets the status.
                if ((Status & TestStatus.Calibrated) == TestStatus.Calibrated)
                {
                    return;
                }
                else if (String.Equals(e.PropertyName, nameof(PercentComplete)))
                {
                    // With percentCompleteForEachDirection set, progress spans all runs; with 3
                    // runs, 1 finished and the inner run at 50, this gives 33.3 + 16.7 = 50, while
                    // otherwise only the current inner run's percentage is shown.
                    PercentComplete = percentCompleteForEachDirection
                                            ? (((double)BiDirectionalRunsComplete * 100) / NumberOfRunsRequired)
                                                + (RequiredCalibration.PercentComplete / NumberOfRunsRequired)
                                            : RequiredCalibration.PercentComplete;
                }
                else if (String.Equals(e.PropertyName, nameof(RequiredCalibration.Status)))
                {
                    if ((RequiredCalibration.Status & TestStatus.Calibrated) == TestStatus.Calibrated)
                    {
                        if (RequiredCalibration.ChannelAverageValues != null && RequiredCalibration.ChannelAverageValues.Length > 0)
                        {
                            // Storage is allocated only on the first run and is sized from that
                            // run's channel count, so later runs must report the same count.
                            if (biDirectionalRunsComplete == 0)
                            {
                                ChannelValues = new List<double>[NumberOfRunsRequired, 2, RequiredCalibration.ChannelAverageValues.Length];
                                channelAverageValues = new double[RequiredCalibration.ChannelAverageValues.Length];
                                StartTimes = new Tuple<double, double>[NumberOfRunsRequired];
                                EndTimes = new Tuple<double, double>[NumberOfRunsRequired];
                            }

                            // If a later run reports a different channel count, or storage was
                            // already discarded, the collected data is dropped; because allocation
                            // happens only when no runs are complete, the remaining runs do not
                            // restore it.
                            if (channelAverageValues != null && channelAverageValues.Length == RequiredCalibration.ChannelAverageValues.Length)
                            {
                                // The inner start and end times are read with .Value, so both
                                // directions must have times set by the time the inner calibration
                                // reports Calibrated.
                                StartTimes[biDirectionalRunsComplete] = new Tuple<double, double>(RequiredCalibration.StartTimes.Item1.Value, RequiredCalibration.StartTimes.Item2.Value);

                                EndTimes[biDirectionalRunsComplete] = new Tuple<double, double>(RequiredCalibration.EndTimes.Item1.Value, RequiredCalibration.EndTimes.Item2.Value);

                                for (int channelIndex = 0; channelIndex < channelAverageValues.Length; channelIndex++)
                                {
                                    // Adds this run's average to the sum, and the division by the
                                    // run count happens at the end; runs averaging 1.0 and 3.0
                                    // give 2.0.
                                    channelAverageValues[channelIndex] += RequiredCalibration.ChannelAverageValues[channelIndex];
                                    // Fresh lists are made for this run's two directions, and the
                                    // samples are copied in, so clearing the inner calibration
                                    // afterwards does not empty them.
                                    ChannelValues[biDirectionalRunsComplete, 0, channelIndex] = new List<double>();
                                    ChannelValues[biDirectionalRunsComplete, 1, channelIndex] = new List<double>();

                                    for (int dataIndex = 0; dataIndex < RequiredCalibration.ChannelValues[0, channelIndex].Count; dataIndex++)
                                    {
                                        ChannelValues[biDirectionalRunsComplete, 0, channelIndex].Add(RequiredCalibration.ChannelValues[0, channelIndex][dataIndex]);
                                    }

                                    for (int dataIndex = 0; dataIndex < RequiredCalibration.ChannelValues[1, channelIndex].Count; dataIndex++)
                                    {
                                        ChannelValues[biDirectionalRunsComplete, 1, channelIndex].Add(RequiredCalibration.ChannelValues[1, channelIndex][dataIndex]);
                                    }
                                }
                            }
                            else
                            {
                                channelAverageValues = null;
                                ChannelValues = null;
                            }
                        }
                        else
                        {
                            channelAverageValues = null;
                            ChannelValues = null;
                        }

                        // The field is incremented directly, skipping the property setter, so the
                        // change notification is raised explicitly only when more runs remain.
                        biDirectionalRunsComplete++;

                        if (biDirectionalRunsComplete == NumberOfRunsRequired)
                        {
                            if (channelAverageValues != null)
                            {
                                for (int channelIndex = 0; channelIndex < channelAverageValues.Length; channelIndex++)
                                {
                                    // Every run counts in the divisor, with NumberOfRunsRequired
                                    // fixed at construction.
                                    channelAverageValues[channelIndex] /= NumberOfRunsRequired;
                                }
                            }

                            // Setting Calibrated also sets PercentComplete to 100 through the
                            // Status setter.
                            Status = TestStatus.Calibrated;
                        }
                        else
                        {
                            Status = TestStatus.PerformingCalibration;

                            RaisePropertyChanged(nameof(BiDirectionalRunsComplete));
                        }

                        // The counter has already advanced, so ResetSpeed selects the next run's
                        // speed before the inner calibration is cleared for that run.
                        ResetSpeed();
                        RequiredCalibration.ClearCalibration(false);
                    }
                    else
                    {
                        // After at least one finished run, the overall status stays
                        // PerformingCalibration instead of falling back to whatever the newly
                        // cleared inner run reports.
                        if (BiDirectionalRunsComplete > 0)
                        {
                            Status = TestStatus.PerformingCalibration;
                        }
                        else
                        {
                            Status = RequiredCalibration.Status;
                        }
                    }
                }
                else if (String.Equals(e.PropertyName, nameof(RequiredCalibration.DirectionOneComplete)))
                {
                    // Finishing the first direction changes RunsComplete, which is derived from
                    // the inner DirectionOneComplete flag.
                    RaisePropertyChanged(nameof(RunsComplete));
                }
            });
        }

        /// <summary>
        /// Does nothing when no speed list was given or all listed runs are done, and leaves the
        /// inner target speed as it was.
        /// </summary>
        private void ResetSpeed()
        {
            if (Speeds != null && biDirectionalRunsComplete < Speeds.Count)
            {
                RequiredCalibration.ResetSpeed(Speeds[biDirectionalRunsComplete]);
            }
        }

        #endregion

        #region Properties

        internal double? CurrentTargetSpeed => RequiredCalibration?.TargetSpeed;

        /// <summary>
        /// Gets the current number of bi-directional runs complete.
        /// A bi-directional run is a forward pass and a reverse pass over the same route.
        /// </summary>
        public int BiDirectionalRunsComplete
        {
            get
            {
                return biDirectionalRunsComplete;
            }

            private set
            {
                biDirectionalRunsComplete = value;

                RaisePropertyChanged(nameof(BiDirectionalRunsComplete));
                RaisePropertyChanged(nameof(RunsComplete));
            }
        }

        /// <summary>
        /// Gets the percentage of this calibration which is complete
        /// </summary>
        public double PercentComplete
        {
            get
            {
                return percentComplete;
            }

            private set
            {
                // The value is clamped to 0 to 100, so progress values that overshoot never go
                // beyond these limits.
                if (value < 0)
                {
                    value = 0;
                }

                if (value > 100)
                {
                    value = 100;
                }

                percentComplete = value;

                RaisePropertyChanged(nameof(PercentComplete));
            }
        }

        /// <summary>
        /// Gets the number of runs completed so far.
        /// Where a complete run is defined as one direction complete.
        /// </summary>
        public int RunsComplete => (RequiredCalibration.DirectionOneComplete ? 1 + (biDirectionalRunsComplete * 2) : biDirectionalRunsComplete * 2);

        /// <summary>
        /// Gets the time when this calibration was started.
        /// Actually gets the start time of the calibration currently in progress.
        /// </summary>
        public double? StartTime => RequiredCalibration.StartTime;

        /// <summary>
        /// Gets the time when this calibration was completed.
        /// Actually gets the end time of the calibration currently in progress.
        /// </summary>
        public double? EndTime => RequiredCalibration.EndTime;

        public Tuple<double, double>[] StartTimes { get; set; }

        public Tuple<double, double>[] EndTimes { get; set; }

        /// <summary>
        /// Gets the status of this calibration.
        /// </summary>
        public TestStatus Status
        {
            get
            {
                return status;
            }

            private set
            {
                // The event fires only on a real change, and the NotCalibrated and Calibrated
                // states force progress to 0 and 100 respectively.
                if (value != status)
                {
                    status = value;

                    RaisePropertyChanged(nameof(Status));

                    if (status == TestStatus.NotCalibrated)
                    {
                        PercentComplete = 0;
                    }
                    else if (status == TestStatus.Calibrated)
                    {
                        PercentComplete = 100;
                    }
                }
            }
        }

        /// <summary>
        /// Gets or sets whether this calibration should be bypassed
        /// </summary>
        internal bool BypassCalibration
        {
            get
            {
                return bypassCalibration;
            }

            set
            {
                bypassCalibration = value;
                // The flag is forwarded so the inner calibration bypasses in step with this one.
                RequiredCalibration.BypassCalibration = value;
            }
        }

        /// <summary>
        /// Gets the channel average values calculated during this calibration if Status = TestStatus.Calibrated otherwise null
        /// </summary>
        internal double[] ChannelAverageValues => ((Status & TestStatus.Calibrated) == TestStatus.Calibrated) ? channelAverageValues : null;

        /// <summary>
        /// Gets the channel values collected during this calibration
        /// ChannelValues[runIndex, direction, channelIndex]
        /// </summary>
        internal List<double>[,,] ChannelValues { get; private set; }

        internal double? DirectionOneHeading => RequiredCalibration?.DirectionOneHeading;

        private int NumberOfRunsRequired { get; set; }

        public List<double> Speeds { get; }

        private BiDirectionalCalibration RequiredCalibration { get; set; }

        #endregion

        #region Methods

        /// <summary>
        /// Clears this calibration
        /// </summary>
        internal void ClearCalibration()
        {
            // If the lock is not obtained within one second, nothing is cleared and the caller is
            // not told.
            bool entered = calibrationLock.Wait(1000);

            if (entered)
            {
                try
                {
                    // The inner calibration is cleared first, and then the run counter and
                    // collected data are reset, so ResetSpeed at the end selects the first speed
                    // in the list again.
                    RequiredCalibration.ClearCalibration(true);
                    PercentComplete = 0;
                    BiDirectionalRunsComplete = 0;
                    channelAverageValues = null;
                    ChannelValues = null;
                    Status = TestStatus.NotCalibrated;

                    ResetSpeed();
                }
                finally
                {
                    calibrationLock.Release();
                }
            }
        }

        /// <summary>
        /// Passes the data on to the calibration currently in progress.
        /// </summary>
        /// <param name="sessionkey">Identifying key of the session calling this method.</param>
        /// <param name="data">The samples to perform calibration with.</param>
        internal void ProcessData(string sessionkey, VBoxType vboxType, bool readonlymode, double gpsLatency, Collection<Sample> data, double sampleRateHz, int index, params object[] calibrationData)
        {
            // If another call holds the lock for longer than one second, this batch of samples is
            // skipped.
            bool entered = calibrationLock.Wait(1000);

            if (entered)
            {
                try
                {
                    // Data always goes to the current inner run, and completing a run shows up
                    // through the PropertyChanged handler instead of through a return value.
                    RequiredCalibration.ProcessData(sessionkey, vboxType, readonlymode, gpsLatency, data, sampleRateHz, index, calibrationData);
                }
                finally
                {
                    calibrationLock.Release();
                }
            }
        }

        #endregion
    }
}

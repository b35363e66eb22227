/*
 * Turns a single-direction calibration into a two-direction one by listening to the wrapped
 * calibration's property changes. When the wrapped run first reaches Calibrated, its heading is
 * recorded, its values are copied (for constant-speed calibrations) and it is cleared so it runs
 * again. A second calibrated run counts only when its heading differs from the first by more than
 * 165 degrees. The two runs' per-channel averages are then averaged, and Status becomes
 * Calibrated. ProcessData only forwards samples to the wrapped calibration, so all state changes
 * happen inside the event handler, synchronously with the wrapped calibration's setters.
 */
namespace Melmevo.TestConditions
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.Threading;
    using Melmevo.DataSource;
    using Melmevo.FileRoutines;
    using Melmevo.Utilities;

    /// <summary>
    /// This class is used to do turn a single direction calibration into a bi-directional calibration.
    /// </summary>
    /// <seealso cref="Melmevo.Utilities.BasePropertyChanged" />
    internal class BiDirectionalCalibration : BasePropertyChanged
    {
        /// <summary>
        /// This field holds whether calibration is bypassed.
        /// </summary>
        private bool bypassCalibration = false;

        /// <summary>
        /// The status
        /// </summary>
        private TestStatus status = TestStatus.NotCalibrated;

        /// <summary>
        /// Field for channel average values.
        /// </summary>
        private double[] channelAverageValues;

        /// <summary>
        /// Holds percent complete.
        /// </summary>
        private double percentComplete = 0;

        /// <summary>
        /// Whether first direction is complete.
        /// </summary>
        private bool directionOneComplete = false;

        /// <summary>
        /// Lock object for calibration.
        /// </summary>
        private SemaphoreSlim calibrationLock = new SemaphoreSlim(1);

        /// <summary>
        /// Initializes a new instance of the <see cref="BiDirectionalCalibration"/> class.
        /// </summary>
        /// <param name="calibration">The calibration.</param>
        /// <param name="percentCompleteForEachDirection">If <c>true</c> then treat <see cref="Calibration.PercentComplete"/> for each direction, otherwise treat overall.</param>
        /// <exception cref="System.ArgumentNullException">If test data does not contain heading information.</exception>
        internal BiDirectionalCalibration(Calibration calibration, bool percentCompleteForEachDirection = false)
        {
            this.RequiredCalibration = calibration;
            // The handler runs inside whatever call changed the wrapped calibration's property. An
            // exception thrown here therefore surfaces from that call, typically the wrapped
            // ProcessData.
            this.RequiredCalibration.PropertyChanged += new PropertyChangedEventHandler(
                delegate(object s, PropertyChangedEventArgs e)
                {
                    // StartTime reads through to the wrapped calibration, so its change is simply
                    // re-raised.
                    if (string.Equals(e.PropertyName, "StartTime"))
                    {
                        this.RaisePropertyChanged("StartTime");
                    }

                    // Once this wrapper is Calibrated, every event except StartTime is ignored
                    // until ClearCalibration resets the status.
                    if (!((this.Status & TestStatus.Calibrated) == TestStatus.Calibrated))
                    {
                        if (string.Equals(e.PropertyName, "PercentComplete"))
                        {
                            double percentComplete = this.RequiredCalibration.PercentComplete;
                            if (percentCompleteForEachDirection)
                            {
                                // With per-direction progress, each run fills half of the bar.
                                // Wrapped progress of 60 shows as 30 during direction one and 30 +
                                // 50 = 80 during direction two.
                                percentComplete = percentComplete / 2;
                                if (this.DirectionOneComplete)
                                {
                                    percentComplete += 50;
                                }
                            }

                            this.PercentComplete = percentComplete;
                        }
                        else if (string.Equals(e.PropertyName, "Status"))
                        {
                            if (!this.DirectionOneComplete)
                            {
                                // Handles the first run reaching Calibrated; any other wrapped
                                // status is mirrored in the else branch.
                                if ((this.RequiredCalibration.Status & TestStatus.Calibrated) == TestStatus.Calibrated)
                                {
                                    // ProcessData assigns Status before it updates Heading from
                                    // the current sample, so the heading read here comes from the
                                    // previous ProcessData call.
                                    if (this.RequiredCalibration.Heading.HasValue)
                                    {
                                        // A heading kept by ClearCalibration(false) is reused, so
                                        // later first-direction runs must match it. On a fresh
                                        // start the heading is set now, and the check below sees a
                                        // difference of zero.
                                        if (!this.DirectionOneHeading.HasValue)
                                        {
                                            this.DirectionOneHeading = this.RequiredCalibration.Heading.Value;
                                        }

                                        // A first run within 15 degrees of the recorded heading is
                                        // accepted. Otherwise direction one is not marked, and the
                                        // clear below simply restarts the first run.
                                        if (AngleDegrees.DifferenceBetween(this.DirectionOneHeading.Value, this.RequiredCalibration.Heading.Value, true) < 15)
                                        {
                                            this.DirectionOneComplete = true;
                                            this.Status = TestStatus.PerformingCalibration;
                                            // Values are copied only when the wrapped calibration
                                            // is a ConstantSpeedCalibrationBase. For other types,
                                            // direction one is marked complete but no channel data
                                            // is kept.
                                            var constantSpeed = this.RequiredCalibration as ConstantSpeedCalibrationBase;
                                            if (constantSpeed != null)
                                            {
                                                // Row 0 of this array holds direction one's values
                                                // and row 1 holds direction two's, with one column
                                                // per channel.
                                                this.ChannelValues = new List<double>[2, constantSpeed.ChannelValues.Length];

                                                this.channelAverageValues = new double[constantSpeed.ChannelAverageValues.Length];
                                                // These read through to the wrapped calibration, so
                                                // they must be captured before its ClearCalibration
                                                // below resets the run.
                                                this.DirectionOneStartTime = this.StartTime;
                                                this.DirectionOneEndTime = this.EndTime;
                                                for (var i = 0; i < this.channelAverageValues.Length; i++)
                                                {
                                                    this.channelAverageValues[i] = constantSpeed.ChannelAverageValues[i];
                                                    this.ChannelValues[0, i] = new List<double>();
                                                    // The values are copied into new lists owned by this
                                                    // wrapper, so they do not depend on the wrapped
                                                    // calibration's lists after it is cleared.
                                                    foreach (var item in constantSpeed.ChannelValues[i])
                                                    {
                                                        this.ChannelValues[0, i].Add(item);
                                                    }
                                                }
                                            }
                                        }
                                    }
                                    else
                                    {
                                        throw new ArgumentNullException("Sample data does not contain heading information.");
                                    }

                                    // Clearing restarts the wrapped calibration for the next run.
                                    // Its Status change re-enters this handler: with
                                    // DirectionOneComplete now true, it takes the later else
                                    // branch and shows PerformingCalibration. If the run was
                                    // rejected, the wrapped NotCalibrated is mirrored instead.
                                    this.RequiredCalibration.ClearCalibration();
                                }
                                else
                                {
                                    this.Status = this.RequiredCalibration.Status;
                                }
                            }
                            else
                            {
                                // Handles the second run reaching Calibrated.
                                if ((this.RequiredCalibration.Status & TestStatus.Calibrated) == TestStatus.Calibrated)
                                {
                                    if (this.RequiredCalibration.Heading.HasValue)
                                    {
                                        var difference = AngleDegrees.DifferenceBetween(this.RequiredCalibration.Heading.Value, this.DirectionOneHeading.Value, true);
                                        // A difference above 165 degrees means the runs are within
                                        // 15 degrees of opposite. For example, headings of 10 and
                                        // 185 differ by 175 and are accepted. Headings of 10 and
                                        // 150 differ by 140, so only the second run restarts and
                                        // direction one's data is kept.
                                        if (difference > 165)
                                        {
                                            var constantSpeed = this.RequiredCalibration as ConstantSpeedCalibrationBase;
                                            if (constantSpeed != null)
                                            {
                                                // Both runs must report the same number of channels.
                                                // If they do not, the averages and values are
                                                // dropped, but Status still becomes Calibrated, and
                                                // ChannelAverageValues then returns null.
                                                if (constantSpeed.ChannelAverageValues.Length == this.channelAverageValues.Length)
                                                {
                                                    // Each tuple pairs direction one's time (Item1) with
                                                    // direction two's time (Item2).
                                                    this.StartTimes = new Tuple<double?, double?>(this.DirectionOneStartTime, this.RequiredCalibration.StartTime);
                                                    this.EndTimes = new Tuple<double?, double?>(this.DirectionOneEndTime, this.RequiredCalibration.EndTime);
                                                    for (var i = 0; i < this.channelAverageValues.Length; i++)
                                                    {
                                                        // The result is a plain mean of the two run
                                                        // averages, regardless of how many samples each run
                                                        // held. Averages of 2.0 and 3.0 give 2.5.
                                                        this.channelAverageValues[i] = (this.channelAverageValues[i] + constantSpeed.ChannelAverageValues[i]) / 2;
                                                        this.ChannelValues[1, i] = new List<double>();
                                                        foreach (var item in constantSpeed.ChannelValues[i])
                                                        {
                                                            this.ChannelValues[1, i].Add(item);
                                                        }
                                                    }
                                                }
                                                else
                                                {
                                                    this.channelAverageValues = null;
                                                    this.ChannelValues = null;
                                                }
                                            }

                                            // Setting Calibrated also sets PercentComplete to 100,
                                            // and from then on the check above blocks further
                                            // processing.
                                            this.Status = TestStatus.Calibrated;
                                        }
                                        else
                                        {
                                            this.Status = TestStatus.PerformingCalibration;
                                        }
                                    }
                                    else
                                    {
                                        throw new ArgumentNullException("Sample data does not contain heading information.");
                                    }

                                    // The wrapped calibration is cleared whether or not the second
                                    // heading was accepted. After a rejection, its next run is
                                    // again treated as a direction-two attempt.
                                    this.RequiredCalibration.ClearCalibration();
                                }
                                else
                                {
                                    // During direction two, any wrapped status other than
                                    // Calibrated is shown as PerformingCalibration, including
                                    // NotCalibrated after a restart.
                                    this.Status = TestStatus.PerformingCalibration;
                                }
                            }
                        }
                    }
                });
        }

        /// <summary>
        /// Gets the percent complete.
        /// </summary>
        public double PercentComplete
        {
            get
            {
                return this.percentComplete;
            }

            private set
            {
                // The value is clamped to the range 0 to 100, and a notification is raised on
                // every set, without the base class's time throttle.
                if (value < 0)
                {
                    value = 0;
                }

                if (value > 100)
                {
                    value = 100;
                }

                this.percentComplete = value;
                this.RaisePropertyChanged("PercentComplete");
            }
        }

        /// <summary>
        /// Gets the start time.
        /// </summary>
        public double? StartTime
        {
            // This reads through to the wrapped calibration, so it describes the run in progress.
            // StartTimes and EndTimes hold the completed pair.
            get { return this.RequiredCalibration.StartTime; }
        }

        /// <summary>
        /// Gets the end time.
        /// </summary>
        public double? EndTime
        {
            get { return this.RequiredCalibration.EndTime; }
        }

        /// <summary>
        /// Gets or sets the start time of directions.
        /// </summary>
        public Tuple<double?, double?> StartTimes { get; private set; }

        /// <summary>
        /// Gets or sets the end time of directions.
        /// </summary>
        public Tuple<double?, double?> EndTimes { get; private set; }

        /// <summary>
        /// Gets the status.
        /// </summary>
        public TestStatus Status
        {
            get
            {
                return this.status;
            }

            private set
            {
                // The notification and the progress reset (0 for NotCalibrated, 100 for
                // Calibrated) happen only when the status actually changes.
                if (value != this.status)
                {
                    this.status = value;
                    this.RaisePropertyChanged("Status");
                    if (this.status == TestStatus.NotCalibrated)
                    {
                        this.PercentComplete = 0;
                    }
                    else if (this.status == TestStatus.Calibrated)
                    {
                        this.PercentComplete = 100;
                    }
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [bypass calibration].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [bypass calibration]; otherwise, <c>false</c>.
        /// </value>
        internal bool BypassCalibration
        {
            get
            {
                return this.bypassCalibration;
            }

            set
            {
                this.bypassCalibration = value;
                // Forwarding the flag to the wrapped calibration also clears it there, because the
                // base BypassCalibration setter calls ClearCalibration.
                this.RequiredCalibration.BypassCalibration = value;
            }
        }

        /// <summary>
        /// Gets the channel average values for the test. Returns null if result is different from Calibrated.
        /// </summary>
        internal double[] ChannelAverageValues
        {
            get
            {
                // This is null until both directions have completed, and also after a
                // channel-count mismatch has nulled the array.
                return (this.status & TestStatus.Calibrated) == TestStatus.Calibrated ? this.channelAverageValues : null;
            }
        }

        /// <summary>
        /// Gets the channel values.
        /// </summary>
        internal List<double>[,] ChannelValues { get; private set; }

        /// <summary>
        /// Gets or sets a value indicating whether first direction is complete.
        /// </summary>
        internal bool DirectionOneComplete
        {
            get
            {
                return this.directionOneComplete;
            }

            private set
            {
                this.directionOneComplete = value;
                this.RaisePropertyChanged("DirectionOneComplete");
            }
        }

        /// <summary>
        /// Gets or sets the heading for direction one.
        /// </summary>
        internal double? DirectionOneHeading { get; private set; }

        /// <summary>
        /// Gets or sets the start time.
        /// </summary>
        private double? DirectionOneStartTime { get; set; }

        /// <summary>
        /// Gets or sets the end time.
        /// </summary>
        private double? DirectionOneEndTime { get; set; }

        /// <summary>
        /// Gets or sets the required calibration.
        /// </summary>
        private Calibration RequiredCalibration { get; set; }

        /// <summary>
        /// Gets the target speed.
        /// </summary>
        internal double? TargetSpeed
        {
            get
            {
                // Only ConstantSpeedCalibrationBaseSettings carry a target speed; any other
                // settings type yields null.
                var constantTractionSettings = this.RequiredCalibration.Settings as ConstantSpeedCalibrationBaseSettings;
                if (constantTractionSettings != null)
                {
                    return constantTractionSettings.SpeedKmh;
                }

                return null;
            }
        }

        /// <summary>
        /// Resets the speed.
        /// </summary>
        /// <param name="speedKmh">The speed KMH.</param>
        internal void ResetSpeed(double speedKmh)
        {
            // For other settings types this call changes nothing.
            var constantTractionSettings = this.RequiredCalibration.Settings as ConstantSpeedCalibrationBaseSettings;
            if (constantTractionSettings != null)
            {
                constantTractionSettings.SpeedKmh = speedKmh;
            }
        }

        /// <summary>
        /// Clears the calibration.
        /// </summary>
        /// <param name="clearDirectionOneHeading">If <c>true</c> then clear the <see cref="DirectionOneHeading"/> property; otherwise retain the <see cref="DirectionOneHeading"/> property.</param>
        internal void ClearCalibration(bool clearDirectionOneHeading = true)
        {
            // The wait lasts up to one second. If the semaphore is not taken, nothing is reset.
            // This semaphore is separate from the wrapped calibration's own lock.
            if (this.calibrationLock.Wait(1000))
            {
                try
                {
                    // The wrapped clear may raise Status and re-enter the handler before the
                    // fields below are reset. The Status assignment further down then settles the
                    // wrapper at NotCalibrated.
                    this.RequiredCalibration.ClearCalibration();
                    this.DirectionOneComplete = false;
                    if (clearDirectionOneHeading)
                    {
                        this.DirectionOneHeading = null;
                    }

                    this.channelAverageValues = null;
                    this.ChannelValues = null;
                    this.PercentComplete = 0;
                    this.Status = TestStatus.NotCalibrated;
                    // The tuples are reset to hold nulls rather than being set to null, so callers
                    // can read Item1 and Item2 without a null check.
                    this.StartTimes = new Tuple<double?, double?>(null, null);
                    this.EndTimes = new Tuple<double?, double?>(null, null);
                }
                finally
                {
                    this.calibrationLock.Release();
                }
            }
        }

        /// <summary>
        /// Processes the data.
        /// </summary>
        /// <param name="sessionkey">The sessionkey.</param>
        /// <param name="vboxType">Type of the vbox.</param>
        /// <param name="readonlymode">if set to <c>true</c> [readonlymode].</param>
        /// <param name="gpsLatency">The GPS latency.</param>
        /// <param name="data">The data.</param>
        /// <param name="sampleRateHz">The sample rate hz.</param>
        /// <param name="index">The index.</param>
        /// <param name="calibrationData">The calibration data.</param>
        internal void ProcessData(string sessionkey, VBoxType vboxType, bool readonlymode, double gpsLatency, Collection<Sample> data, double sampleRateHz, int index, params object[] calibrationData)
        {
            // Only the wrapped calibration processes the sample. This wrapper's state changes
            // arrive through the PropertyChanged handler set up in the constructor.
            this.RequiredCalibration.ProcessData(sessionkey, vboxType, readonlymode, gpsLatency, data, sampleRateHz, index, calibrationData);
        }
    }
}

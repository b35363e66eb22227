namespace Melmevo.TestConditions
{
    using System;
    using System.Collections.ObjectModel;
    using Newtonsoft.Json;
    using Melmevo.DataSource;
    using Melmevo.FileRoutines;
    using Melmevo.Utilities;

    /// <summary>
    /// Abstract Test Calibration that provides base functionality for Test Calibration.
    /// </summary>
    public abstract partial class Calibration : BasePropertyChanged
    {
        /// <summary>
        /// Holds end time.
        /// </summary>
        private double? endTime;

        /// <summary>
        /// Holds start time.
        /// </summary>
        private double? startTime;

        /// <summary>
        /// Gets Channel postfix.
        /// </summary>
        public abstract string ChannelPostFix { get; }

        /// <summary>
        /// Gets Calibration Settings.
        /// </summary>
        public abstract CalibrationSettings Settings { get; }

        /// <summary>
        /// Gets or sets a value indicating whether to bypass calibration.
        /// </summary>
        public bool BypassCalibration
        {
            get
            {
                return this.bypassCalibration;
            }

            set
            {
                this.bypassCalibration = value;
                // Changing the bypass always clears the current calibration, even when the value
                // does not change.
                this.ClearCalibration();
                this.RaisePropertyChanged("BypassCalibration");
                this.RaisePropertyChanged("Status");

                if (!value)
                {
                    // Clearing has already set NotCalibrated, so this normally causes no further
                    // change.
                    this.Status = TestStatus.NotCalibrated;
                }
            }
        }

        /// <summary>
        /// Gets or sets EndTime value.
        /// </summary>
        public virtual double? EndTime
        {
            get
            {
                return this.endTime;
            }

            protected set
            {
                if (value != this.endTime)
                {
                    this.endTime = value;
                    this.RaisePropertyChanged("EndTime");
                }
            }
        }

        /// <summary>
        /// Gets Percent Complete.
        /// </summary>
        public double PercentComplete
        {
            get
            {
                return this.percentComplete;
            }

            private set
            {
                if (value < 0)
                {
                    value = 0;
                    // Resetting the timestamp makes the clamped value be raised immediately,
                    // bypassing the throttle.
                    this.OldTimeSpan = 0;
                }

                if (value > 100)
                {
                    value = 100;
                    this.OldTimeSpan = 0;
                }

                this.percentComplete = value;

                // Only raise property changed if the timespan test shows at least {this.PercentCompleteUpdateDelay} since last call.
                if (TimeSpan.FromTicks(DateTime.Now.Ticks - this.OldTimeSpan) > this.PercentCompleteUpdateDelay)
                {
                    this.RaisePropertyChanged("PercentComplete");
                    this.OldTimeSpan = DateTime.Now.Ticks;
                }
            }
        }

        /// <summary>
        /// Gets or sets start time.
        /// </summary>
        public virtual double? StartTime
        {
            get
            {
                return this.startTime;
            }

            protected set
            {
                if (value != this.startTime)
                {
                    this.startTime = value;
                    this.RaisePropertyChanged("StartTime");
                }
            }
        }

        /// <summary>
        /// Gets the start times for both directions.
        /// </summary>
        /// <value>
        /// The start times.
        /// </value>
        public virtual Tuple<double, double>[] StartTimes { get; protected internal set; }

        /// <summary>
        /// Gets the end times for both directions.
        /// </summary>
        /// <value>
        /// The end times.
        /// </value>
        public virtual Tuple<double, double>[] EndTimes { get; protected internal set; }

        /// <summary>
        /// Gets or sets the calibration status.
        /// </summary>
        public TestStatus Status
        {
            get
            {
                // While bypassed, the reported status is always Calibrated, but the stored field
                // is left unchanged.
                return this.BypassCalibration ? TestStatus.Calibrated : this.status;
            }

            internal set
            {
                if (value != this.status)
                {
                    this.status = value;
                    this.RaisePropertyChanged("Status");

                    if (this.status == TestStatus.NotCalibrated)
                    {
                        // The throttle is reset so that a 0 or 100 change of state is always
                        // announced.
                        this.OldTimeSpan = 0;
                        this.PercentComplete = 0;
                    }
                    else if (this.status == TestStatus.Calibrated)
                    {
                        this.OldTimeSpan = 0;
                        this.PercentComplete = 100;
                    }
                }
            }
        }

        /// <summary>
        /// Gets the heading.
        /// </summary>
        internal double? Heading { get; private set; }

        /// <summary>
        /// Gets or sets a value indicating whether [legacy mode].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [legacy mode];  otherwise, <c>false</c>.
        /// </value>
        protected internal bool LegacyMode
        {
            get
            {
                return this.legacyMode;
            }

            set
            {
                this.legacyMode = value;
            }
        }

        /// <summary>
        /// Gets the delay before sending out property changed information for Percent Complete.
        /// </summary>
        protected internal virtual TimeSpan PercentCompleteUpdateDelay
        {
            get
            {
                return TimeSpan.FromSeconds(0.1);
            }
        }

        /// <summary>
        /// Gets or sets the old time span between recalculations.
        /// </summary>
        private long OldTimeSpan { get; set; }

        /// <summary>
        /// Clears the calibration.
        /// </summary>
        public virtual void ClearCalibration()
        {
            this.Status = TestStatus.NotCalibrated;
        }

        /// <summary>
        /// Process data.
        /// </summary>
        /// <param name="sessionkey">Session Key.</param>
        /// <param name="vboxType">Type of VBox.</param>
        /// <param name="readonlymode">Read Only Mode.</param>
        /// <param name="gpsLatency">GpsLatency value.</param>
        /// <param name="data">Sample data.</param>
        /// <param name="sampleRateHz">Sample rate in Hz.</param>
        /// <param name="index">Index value.</param>
        /// <param name="calibrationData">Calibration Data.</param>
        /// <exception cref="ArgumentException">TestCalibration.ProcessData - if data is null.</exception>
        /// <exception cref="ArgumentException">TestCalibration.ProcessData - if data.StandardChannels is null.</exception>
        /// <exception cref="ArgumentOutOfRangeException">TestCalibration.ProcessData - index is outside of valid range.</exception>
        public virtual void ProcessData(string sessionkey, VBoxType vboxType, bool readonlymode, double gpsLatency, Collection<Sample> data, double sampleRateHz, int index, params object[] calibrationData)
        {
            this.CheckChannelsAreValid(calibrationData);
            if (!readonlymode && !this.BypassCalibration)
            {
                // Once Calibrated, no further samples are passed in until the calibration is
                // cleared. Heading and calibrated data are still updated below.
                if (!((this.status & TestStatus.Calibrated) == TestStatus.Calibrated))
                {
                    if (data != null)
                    {
                        if (index < data.Count)
                        {
                            if (data[index].StandardChannels != null)
                            {
                                this.Status = this.PerformCalibration(sessionkey, data[index], calibrationData);
                            }
                            else
                            {
                                throw new ArgumentException("TestCalibration.ProcessData - data.StandardChannels cannot be null");
                            }
                        }
                        else
                        {
                            throw new ArgumentOutOfRangeException("TestCalibration.ProcessData - index is outside of valid range");
                        }
                    }
                    else
                    {
                        throw new ArgumentException("TestCalibration.ProcessData - data cannot be null");
                    }
                }
            }

            // This runs even in read-only or bypass mode, where data and index were not checked. A
            // null data or an out-of-range index fails here instead of with the messages above.
            var headingChannel = data[index].StandardChannels.Channels.Find(c => c.StandardChannel == VBoxChannel.Heading);
            if (headingChannel == null)
            {
                this.Heading = null;
            }
            else
            {
                this.Heading = headingChannel.Value;
            }

            this.GetCalibratedData(data[index], calibrationData);
        }

        /// <summary>
        /// Checks that the calibration channels are valid.
        /// </summary>
        /// <param name="channels">Channels.</param>
        protected abstract void CheckChannelsAreValid(params object[] channels);

        /// <summary>
        /// Set Percent Complete.
        /// </summary>
        /// <param name="percentComplete">Percent Complete.</param>
        protected void SetPercentComplete(double percentComplete)
        {
            this.PercentComplete = percentComplete;
        }

        /// <summary>
        /// This field indicates whether legacy mode is on.
        /// </summary>
        protected bool legacyMode = false;

        /// <summary>
        /// Gets calibrated Data.
        /// </summary>
        /// <param name="sample">Sample data.</param>
        /// <param name="data">Params.</param>
        protected abstract void GetCalibratedData(Sample sample, params object[] data);

        /// <summary>
        /// Performs the calibration on a single sample.
        /// </summary>
        /// <param name="sessionkey">Session Key.</param>
        /// <param name="sample">Standard Sample data.</param>
        /// <param name="data">Params.</param>
        /// <returns>Calibration status.</returns>
        protected abstract TestStatus PerformCalibration(string sessionkey, Sample sample, params object[] data);

        /// <summary>
        /// Holds percent complete.
        /// </summary>
        protected double percentComplete = 0;

        /// <summary>
        /// Status readout to return what state of calibrate the class is in.
        /// </summary>
        protected TestStatus status = TestStatus.NotCalibrated;

        /// <summary>
        /// This field holds whether calibration is bypassed.
        /// </summary>
        private bool bypassCalibration = false;
    }
}

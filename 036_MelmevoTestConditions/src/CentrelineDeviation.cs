using Melmevo.Core;
using Melmevo.DataSource;
using Melmevo.FileRoutines;
using Melmevo.FileRoutines.MelmevoDataFile;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Melmevo.TestConditions
{
    /// <summary>
    /// Speed class that handles calculations of the centreline.
    /// </summary>
    public partial class CentrelineDeviation
    {
        private TestStatus status;

        /// <summary>
        /// Initializes a new instance of the <see cref="CentrelineDeviation" /> class.
        /// </summary>
        /// <param name="centrelineDeviationSettings">The centreline deviation settings.</param>
        /// <exception cref="ArgumentNullException">
        /// <paramref name="centrelineDeviationSettings"/> cannot be null.
        /// </exception>
        internal CentrelineDeviation(ICentrelineDeviationSettings centrelineDeviationSettings)
        {
            if (centrelineDeviationSettings == null)
            {
                throw new ArgumentNullException("centrelineDeviationSettings");
            }

            this.ChannelName = MelmevoDataFile.CentrelineDeviationChannelDefaultName;
            this.AddValueToSample = false;
            this.Data = new List<Tuple<double, double, double>>();

            this.Initialize(centrelineDeviationSettings.FullPeriodDurationSeconds, centrelineDeviationSettings.StdDevThresholdWarning, centrelineDeviationSettings.FullPeriodStdDevMax);

            // Any settings change re-runs Initialize, which also resets the deviation and
            // recomputes the centre line from the data held.
            centrelineDeviationSettings.PropertyChanged += (s, e) =>
            {
                this.Initialize(((ICentrelineDeviationSettings)s).FullPeriodDurationSeconds, ((ICentrelineDeviationSettings)s).StdDevThresholdWarning, ((ICentrelineDeviationSettings)s).FullPeriodStdDevMax);
            };
        }

        /// <summary>
        /// Gets or sets a value indicating whether add the centreline deviation value to the sample.
        /// </summary>
        /// <value>
        /// <c>true</c> if the centreline deviation value will be added to the sample; otherwise, <c>false</c>.
        /// </value>
        public bool AddValueToSample
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the name of the channel for the centreline deviation data.
        /// </summary>
        /// <value>
        /// The name of the channel for the data.
        /// </value>
        public string ChannelName
        {
            get;
            set;
        }

        /// <summary>
        /// Gets the deviation.
        /// </summary>
        /// <value>
        /// The deviation.
        /// </value>
        internal double Deviation
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the old deviation.
        /// </summary>
        /// <value>
        /// The old deviation.
        /// </value>
        internal double OldDeviation
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the status.
        /// </summary>
        /// <value>
        /// The status.
        /// </value>
        internal TestStatus Status
        {
            get
            {                
                return this.status;
            }

            private set
            {
                if (this.status != value)
                {
                    this.status = value;
                }
            }
        }

        /// <summary>
        /// Gets the validation error.
        /// </summary>
        /// <value>
        /// The validation error.
        /// </value>
        internal ValidationResult? ValidationError
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets or sets the centre line.
        /// </summary>
        /// <value>
        /// The centre line.
        /// </value>
        private double CentreLine
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the internal data.
        /// </summary>
        /// <value>
        /// The data.
        /// </value>
        private List<Tuple<double, double, double>> Data
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the full period duration.
        /// </summary>
        /// <value>
        /// The full period duration.
        /// </value>
        private double FullPeriodDuration
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the full period standard deviation.
        /// </summary>
        /// <value>
        /// The full period standard deviation.
        /// </value>
        private double FullPeriodStdDev
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the full period standard deviation maximum.
        /// </summary>
        /// <value>
        /// The full period standard deviation maximum.
        /// </value>
        private double FullPeriodStdDevMax
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the sample rate.
        /// </summary>
        /// <value>
        /// The sample rate.
        /// </value>
        private double SampleRate
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the standard deviation threshold warning.
        /// </summary>
        /// <value>
        /// The standard deviation threshold warning.
        /// </value>
        private double StdDevThresholdWarning
        {
            get;
            set;
        }

        /// <summary>
        /// Used to check if this class has just been reset.
        /// </summary>
        internal bool IsReset { get; set;}

        /// <summary>
        /// Used to determine if the internal data should be cleared (e.g. if a reset is caused after sample iteration restarted).
        /// </summary>
        /// <value>
        /// <c>true</c> if [was reset by vbox RT]; otherwise, <c>false</c>.
        /// </value>
        internal bool ResetFromPreviousSample { get; set; }

        /// <summary>
        /// Sets the centreline heading.
        /// <para>If set it will disable new calculations of the centreline.</para>
        /// </summary>
        /// <param name="headingDegrees">The heading degrees.</param>
        public void SetCentrelineHeading(double headingDegrees)
        {
            this.Reset(false);
            this.Status = TestStatus.None;
            this.CentreLine = CentrelineDeviation.CorrectHeading(headingDegrees, 0, 360);
        }

        /// <summary>
        /// Adds the data for speed to the sample for current index.
        /// </summary>
        /// <param name="data">The data sample.</param>
        internal void AddToSample(Sample data)
        {
            MelmevoChannel channel = data.CanChannels.Channels.Find(c => c.Name == this.ChannelName);

            if (channel == null)
            {
                data.CanChannels.Channels.Add(new MelmevoChannel(this.ChannelName, this.Deviation, "metres"));
            }
            else
            {
                channel.Value = this.Deviation;
            }
        }

        /// <summary>
        /// Removes the last data item if available.
        /// </summary>
        internal void RemoveLastData()
        {
            if (this.Data == null || this.Data.Count == 0)
            {
                return;
            }

            this.Data.RemoveAt(this.Data.Count - 1);
        }

        /// <summary>
        /// Calculates the centre line and deviation as according to mathematical equations.
        /// </summary>
        /// <param name="speedKilometresPerHour">The speed kilometres per hour.</param>
        /// <param name="heading">The heading.</param>
        /// <param name="distanceMetres">The distance in metres.</param>
        /// <param name="sampleRate">The sample rate.</param>
        internal void CalculateCentreLineAndDeviation(double speedKilometresPerHour, double heading, double distanceMetres, double sampleRate)
        {
            this.IsReset = false;
            this.SampleRate = sampleRate;

            // Speed in accordance to speed unit
            this.Data.Add(new Tuple<double, double, double>(speedKilometresPerHour / 3.6, heading, distanceMetres));

            // Only one entry is dropped per call, so the window shrinks by one sample at most even
            // if FullPeriodDuration was lowered.
            if (sampleRate > 0)
            {
                if (this.Data.Count > (this.FullPeriodDuration * sampleRate))
                {
                    this.Data.RemoveAt(0);
                }
            }

            // Deviation integrates only while the centre line is usable; any other status forces
            // both values to 0.
            if (this.Status == TestStatus.None || this.Status == TestStatus.CentrelineDeviationThresholdExceeded)
            {
                // delta sinus Theta
                double deltaSinus = (this.CentreLine - this.Data[this.Data.Count - 1].Item2) * Math.PI / 180;
                // Lateral step per sample is the distance travelled times the sine of the heading
                // error; for example, 20 m/s at 100 Hz with 1° error is 0.2 × sin 1° ≈ 0.0035 m.
                deltaSinus = (this.Data[this.Data.Count - 1].Item1 / this.SampleRate) * Math.Sin(deltaSinus);

                double substraction = this.CentreLine > this.Data[this.Data.Count - 1].Item2 ? this.CentreLine - this.Data[this.Data.Count - 1].Item2 : this.Data[this.Data.Count - 1].Item2 - this.CentreLine;

                // When the heading difference lies between 90° and 270° the car points backwards
                // relative to the centre line, so the sign of the step is flipped.
                if (!(substraction < 90) && !(substraction > 270))
                {
                    deltaSinus *= -1;
                }

                this.OldDeviation = this.Deviation;

                this.Deviation += deltaSinus;
            }
            else
            {
                this.Deviation = 0;
                this.OldDeviation = 0;
            }
        }

        /// <summary>
        /// Resets the speed class to the state there was before it was started.
        /// </summary>
        /// <param name="resetFromPreviousSample">If true then was reset by VBox RT.</param>
        internal void Reset(bool resetFromPreviousSample)
        {
            this.OldDeviation = 0;
            this.Deviation = 0;
            this.ValidationError = null;
            // A reset recomputes the centre line from the data held; Data itself is not cleared
            // here.
            this.Status = this.CalculateCentreLine();
            this.IsReset = true;
            this.ResetFromPreviousSample = resetFromPreviousSample;
        }

        /// <summary>
        /// Corrects the Heading value to be within "minimum and maximum" values.
        /// </summary>
        /// <param name="headingTocorrect">The heading to correct.</param>
        /// <param name="minimum">The minimum heading.</param>
        /// <param name="maximum">The maximum heading.</param>
        /// <returns>The corrected heading.</returns>
        private static double CorrectHeading(double headingTocorrect, int minimum, int maximum)
        {
            // Callers pass a negative minimum (-180), so the lower bound tested is -minimum; with
            // 0 the lower bound is 0.
            while (headingTocorrect < -minimum)
            {
                headingTocorrect += 360;
            }

            while (headingTocorrect > maximum)
            {
                headingTocorrect -= 360;
            }

            return headingTocorrect;
        }

        /// <summary>
        /// Automatically calculates the centre line.
        /// </summary>
        /// <returns>The test status.</returns>
        private TestStatus CalculateCentreLine()
        {
            this.CentreLine = 0;

            // A centre line is computed only once a full period of samples has been collected;
            // until then the status reports that it is waiting and the centre line stays 0.
            var statusAvg = !(this.SampleRate > 0 &&
                this.Data.Count >= this.FullPeriodDuration * this.SampleRate) ? TestStatus.CentrelineDeviationWaitingForValidationData : TestStatus.None;
            
            if (statusAvg == TestStatus.None)
            {
                double avg = this.GetHeadingAvg(this.FullPeriodDuration);
                double stdDev = this.GetHeadingStdDev(this.FullPeriodDuration, avg);

                if (stdDev > this.StdDevThresholdWarning)
                {
                    statusAvg = TestStatus.CentrelineDeviationThresholdExceeded;
                }

                // Both tests are applied independently, so a spread above the warning level but
                // below the maximum still sets the centre line while reporting the warning.
                if (stdDev < this.FullPeriodStdDevMax)
                {
                    this.CentreLine = avg;
                }
                else
                {
                    statusAvg = TestStatus.CentrelineDeviationOutsideTolerance;
                    ValidationError = new ValidationResult(0, 0, 0, statusAvg.LocalisedString(false));
                }

                return statusAvg;
            }
            else
            {
                ValidationError = new ValidationResult(0, 0, 0, statusAvg.LocalisedString(false));
                return statusAvg;
            }
        }

        /// <summary>
        /// Gets the heading average according to given duration.
        /// </summary>
        /// <param name="duration">The duration in seconds.</param>
        /// <returns>The heading average.</returns>
        private double GetHeadingAvg(double duration)
        {
            double deltaHead = 0.0;
            double integralHead = 0.0;

            int index = (int)(duration * this.SampleRate);
            int start = this.Data.Count - index;

            for (int i = this.Data.Count - 1; i >= start; i--)
            {
                // Headings are taken relative to the newest sample in the window and wrapped to
                // ±180°, so that a crossing of north does not distort the average.
                deltaHead = this.Data[i].Item2 - this.Data[this.Data.Count - 1].Item2;

                deltaHead = CorrectHeading(deltaHead, -180, 180);

                // Each heading offset is weighted by the distance covered in that sample; dividing
                // by the total distance gives a distance-weighted mean.
                integralHead += deltaHead * this.Data[i].Item1 / this.SampleRate;
            }

            double tempAvg = this.Data[this.Data.Count - 1].Item3 - this.Data[start].Item3;

            // A zero distance span, as when the car is stationary, yields an average of 0.
            double headAverage = tempAvg == 0 ? 0.0 : this.Data[this.Data.Count - 1].Item2 + (integralHead / tempAvg);

            return CorrectHeading(headAverage, 0, 360);
        }

        /// <summary>
        /// Gets the heading standard deviation according to given duration and heading average.
        /// </summary>
        /// <param name="duration">The duration seconds.</param>
        /// <param name="average">The average.</param>
        /// <returns>The heading standard deviation.</returns>
        private double GetHeadingStdDev(double duration, double average)
        {
            double deltaHead = 0.0;
            double squareHead = 0.0;
            double stdDev = 0.0;

            int index = (int)(duration * this.SampleRate);

            if (index != 0)
            {
                for (int i = this.Data.Count - 1; i >= this.Data.Count - index; i--)
                {
                    deltaHead = this.Data[i].Item2 - average;

                    deltaHead = CorrectHeading(deltaHead, -180, 180);

                    squareHead += deltaHead * deltaHead;
                }

                // Population standard deviation over the window; index 0 returns 0.
                stdDev = Math.Sqrt((squareHead) / index);
            }

            return stdDev;
        }

        /// <summary>
        /// Initializes the specified full period duration seconds.
        /// </summary>
        /// <param name="fullPeriodDurationSeconds">The full period duration seconds.</param>
        /// <param name="stdDevThresholdWarning">The standard deviation threshold warning.</param>
        /// <param name="fullPeriodStdDevMax">The full period standard deviation maximum.</param>
        private void Initialize(double fullPeriodDurationSeconds, double stdDevThresholdWarning, double fullPeriodStdDevMax)
        {
            this.FullPeriodDuration = fullPeriodDurationSeconds;
            this.StdDevThresholdWarning = stdDevThresholdWarning;
            this.FullPeriodStdDevMax = fullPeriodStdDevMax;
            this.Reset(false);
        }

        internal void AddToSample(List<(int sampleNo, VbbFile.GroupRecord groupRecord, List<(int subSampleNo, List<VbbFile.GroupRecord> groupRecords)>)> sampleRecords, int currentIndex, VbbFile.ChannelGroupDefinition gpsGroup, VbbFile.ChannelDefinition centrelineDeviationChannel, int offset = 0)
        {
            gpsGroup.SetAdditionalChannelValue(centrelineDeviationChannel, this.Deviation, offset);
            var index = gpsGroup.AdditionalChannels.IndexOf(gpsGroup.AdditionalChannels.First(ac => ac.Channel.Equals(centrelineDeviationChannel)));
            // The value is written both to the group's additional channel and to the record at
            // currentIndex + offset, so the two stay in step.
            sampleRecords[currentIndex + offset].groupRecord.AdditionalData[index] = this.Deviation;
        }

    }
}

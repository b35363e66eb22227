using Melmevo.Core;
using Melmevo.DataSource;
using Melmevo.FileRoutines;
using Melmevo.FileRoutines.MelmevoDataFile;
using Melmevo.Utilities;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;

namespace Melmevo.TestConditions
{
    /// <summary>
    /// Descendant of MelmevoChannel, but with The somple mean vaue and the 
    /// Standard Deviation added to it so that it can be used for evaluating
    /// Track Tests and AutoMate Tests
    /// </summary>
    [DebuggerDisplay("{!string.IsNullOrEmpty(Name) ? Name : StandardChannel != DataSource.VBoxChannel.None ? StandardChannel.ToString() : StandardChannel2.ToString() }")]
    [DebuggerDisplay("{!string.IsNullOrEmpty(Name) ? Name : StandardChannel != DataSource.VBoxChannel.None ? StandardChannel.ToString() : StandardChannel2.ToString() }")]
    public partial class MelmevoChannelResult : MelmevoChannel, ICloneable, INotifyPropertyChanged
    {
        private double averageAverageBetweenLinesAllTests;
        private double averageEndValueAllTests;
        private double averageMaximumBetweenLinesAllTests;
        private double averageMinimumBetweenLinesAllTests;
        private double averageStandardDeviationAllTests;
        private double averageStartValueAllTests;
        private double columnAverage;
        private double maximumAverageBetweenLinesAllTests;
        private double maximumBetweenLines;
        private double maximumEndValueAllTests;
        private double maximumFromStartOfTest;
        private double maximumFromStartOfTestUtcTime;
        private double maximumMaximumBetweenLinesAllTests;
        private double maximumMinimumBetweenLinesAllTests;
        private double maximumStandardDeviationAllTests;
        private double maximumStartValueAllTests;
        private double minimumAverageBetweenLinesAllTests;
        private double minimumBetweenLines;
        private double minimumEndValueAllTests;
        private double minimumFromStartOfTest;
        private double minimumFromStartOfTestUtcTime;
        private double minimumMaximumBetweenLinesAllTests;
        private double minimumMinimumBetweenLinesAllTests;
        private double minimumStandardDeviationAllTests;
        private double minimumStartValueAllTests;
        private double standardDeviation;
        private double standardDeviationEndValueAllTests;
        private double standardDeviationFromStartOfTest;
        private double standardDeviationOfAverageBetweenLinesAllTests;
        private double standardDeviationOfMaximumBetweenLinesAllTests;
        private double standardDeviationOfMinimumBetweenLinesAllTests;
        private double standardDeviationOfStandardDeviationAllTests;
        private double standardDeviationStartValueAllTests;
        private double total;

        #region inherited properties

        /// <summary>
        /// When set, CheckForMinimumSpeed and the vbb Update overloads use this definition. The
        /// Sample overloads look channels up without it.
        /// </summary>
        public VbbFile.ChannelDefinition VbbChannel { get; set; } = null;
        #endregion inherited properties

        #region Constructors

        public MelmevoChannelResult(string name, double value, bool interpolateValues)
            : base(name, value)
        {
            OnCreate(interpolateValues);
        }

        public MelmevoChannelResult(string name, double value, VBoxChannel vboxChannel, bool interpolateValues)
                : base(name, value, vboxChannel)
        {
            OnCreate(interpolateValues);
        }

        public MelmevoChannelResult(string name, double value, VBoxChannel2 vboxChannel2, bool interpolateValues)
                        : base(name, value, vboxChannel2)
        {
            OnCreate(interpolateValues);
        }

        public MelmevoChannelResult(string name, double value, string units, bool interpolateValues)
                                    : base(name, value, units)
        {
            OnCreate(interpolateValues);
        }

        public MelmevoChannelResult(string name, VBoxChannel vboxChannel, double value, string units, bool interpolateValues)
                                            : base(name, value, vboxChannel, units)
        {
            OnCreate(interpolateValues);
        }

        public MelmevoChannelResult(string name, VBoxChannel2 vboxChannel2, double value, string units, bool interpolateValues)
                                                    : base(name, value, vboxChannel2, units)
        {
            OnCreate(interpolateValues);
        }

        /// <summary>
        /// Adds VBbFile.VbbChannel to the constructors
        /// </summary>
        public MelmevoChannelResult(string name, double value, VbbFile.ChannelDefinition vbbChannel, bool interpolateValues)
            : base(name, value)
        {
            OnCreate(interpolateValues);
            // OnCreate runs before VbbChannel is set, which is fine because it reads nothing that
            // depends on it.
            this.VbbChannel = vbbChannel;
        }

        private void OnCreate(bool interpolateValues)
        {
            // Sets the min/max sentinels and the NaN markers that Update relies on.
            ResetAll();

            AverageEndValueAllTests = 0;
            this.StandardDeviationEndValueAllTests = 0;
            this.maximumEndValueAllTests = 0;
            this.minimumEndValueAllTests = 0;
            this.averageStartValueAllTests = 0;
            this.maximumStartValueAllTests = 0;
            this.minimumStartValueAllTests = 0;
            this.standardDeviationStartValueAllTests = 0;
            // Fixed at construction, because the setter is private.
            InterpolateValues = interpolateValues;
        }
        #endregion

        #region Properties
        /// <summary>
        /// Gets or sets the average of Averages for all tests.
        /// </summary>
        public double AverageAverageBetweenLinesAllTests
        {
            get { return averageAverageBetweenLinesAllTests; }
            set
            {
                averageAverageBetweenLinesAllTests = value;
                // Only the all-tests properties raise PropertyChanged. The per-test accumulators
                // change on every sample without any notification.
                OnNotify("AverageAverageBetweenLinesAllTests");
            }
        }

        /// <summary>
        /// Gets the average value of the channel between the current test lines.
        /// </summary>
        public double AverageBetweenLines { get { return LineTotalCount == 0 ? 0 : LineTotal / LineTotalCount; } }

        /// <summary>
        /// Gets or sets the average of end values for all tests.
        /// </summary>
        public double AverageEndValueAllTests
        {
            get { return averageEndValueAllTests; }
            internal set
            {
                averageEndValueAllTests = value;
                OnNotify("AverageEndValueAllTests");
            }
        }
        
        /// <summary>
        /// Gets the average value of channel values.
        /// </summary>
        public double AverageFromStartOfTest { get { return TotalCount == 0 ? 0 : Total / TotalCount; } }

        /// <summary>
        /// Gets or sets the average of the Max between lines values for all tests.
        /// </summary>
        public double AverageMaximumBetweenLinesAllTests
        {
            get { return averageMaximumBetweenLinesAllTests; }
            set
            {
                averageMaximumBetweenLinesAllTests = value;
                OnNotify("AverageMaximumBetweenLinesAllTests");
            }
        }

        /// <summary>
        /// Gets or sets the average of the Min between lines values for all tests.
        /// </summary>
        public double AverageMinimumBetweenLinesAllTests
        {
            get { return averageMinimumBetweenLinesAllTests; }
            set
            {
                averageMinimumBetweenLinesAllTests = value;
                OnNotify("AverageMinimumBetweenLinesAllTests");
            }
        }

        /// <summary>
        /// Gets or sets the average of the Average of Standard deviations for all tests between lines.
        /// </summary>
        public double AverageStandardDeviationAllTests
        {
            get { return averageStandardDeviationAllTests; }
            set
            {
                averageStandardDeviationAllTests = value;
                OnNotify("AverageStandardDeviationAllTests");
            }
        }

        /// <summary>
        /// Gets or sets the average of Start values for all tests.
        /// </summary>
        public double AverageStartValueAllTests
        {
            get { return averageStartValueAllTests; }
            set
            {
                averageStartValueAllTests = value;
                OnNotify("AverageStartValueAllTests");
            }
        }

        /// <summary>
        /// Gets the average value of the channel for the column area.
        /// </summary>
        public double ColumnAverage
        {
            get { return columnAverage; }
            internal set { columnAverage = value; }
        }

        /// <summary>
        /// Gets the difference between this lines average value and the previous lines average value.
        /// </summary>
        public double DeltaBetweenLines { get; internal set; }

        /// <summary>
        /// The last value recorded at a line, used as the base for DeltaBetweenLines.
        /// </summary>
        internal double LastLineValue { get; set; }

        internal double LineTotal { get; set; }

        internal int LineTotalCount { get; set; }

        /// <summary>
        /// Gets or sets the maximum average between all lines.
        /// </summary>
        public double MaximumAverageBetweenLinesAllTests
        {
            get { return maximumAverageBetweenLinesAllTests; }
            set
            {
                maximumAverageBetweenLinesAllTests = value;
                OnNotify("MaximumAverageBetweenLinesAllTests");
            }
        }

        /// <summary>
        /// Gets the maximum value between the test lines for this channel.
        /// </summary>
        public double MaximumBetweenLines
        {
            get { return maximumBetweenLines; }
            internal set { maximumBetweenLines = value; }
        }

        /// <summary>
        /// Gets or sets the MaximumEndValue over all Tests for this channel.
        /// </summary>
        public double MaximumEndValueAllTests
        {
            get { return maximumEndValueAllTests; }
            internal set
            {
                maximumEndValueAllTests = value;
                OnNotify("MaximumEndValueAllTests");
            }
        }

        /// <summary>
        /// Gets the maximum value of the channel.
        /// </summary>
        public double MaximumFromStartOfTest
        {
            get { return maximumFromStartOfTest; }
            internal set { maximumFromStartOfTest = value; }
        }

        /// <summary>
        /// Gets the UTC time at which the maximum value of the channel occurred.
        /// </summary>
        public double MaximumFromStartOfTestUtcTime
        {
            get { return maximumFromStartOfTestUtcTime; }
            internal set { maximumFromStartOfTestUtcTime = value; }
        }

        /// <summary>
        /// Gets or sets the maximum of Max between lines values for all tests.
        /// </summary>
        public double MaximumMaximumBetweenLinesAllTests
        {
            get { return maximumMaximumBetweenLinesAllTests; }
            set
            {
                maximumMaximumBetweenLinesAllTests = value;
                OnNotify("MaximumMaximumBetweenLinesAllTests");
            }
        }

        /// <summary>
        /// Gets or sets the maximum of Min between lines values for all tests.
        /// </summary>
        public double MaximumMinimumBetweenLinesAllTests
        {
            get { return maximumMinimumBetweenLinesAllTests; }
            set
            {
                maximumMinimumBetweenLinesAllTests = value;
                OnNotify("MaximumMinimumBetweenLinesAllTests");
            }
        }

        /// <summary>
        /// Gets or sets the maximum of the maximums of the Standard deviations between lines for all tests.
        /// </summary>
        public double MaximumStandardDeviationAllTests
        {
            get { return maximumStandardDeviationAllTests; }
            set
            {
                maximumStandardDeviationAllTests = value;
                OnNotify("MaximumStandardDeviationAllTests");
            }
        }

        /// <summary>
        /// Gets or sets the maximum Start value over all Tests.
        /// </summary>
        public double MaximumStartValueAllTests
        {
            get { return maximumStartValueAllTests; }
            set
            {
                maximumStartValueAllTests = value;
                OnNotify("MaximumStartValueAllTests");
            }
        }

        /// <summary>
        /// Gets or sets the minimum average between all lines.
        /// </summary>
        public double MinimumAverageBetweenLinesAllTests
        {
            get { return minimumAverageBetweenLinesAllTests; }
            set
            {
                minimumAverageBetweenLinesAllTests = value;
                OnNotify("MinimumAverageBetweenLinesAllTests");
            }
        }

        /// <summary>
        /// Gets the minimum value between the test lines for this channel.
        /// </summary>
        public double MinimumBetweenLines
        {
            get { return minimumBetweenLines; }
            internal set { minimumBetweenLines = value; }
        }

        /// <summary>
        /// Gets or sets the minimum end value over all Tests for this channel.
        /// </summary>
        public double MinimumEndValueAllTests
        {
            get { return minimumEndValueAllTests; }
            internal set
            {
                minimumEndValueAllTests = value;
                OnNotify("MinimumEndValueAllTests");
            }
        }

        /// <summary>
        /// Gets the minimum value of the channel.
        /// </summary>
        public double MinimumFromStartOfTest
        {
            get { return minimumFromStartOfTest; }

            internal set
            {
                minimumFromStartOfTest = value;
            }
        }

        /// <summary>
        /// Gets the UTC time at which the minimum value of the channel occurred.
        /// </summary>
        public double MinimumFromStartOfTestUtcTime
        {
            get { return minimumFromStartOfTestUtcTime; }

            internal set
            {
                minimumFromStartOfTestUtcTime = value;
            }
        }

        /// <summary>
        /// Gets or sets the minimum of the maximums of the Max between lines values for all tests.
        /// </summary>
        public double MinimumMaximumBetweenLinesAllTests
        {
            get { return minimumMaximumBetweenLinesAllTests; }
            set
            {
                minimumMaximumBetweenLinesAllTests = value;
                OnNotify("MinimumMaximumBetweenLinesAllTests");
            }
        }

        /// <summary>
        /// Gets or sets the minimum of the minimums of the Min between lines
        /// values for all tests.
        /// </summary>
        public double MinimumMinimumBetweenLinesAllTests
        {
            get { return minimumMinimumBetweenLinesAllTests; }
            set
            {
                minimumMinimumBetweenLinesAllTests = value;
                OnNotify("MinimumMinimumBetweenLinesAllTests");
            }
        }

        /// <summary>
        /// Gets or sets the minimum of the minimums of the Standard deviations between lines for all tests.
        /// </summary>
        public double MinimumStandardDeviationAllTests
        {
            get { return minimumStandardDeviationAllTests; }
            set
            {
                minimumStandardDeviationAllTests = value;
                OnNotify("MinimumStandardDeviationAllTests");
            }
        }

        /// <summary>
        /// Gets or sets the minimum Start value over all Tests.
        /// </summary>
        public double MinimumStartValueAllTests
        {
            get { return minimumStartValueAllTests; }
            set
            {
                minimumStartValueAllTests = value;
                OnNotify("MinimumStartValueAllTests");
            }
        }

        /// <summary>
        /// The value before the most recently accepted sample.
        /// </summary>
        private double OldValue { get; set; }

        /// <summary>
        /// Gets the standatd deviation of the channel for the column area.
        /// </summary>
        public double StandardDeviation
        {
            get { return standardDeviation; }
            internal set { standardDeviation = value; }
        }

        /// <summary>
        /// Gets or sets the standard deviation values from start of test.
        /// </summary>
        public double StandardDeviationFromStartOfTest
        {
            get { return standardDeviationFromStartOfTest; }
            set { standardDeviationFromStartOfTest = value; }
        }

        /// <summary>
        /// Gets or sets the standard deviation for all end values for all tests.
        /// </summary>
        public double StandardDeviationEndValueAllTests
        {
            get { return standardDeviationEndValueAllTests; }
            internal set
            {
                standardDeviationEndValueAllTests = value;
                OnNotify("StandardDeviationEndValueAllTests");
            }
        }

        /// <summary>
        /// Gets or sets the standard deviation of the Averages for all tests between lines.
        /// </summary>
        public double StandardDeviationOfAverageBetweenLinesAllTests
        {
            get { return standardDeviationOfAverageBetweenLinesAllTests; }
            set
            {
                standardDeviationOfAverageBetweenLinesAllTests = value;
                OnNotify("StandardDeviationOfAverageBetweenLinesAllTests");
            }
        }

        /// <summary>
        /// Gets or sets the standard deviation of the Max between lines for all tests.
        /// </summary>
        public double StandardDeviationOfMaximumBetweenLinesAllTests
        {
            get { return standardDeviationOfMaximumBetweenLinesAllTests; }
            set
            {
                standardDeviationOfMaximumBetweenLinesAllTests = value;
                OnNotify("StandardDeviationOfMaximumBetweenLinesAllTests");
            }
        }

        /// <summary>
        /// Gets or sets the standard deviation of the Min between lines for all tests.
        /// </summary>
        public double StandardDeviationOfMinimumBetweenLinesAllTests
        {
            get { return standardDeviationOfMinimumBetweenLinesAllTests; }
            set
            {
                standardDeviationOfMinimumBetweenLinesAllTests = value;
                OnNotify("StandardDeviationOfMinimumBetweenLinesAllTests");
            }
        }

        /// <summary>
        /// Gets or sets the standard deviation of the standard deviations for all tests between lines.
        /// </summary>
        public double StandardDeviationOfStandardDeviationAllTests
        {
            get { return standardDeviationOfStandardDeviationAllTests; }
            set
            {
                standardDeviationOfStandardDeviationAllTests = value;
                OnNotify("StandardDeviationOfStandardDeviationAllTests");
            }
        }

        /// <summary>
        /// Gets or sets the standard deviation of Start values for all tests.
        /// </summary>
        public double StandardDeviationStartValueAllTests
        {
            get { return standardDeviationStartValueAllTests; }
            set
            {
                standardDeviationStartValueAllTests = value;
                OnNotify("StandardDeviationStartValueAllTests");
            }
        }

        internal double Total { get { return total; } set { total = value; } }

        internal int TotalCount { get; set; }

        /// <summary>
        /// The time of the last accepted sample; further samples at this time are ignored.
        /// </summary>
        private double OldUtcTime { get; set; }

        internal bool InterpolateValues { get; private set; }
        #endregion Properties

        #region INotifyPropertyChanged Members

        /// <summary>
        /// Keeps subscribers out of serialized data.
        /// </summary>
        [field: NonSerialized()]
        public event PropertyChangedEventHandler PropertyChanged;

        #endregion INotifyPropertyChanged Members

        #region Methods

        /// <summary>
        /// Clones this object.
        /// </summary>
        /// <returns>A clone of this object.</returns>
        public object Clone()
        {
            MelmevoChannelResult r = null;
            // The constructor runs ResetAll, so any field not copied below keeps its reset value.
            // OldUtcTime is NaN, so the clone accepts its next sample even at the last copied
            // time.
            if (this.StandardChannel2 == 0)
            {
                r = new MelmevoChannelResult(this.Name, this.StandardChannel, this.Value, this.Units, InterpolateValues);
            }
            else
            {
                r = new MelmevoChannelResult(this.Name, this.StandardChannel2, this.Value, this.Units, InterpolateValues);
            }
            // VbbChannel must be copied for the clone to take the vbb update paths and the vbb
            // speed check.
            r.VbbChannel = this.VbbChannel;
            r.DeltaBetweenLines = this.DeltaBetweenLines;
            r.LineTotal = this.LineTotal;
            r.LineTotalCount = this.LineTotalCount;
            r.MaximumFromStartOfTest = this.MaximumFromStartOfTest;
            r.MaximumFromStartOfTestUtcTime = this.MaximumFromStartOfTestUtcTime;
            r.MinimumFromStartOfTestUtcTime = this.MinimumFromStartOfTestUtcTime;
            r.MaximumBetweenLines = this.MaximumBetweenLines;
            r.MinimumFromStartOfTest = this.MinimumFromStartOfTest;
            r.MinimumBetweenLines = this.MinimumBetweenLines;
            r.OldValue = this.OldValue;
            r.StandardDeviation = this.StandardDeviation;
            r.StandardDeviationFromStartOfTest = this.StandardDeviationFromStartOfTest;
            r.ColumnAverage = this.ColumnAverage;
            r.Total = this.Total;
            r.TotalCount = this.TotalCount;
            r.LastLineValue = this.LastLineValue;
            return r;
        }

        public void Update(Melmevo.FileRoutines.Sample data, Sample oldData, double utcTime, double oldUtcTime, double eventTime)
        {
            // Both samples are clamped first. A missing channel gives NaN, which passes through
            // the clamp unchanged and then skips the whole update.
            var a = CheckForMinimumSpeed(GetChannelValue(data));
            var b = CheckForMinimumSpeed(GetChannelValue(oldData));

            if (!double.IsNaN(a) && !double.IsNaN(b))
            {
                // The interpolated result is clamped again, so a computed speed below the
                // threshold also reads zero.
                var interpolatedValue = CheckForMinimumSpeed(InterpolateValues ? Maths.FindExactValue(utcTime, oldUtcTime, eventTime, a, b) : a);
                Update(a, interpolatedValue, utcTime);
                // Delta and LastLineValue are written even when Update ignored the sample because
                // its time repeated. LastLineValue is 0 after ResetAll, so the first delta equals
                // the value itself. For example, a previous value of 40 and a new value of 52 give
                // 12.
                this.DeltaBetweenLines = interpolatedValue - this.LastLineValue;
                this.LastLineValue = interpolatedValue;
            }
        }

        /// <summary>
        /// This path neither checks for NaN nor applies the minimum-speed clamp.
        /// </summary>
        public void Update(double centrelineDeviation, double oldCentrelineDeviation, double utcTime, double oldUtcTime, double eventTime)
        {
            var value = InterpolateValues ? Maths.FindExactValue(utcTime, oldUtcTime, eventTime, centrelineDeviation, oldCentrelineDeviation) : centrelineDeviation;
            Update(centrelineDeviation, value, utcTime);
            this.DeltaBetweenLines = value - this.LastLineValue;
            this.LastLineValue = value;
        }
        /// <summary>
        /// Sorts out the boy work of getting the correct channel from the data class.
        /// </summary>
        /// <param name="data">The data to be used.</param>
        public double GetChannelValue(Sample data)
        {
            // NaN means not found. A null sample, a null channel list or no match all return it,
            // and the callers skip on NaN.
            double r = double.NaN;
            if (data != null)
            {
                // Channels with no standard VBox channel are matched by Equals against this
                // object. CAN channels are searched first, and calculated channels only when no
                // CAN match gave a value, so a CAN match wins.
                if (StandardChannel == VBoxChannel.None)
                {
                    if (data.CanChannels != null)
                    {
                        var channel = data.CanChannels.Channels.Find(c => c.Equals(this));
                        if (channel != null)
                        {
                            r = channel.Value;
                        }
                    }
                    if (double.IsNaN(r) && data.CalculatedChannels != null)
                    {
                        var channel = data.CalculatedChannels.Channels.Find(c => c.Equals(this));
                        if (channel != null)
                        {
                            r = channel.Value;
                        }
                    }
                }
                else
                {
                    if (data.StandardChannels != null)
                    {
                        // Standard channels are matched on StandardChannel alone; StandardChannel2
                        // is not consulted here.
                        var channel = data.StandardChannels.Channels.Find(c => c.StandardChannel == StandardChannel);
                        if (channel != null)
                        {
                            r = channel.Value;
                        }
                    }
                }
            }
            return r;
        }

        /// <summary>
        /// Calculates the standard deviation from the list of values supplied.
        /// </summary>
        /// <param name="values">The values to use in the calculation</param>
        public void GetStandardDeviation(IEnumerable<double> values)
        {
            // Stores the result in StandardDeviationFromStartOfTest, not in StandardDeviation.
            this.StandardDeviationFromStartOfTest = values.StdDev();
        }

        internal void Update(Melmevo.FileRoutines.Sample data, double utcTime)
        {
            var centrelineDeviation = GetChannelValue(data);
            if (!double.IsNaN(centrelineDeviation))
            {
                Update(centrelineDeviation, centrelineDeviation, utcTime);
            }
        }

        internal void Update(double centrelineDeviation, double utcTime)
        {
            Update(centrelineDeviation, centrelineDeviation, utcTime);
        }

        /// <summary>
        /// Resets both the whole-test and the line accumulators. ResetLine on its own keeps the
        /// whole-test totals and LastLineValue.
        /// </summary>
        internal void ResetAll()
        {
            Total = 0;
            TotalCount = 0;
            MaximumFromStartOfTest = double.MinValue;
            MaximumFromStartOfTestUtcTime = 0;
            MinimumFromStartOfTestUtcTime = 0;
            MinimumFromStartOfTest = double.MaxValue;
            LastLineValue = 0;
            // NaN marks the column statistics as not yet computed, unlike the totals, which reset
            // to zero.
            StandardDeviation = double.NaN;
            ColumnAverage = double.NaN;
            OldUtcTime = double.NaN;
            ResetLine();
        }

        /// <summary>
        /// LastLineValue survives this reset, so DeltaBetweenLines compares consecutive lines.
        /// </summary>
        internal void ResetLine()
        {
            LineTotal = 0;
            LineTotalCount = 0;
            MaximumBetweenLines = double.MinValue;
            MinimumBetweenLines = double.MaxValue;
            DeltaBetweenLines = 0;
        }

        /// <summary>
        /// Only a GPS speed channel is clamped: readings below the minimum GPS speed become 0. NaN
        /// is left unchanged, since any comparison with NaN is false. When VbbChannel is set, it
        /// alone decides and StandardChannel is ignored.
        /// </summary>
        internal double CheckForMinimumSpeed(double value)
        {
            if (VbbChannel != null)
            {
                if (IsVbbSpeedChannel(VbbChannel) && value < (double)SpeedConstants.MinimumGpsSpeedKilometresPerHour)
                {
                    value = 0;
                }
            }
            else
            {
                if (StandardChannel == VBoxChannel.Speed && value < (double)SpeedConstants.MinimumGpsSpeedKilometresPerHour)
                {
                    value = 0;
                }
            }
            return value;
        }

        /// <summary>
        /// A vbb channel counts as speed only within the GPS group, and then by its id or by its
        /// key prefix.
        /// </summary>
        private bool IsVbbSpeedChannel(VbbFile.ChannelDefinition channel) => channel.GroupId == VbbFile.GpsGroupIdentifier && (channel.Id == 260 || channel.Key.StartsWith("{C9BA6564-57B7-4F8A-983C-10DAECA2E3DB}"));

        /// <summary>
        /// Assigns all required values and finds the Max, Min and Total values
        /// since last Reset from the value suppled.
        /// </summary>
        private void Update(double value, double interpolatedValue, double utcTime)
        {
            // Samples that share the last accepted time are ignored, so a repeated timestamp never
            // counts twice in the totals or extremes. OldUtcTime is NaN after ResetAll, and NaN is
            // unequal to every value, so the first sample after a reset is always accepted.
            if (utcTime != OldUtcTime)
            {
                OldUtcTime = utcTime;
                OldValue = this.Value;
                // Value holds the interpolated reading. The totals, extremes and averages below
                // use the raw value instead. On the paths that don't interpolate, the two are the
                // same.
                this.Value = interpolatedValue;
                Total += value;
                TotalCount++;
                // The maximum and minimum start at double.MinValue and double.MaxValue, so the
                // first accepted value replaces both. If no sample is accepted, they keep those
                // sentinels. The comparisons are strict, so on a tie the earlier time is kept.
                if (value > MaximumFromStartOfTest)
                {
                    MaximumFromStartOfTest = value;
                    MaximumFromStartOfTestUtcTime = utcTime;
                }
                if (value < MinimumFromStartOfTest)
                {
                    MinimumFromStartOfTest = value;
                    MinimumFromStartOfTestUtcTime = utcTime;
                }
                // The line accumulators run alongside the whole-test ones. Only ResetLine clears
                // them, so they cover just the current stretch between lines.
                LineTotal += value;
                LineTotalCount += 1;
                if (value > MaximumBetweenLines)
                {
                    MaximumBetweenLines = value;
                }
                if (value < MinimumBetweenLines)
                {
                    MinimumBetweenLines = value;
                }
            }
        }

        /// <summary>
        /// Notifies the subscribers when a property has been changed.
        /// </summary>
        /// <param name="PropertyName">The name of the property.</param>
        private void OnNotify(string PropertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(PropertyName));
        }
        #endregion Methods

        public void Update(VbbFile vbb, 
            VbbFile.ChannelGroupDefinition gpsGroup, 
            List<VbbFile.ChannelGroupDefinition> canGroups, 
            (int id, VbbFile.GroupRecord item2, List<(int id, List<VbbFile.GroupRecord>)> list) data)
        {
            if(VbbChannel != null)
            {
                var centrelineDeviation = double.NaN;
                // GPS channels are read from the main record. Other channels are read from the
                // first record of the matching CAN group, with data.list indexed in step with
                // canGroups. This path applies no minimum-speed clamp.
                if (VbbChannel.GroupId == VbbFile.GpsGroupIdentifier) centrelineDeviation = gpsGroup.GetChannelValueAsDouble(vbb, data.item2, VbbChannel);
                else
                {
                    for (var i = 0; i < canGroups.Count; i++)
                    {
                        if(canGroups[i].Id == VbbChannel.GroupId)
                        {
                            // The group's record list needs at least one record; an empty list
                            // throws.
                            centrelineDeviation = canGroups[i].GetChannelValueAsDouble(vbb, data.list[i].Item2[0], VbbChannel);
                            break;
                        }
                    }
                }
                // The time comes from the record itself, in milliseconds.
                if (!double.IsNaN(centrelineDeviation)) Update(centrelineDeviation, centrelineDeviation, vbb.GetRecordTimeInMilliseconds(data.item2));
            }
        }
        public void Update(VbbFile vbb, 
            VbbFile.ChannelGroupDefinition gpsGroup, 
            List<VbbFile.ChannelGroupDefinition> canGroups, 
            (int id, VbbFile.GroupRecord item2, List<(int id, List<VbbFile.GroupRecord>)> list) data, 
            (int id, VbbFile.GroupRecord item2, List<(int id, List<VbbFile.GroupRecord>)> list) oldData, 
            double utcTime, double oldUtcTime, double eventTime)
        {
            if (VbbChannel != null)
            {
                var centrelineDeviation = double.NaN;
                var oldCentrelineDeviation = double.NaN;
                if (VbbChannel.GroupId == VbbFile.GpsGroupIdentifier)
                {
                    centrelineDeviation = CheckForMinimumSpeed(gpsGroup.GetChannelValueAsDouble(vbb, data.item2, VbbChannel));
                    oldCentrelineDeviation = CheckForMinimumSpeed(gpsGroup.GetChannelValueAsDouble(vbb, oldData.item2, VbbChannel));
                }
                else
                {
                    // CAN values are looked up only when the event lies before the current sample
                    // time. Otherwise both stay NaN and nothing is recorded.
                    if(eventTime < utcTime)
                    {
                        for (var i = 0; i < canGroups.Count; i++)
                        {
                            if (canGroups[i].Id == VbbChannel.GroupId)
                            {
                                // A bracketing pair needs at least two records in the old sample's
                                // list for this group.
                                if (oldData.list[i].Item2.Count > 1)
                                {
                                    // Starting at 1 keeps j - 1 valid. The first record at or
                                    // after eventTime and the record before it bracket the event.
                                    for (var j = 1; j < oldData.list[i].Item2.Count; j++)
                                    {
                                        if (vbb.GetRecordTimeInMilliseconds(oldData.list[i].Item2[j]) >= eventTime)
                                        {
                                            centrelineDeviation = canGroups[i].GetChannelValueAsDouble(vbb, oldData.list[i].Item2[j], VbbChannel);
                                            oldCentrelineDeviation = canGroups[i].GetChannelValueAsDouble(vbb, oldData.list[i].Item2[j - 1], VbbChannel);
                                            break;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                // Both readings must exist. When no bracketing record is found, they stay NaN and
                // the update is skipped.
                if (!double.IsNaN(centrelineDeviation) && !double.IsNaN(oldCentrelineDeviation))
                {
                    // CAN readings are not clamped before interpolation; only the result is.
                    var interpolatedValue = CheckForMinimumSpeed(InterpolateValues ? Maths.FindExactValue(utcTime, oldUtcTime, eventTime, centrelineDeviation, oldCentrelineDeviation) : centrelineDeviation);
                    Update(centrelineDeviation, interpolatedValue, utcTime);
                    this.DeltaBetweenLines = interpolatedValue - this.LastLineValue;
                    this.LastLineValue = interpolatedValue;
                }
            }
        }
    }
}

namespace Melmevo.Charts
{
    using Melmevo.DataTypes;
    using Melmevo.Utilities;

    using System;
    using System.Collections;
    using System.Diagnostics;
    using System.Linq;

    /// <summary>
    /// The Subsampled data info i data point.
    /// </summary>
    internal class SubsampledDataInfoIDataPoint : DataInfoIDataPoint, ISubsampledDataInfo
    {
        /// <summary>
        /// The last subsample index.
        /// </summary>
        private double lastSubsampleIndex;

        /// <summary>
        /// The first sample of last subsample index.
        /// </summary>
        private int firstSampleOfLastSubsampleIndex;

        /// <summary>
        /// The last subsample data.
        /// </summary>
        private IDataInfo lastSubsampleData;

        /// <summary>
        /// The step.
        /// </summary>
        private readonly double step;

        /// <summary>
        /// The min max y.
        /// </summary>
        private Range<double> minMaxY;

        /// <summary>
        /// Initializes a new instance of the <see cref="SubsampledDataInfoIDataPoint"/> class.
        /// </summary>
        /// <param name="dataSeries">
        /// The data series.
        /// </param>
        /// <param name="data">
        /// The data.
        /// </param>
        /// <param name="minMaxY">
        /// The min max y.
        /// </param>
        /// <param name="lastSubsampleIndex">
        /// The last subsample index.
        /// </param>
        /// <param name="firstSampleOfLastSubsampleIndex">
        /// The first sample of last subsample index.
        /// </param>
        /// <param name="lastSubsampleData">
        /// The last subsample data.
        /// </param>
        public SubsampledDataInfoIDataPoint(IDataSeries dataSeries, IList data, Range<double> minMaxY, double lastSubsampleIndex, int firstSampleOfLastSubsampleIndex, IDataInfo lastSubsampleData)
            : base(dataSeries, data)
        {
            // The constructor stores the range, last-block indices and data as given, without
            // checks.
            this.minMaxY = minMaxY;
            this.lastSubsampleIndex = lastSubsampleIndex;
            this.firstSampleOfLastSubsampleIndex = firstSampleOfLastSubsampleIndex;
            this.lastSubsampleData = lastSubsampleData;

            // A spacing needs at least two points; null, empty or single-point data takes the
            // fallback below.
            if (data != null && data.Count >= 2)
            {
                // Each element's spacing is the difference of GetX between it and the one before
                // it. This query is lazy and runs again for the Min and the Average.
                var steps = data.Cast<object>().SelectPair((prev, curr) => this.GetX(curr) - this.GetX(prev));
                try
                {
                    // Only the first five positive spacings are looked at for the minimum, so the
                    // result depends on the start of the series. Min throws on an empty sequence
                    // when all x-values are equal or falling, and the catch then applies.
                    var shortestStep = steps.Where(d => d > double.Epsilon).Take(5).Min();
                    var stepLowerLimit = 0.9 * shortestStep;
                    var stepUpperLimit = 1.1 * shortestStep;
                    // Averages up to five spacings within ±10% of the shortest, so a gap or a
                    // doubled spacing does not skew the estimate. Example: shortest 2.0 gives the
                    // band 1.8 to 2.2; spacings 2.0, 2.1, 4.0 give (2.0 + 2.1) / 2 = 2.05.
                    this.step = steps.Where(d => d > 0 && d >= stepLowerLimit && d <= stepUpperLimit).Take(5).Average();
                }
                catch
                {
                    // Any failure in the estimate, including one raised from GetX, leaves the
                    // smallest positive double as the spacing instead of failing construction.
                    this.step = double.Epsilon;
                }
            }
            else
            {
                // Step is always set and never zero or negative, so it can be divided by without a
                // zero check.
                this.step = double.Epsilon;
            }
        }

        /// <summary>
        /// Gets or sets the min max y.
        /// </summary>
        public Range<double> MinMaxY
        {
            [DebuggerStepThrough]
            get
            {
                return this.minMaxY;
            }

            [DebuggerStepThrough]
            set
            {
                this.minMaxY = value;
            }
        }

        /// <summary>
        /// Gets or sets the last subsample index.
        /// </summary>
        public double LastSubsampleIndex
        {
            [DebuggerStepThrough]
            get
            {
                return this.lastSubsampleIndex;
            }

            [DebuggerStepThrough]
            set
            {
                this.lastSubsampleIndex = value;
            }
        }

        /// <summary>
        /// Gets or sets the first sample of last subsample index.
        /// </summary>
        public int FirstSampleOfLastSubsampleIndex
        {
            [DebuggerStepThrough]
            get
            {
                return this.firstSampleOfLastSubsampleIndex;
            }

            [DebuggerStepThrough]
            set
            {
                this.firstSampleOfLastSubsampleIndex = value;
            }
        }

        /// <summary>
        /// Gets or sets the last subsample data.
        /// </summary>
        public IDataInfo LastSubsampleData
        {
            [DebuggerStepThrough]
            get
            {
                return this.lastSubsampleData;
            }

            [DebuggerStepThrough]
            set
            {
                this.lastSubsampleData = value;
            }
        }

        /// <summary>
        /// Gets the step.
        /// </summary>
        public double Step
        {
            [DebuggerStepThrough]
            get
            {
                return this.step;
            }
        }
    }
}

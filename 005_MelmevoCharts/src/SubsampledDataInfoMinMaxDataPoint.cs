namespace Melmevo.Charts
{
    using System;
    using System.Collections;
    using System.Linq;
    using Melmevo.DataTypes;
    using Melmevo.Utilities;

    /// <summary>
    /// Holds information about subsampled data for an overlap enabled graph.
    /// </summary>
    internal class SubsampledDataInfoMinMaxDataPoint : DataInfoMinMaxDataPoint, ISubsampledDataInfo
    {
        /// <summary>
        /// The sub-sampling index.
        /// </summary>
        private double lastSubsampleIndex;

        /// <summary>
        /// Sample index of the last sub-sampled point.
        /// </summary>
        private int firstSampleOfLastSubsampleIndex;

        /// <summary>
        /// The last sub-sampled data.
        /// </summary>
        private IDataInfo lastSubsampleData;

        /// <summary>
        /// The step between points.
        /// </summary>
        private readonly double step;

        /// <summary>
        /// The min and max y values of the subsampled data in the current graph pane.
        /// </summary>
        private Range<double> minMaxY;

        /// <summary>
        /// Initializes a new instance of the <see cref="SubsampledDataInfoMinMaxDataPoint"/> class.
        /// </summary>
        /// <param name="dataSeries">
        /// The data Series.
        /// </param>
        /// <param name="data">
        /// The data.
        /// </param>
        /// <param name="minMaxY">
        /// Min and max Y Values From Data.
        /// </param>
        /// <param name="lastSubsampleIndex">
        /// The last subsample Index.
        /// </param>
        /// <param name="firstSampleOfLastSubsampleIndex">
        /// The first Sample Of Last Subsample Index.
        /// </param>
        /// <param name="lastSubsampleData">
        /// The last Subsample Data.
        /// </param>
        public SubsampledDataInfoMinMaxDataPoint(IDataSeries dataSeries, IList data, Range<double> minMaxY, double lastSubsampleIndex, int firstSampleOfLastSubsampleIndex, IDataInfo lastSubsampleData)
            : base(dataSeries, data)
        {
            this.minMaxY = minMaxY;
            this.lastSubsampleIndex = lastSubsampleIndex;
            this.firstSampleOfLastSubsampleIndex = firstSampleOfLastSubsampleIndex;
            this.lastSubsampleData = lastSubsampleData;

            // Fewer than two samples give no step, and double.Epsilon stands in as the smallest
            // positive step.
            if (data != null && data.Count >= 2)
            {
                // check for roughly constant step to verify that we are dealing with step data
                // calculate series of steps out of data
                var steps = data.Cast<object>().SelectPair((prev, curr) => this.GetX(curr) - this.GetX(prev));

                // and get lower limit off reported min step (minStep seems to be slightly different than step in data due to floating point arithmetics)
                var minStep = steps.Where(d => d > double.Epsilon).Take(5).DefaultIfEmpty(double.Epsilon).Min();

                // Steps within ten percent of the minimum count as the regular step, for a minimum
                // of 2 that is 1.8 to 2.2.
                var stepLowerLimit = 0.9 * minStep;
                var stepUpperLimit = 1.1 * minStep;

                // get average of the first few steps (bigger than 0)
                this.step = steps.Where(d => d > 0 && d >= stepLowerLimit && d <= stepUpperLimit).Take(5).DefaultIfEmpty(double.Epsilon).Average();
            }
            else
            {
                this.step = double.Epsilon;
            }
        }

        /// <summary>
        ///  Gets or sets the min and max Y Values of the Subsampled Source Data.
        /// </summary>
        /// <value>
        /// The return value is a <see cref="Range"/> Class.
        /// </value>
        public Range<double> MinMaxY
        {
            get { return this.minMaxY; }
            set { this.minMaxY = value; }
        }

        /// <summary>
        /// Gets or sets the last subsample index.
        /// </summary>
        /// <value>
        /// The return value is a <see cref="double"/> type.
        /// </value>
        public double LastSubsampleIndex
        {
            get { return this.lastSubsampleIndex; }
            set { this.lastSubsampleIndex = value; }
        }

        /// <summary>
        /// Gets or sets the first sample of last subsample index.
        /// </summary>
        /// <value>
        /// The return value is a <see cref="int"/> type.
        /// </value>
        public int FirstSampleOfLastSubsampleIndex
        {
            get { return this.firstSampleOfLastSubsampleIndex; }
            set { this.firstSampleOfLastSubsampleIndex = value; }
        }

        /// <summary>
        /// Gets or sets the last subsample data.
        /// </summary>
        /// <value>
        /// The return value is a <see cref="IDataInfo"/> Class.
        /// </value>
        public IDataInfo LastSubsampleData
        {
            get { return this.lastSubsampleData; }
            set { this.lastSubsampleData = value; }
        }

        /// <summary>
        /// Gets the step between the data.
        /// </summary>
        /// <value>
        /// The return value is a <see cref="double"/> type.
        /// </value>
        public double Step
        {
            get
            {
                return this.step;
            }
        }
    }
}

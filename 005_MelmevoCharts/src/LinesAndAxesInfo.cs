namespace Melmevo.Charts
{
    using System;
    using Melmevo.DataTypes;

    /// <summary>
    /// Class that holds information about the <see cref="LineInfo"/> <see cref="Axis"/>.
    /// </summary>
    internal class LinesAndAxesInfo
    {
        /// <summary>
        /// Private member variable for the line.
        /// </summary>
        private readonly LineInfo line;

        /// <summary>
        /// Private member variable for the x-Axis Pixel value.
        /// </summary>
        private readonly double xAxisPixelValue;

        /// <summary>
        /// Private member variable for the x-Axis Scale Offset value.
        /// </summary>
        private readonly double xAxisScaleOffset;

        /// <summary>
        /// Private member variable for the x-Axis Displayed Range.
        /// </summary>
        private readonly Range<double> xAxisDisplayedRange;

        /// <summary>
        /// Private member variable for the y-Axis Pixel value.
        /// </summary>
        private readonly double yAxisPixelValue;

        /// <summary>
        /// Private member variable for the y-Axis Scale Offset value.
        /// </summary>
        private readonly double yAxisScaleOffset;

        /// <summary>
        /// Private member variable for the y-Axis Displayed Range.
        /// </summary>
        private readonly Range<double> yAxisDisplayedRange;

        /// <summary>
        /// Private member variable for the <see cref="DataSeriesInfo"/> of active line.
        /// </summary>
        private readonly DataSeriesInfo activeDataSeriesInfo;

        /// <summary>
        /// Private member variable to store the x axis value functional property.
        /// </summary>
        private readonly Func<double, double> xValueToPhysicalPosition;

        /// <summary>
        /// Private member variable to store the y axis value functional property.
        /// </summary>
        private readonly Func<double, double> yValueToPhysicalPosition;
        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="LinesAndAxesInfo"/> class.
        /// </summary>
        /// <param name="line">
        /// The line.
        /// </param>
        /// <param name="xAxis">
        /// The X Axis.
        /// </param>
        /// <param name="yAxis">
        /// The Y Axis.
        /// </param>
        /// <param name="activeDataSeriesInfo">
        /// The data series info.
        /// </param>
        /// <param name="xValueToPhysicalPosition">
        /// X to x value to physical position.
        /// </param>
        /// <param name="yValueToPhysicalPosition">
        /// The y value to physical position.
        /// </param>
        public LinesAndAxesInfo(LineInfo line, Axis xAxis, Axis yAxis, DataSeriesInfo activeDataSeriesInfo, Func<double, double> xValueToPhysicalPosition, Func<double, double> yValueToPhysicalPosition)
        {
            this.line = line;
            // xAxis and yAxis must not be null; their values are read here, not kept as
            // references.
            this.xAxisDisplayedRange = xAxis.DisplayedRange;
            this.xAxisPixelValue = xAxis.PixelValue;
            this.xAxisScaleOffset = xAxis.ScaleOffset;
            this.yAxisDisplayedRange = yAxis.DisplayedRange;
            this.yAxisPixelValue = yAxis.PixelValue;
            this.yAxisScaleOffset = yAxis.ScaleOffset;
            this.activeDataSeriesInfo = activeDataSeriesInfo;
            // The conversion functions are kept as given and are called whenever a caller uses
            // them.
            this.xValueToPhysicalPosition = xValueToPhysicalPosition;
            this.yValueToPhysicalPosition = yValueToPhysicalPosition;
        }
        #endregion

        /// <summary>
        /// Gets the pixel value of the x-axis.
        /// </summary>
        public double XAxisPixelValue
        {
            get { return this.xAxisPixelValue; }
        }

        /// <summary>
        /// Gets the scale offset of the x-axis.
        /// </summary>
        public double XAxisScaleOffset
        {
            get { return this.xAxisScaleOffset; }
        }

        /// <summary>
        /// Gets the x-axis displayed range.
        /// </summary>
        public Range<double> XAxisDisplayedRange
        {
            get { return this.xAxisDisplayedRange; }
        }

        /// <summary>
        /// Gets the pixel value of the y-axis.
        /// </summary>
        public double YAxisPixelValue
        {
            get { return this.yAxisPixelValue; }
        }

        /// <summary>
        /// Gets the scale offset of the y-axis.
        /// </summary>
        public double YAxisScaleOffset
        {
            get { return this.yAxisScaleOffset; }
        }

        /// <summary>
        /// Gets the y-axis displayed range.
        /// </summary>
        public Range<double> YAxisDisplayedRange
        {
            get { return this.yAxisDisplayedRange; }
        }

        /// <summary>
        /// Gets the data series info.
        /// </summary>
        public DataSeriesInfo ActiveDataSeriesInfo
        {
            get { return this.activeDataSeriesInfo; }
        }

        /// <summary>
        /// Gets the function for translating a data value to the axis physical position.
        /// </summary>
        public Func<double, double> XValueToPhysicalPosition
        {
            get { return this.xValueToPhysicalPosition; }
        }

        /// <summary>
        /// Gets the line these axis details belong to.
        /// </summary>
        public LineInfo Line
        {
            get { return this.line; }
        }

        /// <summary>
        /// Gets the function for translating a data value to the axis physical position.
        /// </summary>
        public Func<double, double> YValueToPhysicalPosition
        {
            get
            {
                return this.yValueToPhysicalPosition;
            }
        }
    }
}

/*
 * Holds everything needed to draw one line against its axes: the LineInfo, the displayed range,
 * pixel value and scale offset of each axis, the active series and two functions that map data
 * values to positions. All values are read at construction and exposed through read-only
 * properties.
 */
using System;
using Melmevo.DataTypes;

namespace Melmevo.Charts;

internal class LinesAndAxesInfo
{
    private readonly LineInfo line;
    private readonly double xAxisPixelValue;
    private readonly double xAxisScaleOffset;
    private readonly Range<double> xAxisDisplayedRange;
    private readonly double yAxisPixelValue;
    private readonly double yAxisScaleOffset;
    private readonly Range<double> yAxisDisplayedRange;
    private readonly DataSeriesInfo activeDataSeriesInfo;
    private readonly Func<double, double> xValueToPhysicalPosition;
    private readonly Func<double, double> yValueToPhysicalPosition;

    /// <summary>
    /// xAxis and yAxis are dereferenced immediately, so neither may be null; the doubles are taken
    /// once, so later changes to the axes' PixelValue or ScaleOffset do not reach an existing
    /// instance.
    /// </summary>
    public LinesAndAxesInfo(LineInfo line, Axis xAxis, Axis yAxis, DataSeriesInfo activeDataSeriesInfo, Func<double, double> xValueToPhysicalPosition, Func<double, double> yValueToPhysicalPosition)
    {
        this.line = line;
        this.xAxisDisplayedRange = xAxis.DisplayedRange;
        this.xAxisPixelValue = xAxis.PixelValue;
        this.xAxisScaleOffset = xAxis.ScaleOffset;
        this.yAxisDisplayedRange = yAxis.DisplayedRange;
        this.yAxisPixelValue = yAxis.PixelValue;
        this.yAxisScaleOffset = yAxis.ScaleOffset;
        this.activeDataSeriesInfo = activeDataSeriesInfo;
        this.xValueToPhysicalPosition = xValueToPhysicalPosition;
        this.yValueToPhysicalPosition = yValueToPhysicalPosition;
    }

    public LineInfo Line => this.line;

    public double XAxisPixelValue => this.xAxisPixelValue;

    public double XAxisScaleOffset => this.xAxisScaleOffset;

    public Range<double> XAxisDisplayedRange => this.xAxisDisplayedRange;

    public double YAxisPixelValue => this.yAxisPixelValue;

    public double YAxisScaleOffset => this.yAxisScaleOffset;

    public Range<double> YAxisDisplayedRange => this.yAxisDisplayedRange;

    public DataSeriesInfo ActiveDataSeriesInfo => this.activeDataSeriesInfo;

    /// <summary>
    /// The two functions are stored as passed and can be null.
    /// </summary>
    public Func<double, double> XValueToPhysicalPosition => this.xValueToPhysicalPosition;

    public Func<double, double> YValueToPhysicalPosition => this.yValueToPhysicalPosition;
}

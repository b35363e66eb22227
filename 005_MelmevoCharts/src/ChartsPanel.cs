using System;
using System.Windows.Controls;

namespace Melmevo.Charts
{
    /// <summary>
    /// Subsampled view of a series, where each subsample covers Step source samples and keeps their
    /// Y range so long series can be drawn without visiting every point.
    /// </summary>
    internal interface ISubsampledDataInfo : IDataInfo
    {
        double Step { get; }

        Melmevo.DataTypes.Range<double> MinMaxY { get; set; }

        /// <summary>
        /// Stored as a double because a subsample index is derived by dividing a sample position by
        /// Step.
        /// </summary>
        double LastSubsampleIndex { get; set; }

        /// <summary>
        /// Marks where the last, possibly partial, subsample begins, so it can be recomputed when
        /// new samples are appended.
        /// </summary>
        int FirstSampleOfLastSubsampleIndex { get; set; }

        IDataInfo LastSubsampleData { get; set; }
    }


    /// <summary>
    /// Different way of changing Axis range if a data point is added.
    /// Automatic: The Axis is automatically expanded or shrunk as a new data point is added. 
    /// Semiautomatic: New points are plotted outside the area. User needs to click Rescale button to see new point in the graph, and in the Rescale graph is resized to show all data points.  
    /// SemiautomaticWithResizing: Axis isn't resized by addition of new points. But if User scrolls and displays a graph with new data points, the Axis range gets expanded, to include new data points.
    /// Manual: After the initial Range of the graph is set the graph behaves like Semiautomatic. Rescale Button doesn't do anything.
    /// </summary>
    public enum ScalingMode
    {
        Automatic,
        Semiautomatic,
        SemiautomaticWithResizing,
        Manual
    }



    /// <summary>
    /// Automatic leaves the drawing style for the renderer to choose.
    /// </summary>
    public enum LineMode
    {
        Automatic,
        Line,
        Points,
        LineAndPoints,
        Dash,
        // The line styles the graph area picks for its series.
        Normal,
        Linear,
        Straight,
        Steps,
        Markers,
        LinearWithMarker,
        LinearWithDistinctLine
    };

    public enum LabelMode
    {
        Global,
        Local,
        Text
    }



    public enum KeyboardNavigationMode
    {
        None,
        Melmevo,
        Standard,
        Custom
    };

    public enum TickSize
    {
        Minor,
        Medium,
        Major,
        Milestone
    }

    public enum ZoomDirection
    {
        ZoomIn,
        ZoomOut
    }

    public enum ScrollDirection
    {
        Left,
        Right
    }
}

using System;

namespace Melmevo.Charts
{
    /// <summary>
    /// Specifies the elements that make up a chart.
    /// </summary>
    [Flags]
    public enum ChartElements
    {
        /// <summary>
        /// No elements specified.
        /// </summary>
        None = 0,

        /// <summary>
        /// The axis background.
        /// </summary>
        AxisBackground = 1 << 0,

        /// <summary>
        /// The axes.
        /// </summary>
        Axes = 1 << 1,

        /// <summary>
        /// The chart background.
        /// </summary>
        ChartBackground = 1 << 2,

        /// <summary>
        /// The user defined background regions.
        /// </summary>
        Regions = 1 << 3,

        /// <summary>
        /// Grid lines.
        /// </summary>
        GridLines = 1 << 4,

        /// <summary>
        /// Data lines.
        /// </summary>
        DataLines = 1 << 5,

        /// <summary>
        /// Name overlay.
        /// </summary>
        GraphOverlay = 1 << 6,

        /// <summary>
        /// Markers that overlay over the data lines.
        /// </summary>
        Markers = 1 << 7,

        /// <summary>
        /// Data selection indicator.
        /// </summary>
        Selection = 1 << 8,

        /// <summary>
        /// Mouse cursor.
        /// </summary>
        Cursor = 1 << 9,
        
        /// <summary>
        /// Legend.
        /// </summary>
        Legend = 1 << 10,

        /// <summary>
        /// Busy animation.
        /// </summary>
        BusyAnimation = 1 << 11,

        /// <summary>
        /// All elements.
        /// </summary>
        All = 0x0FFFFFFF,
    }
}

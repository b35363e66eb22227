namespace Melmevo.Charts
{
    using System;
    using Melmevo.WPF.Controls;

    /// <summary>
    /// Class containing information relating to a mouse driven zoom and pan operation
    /// </summary>
    public class ChartZoomedOrPannedEventArgs : EventArgs
    {
        /// <summary>
        /// Gets or sets the Zoom Orientation
        /// </summary>
        public ZoomOrientation Orientation { get; internal set; }

        /// <summary>
        /// Gets or sets the Zoom Direction
        /// </summary>
        public ZoomDirection? Direction { get; internal set; }
    }

}

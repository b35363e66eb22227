namespace Melmevo.Charts
{
    using System;

    /// <summary>
    /// Event arguments for threshold line icon clicked event handlers
    /// </summary>
    public class ThresholdLineIconClickedEventArgs : EventArgs
    {
        /// <summary>
        /// Initializes a new instance of the ThresholdLineIconClickedEventArgs class.
        /// </summary>
        /// <param name="eventmarkerid"> Event Marker ID </param>
        internal ThresholdLineIconClickedEventArgs(string eventmarkerid)
        {
            // The id is set only through this internal constructor, so outside code cannot create
            // these arguments.
            this.EventMarkerId = eventmarkerid;
        }

        /// <summary>
        /// Gets Event Marker ID
        /// </summary>
        public string EventMarkerId { get; }
    }
}

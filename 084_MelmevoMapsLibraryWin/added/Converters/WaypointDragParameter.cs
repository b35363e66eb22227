namespace Melmevo.MapsLibrary.Win.Converters
{
    using System.Windows;

    /// <summary>
    /// A waypoint dragged over the map: which marker and where it is now on the map control.
    /// </summary>
    public class WaypointDragParameter
    {
        public WaypointDragParameter(int markerId, Point position)
        {
            MarkerId = markerId;
            Position = position;
        }

        /// <summary>Gets the ID of the dragged marker.</summary>
        public int MarkerId { get; }

        /// <summary>Gets the position on the map control.</summary>
        public Point Position { get; }
    }
}

namespace Melmevo.MapsLibrary.Win.Helper
{
    using System.Windows;
    using System.Windows.Input;

    /// <summary>
    /// Starts the drag and drop of a waypoint pin over the map.
    /// </summary>
    public static class DragDropHelper
    {
        /// <summary>
        /// The data format under which a dragged waypoint's marker ID travels.
        /// </summary>
        public const string WaypointDataFormat = "Melmevo.MapsLibrary.Waypoint";

        /// <summary>
        /// Starts dragging the waypoint whose pin was pressed; the drag carries the marker ID.
        /// Does nothing when the command parameter is not the pin's mouse event.
        /// </summary>
        /// <param name="parameter">The mouse event arguments of the press on the pin.</param>
        /// <param name="markerId">The ID of the waypoint's marker.</param>
        public static void BeginDragWaypoint(object parameter, int markerId)
        {
            if (parameter is not MouseEventArgs { Source: DependencyObject source })
            {
                return;
            }

            DragDrop.DoDragDrop(source, new DataObject(WaypointDataFormat, markerId), DragDropEffects.Move);
        }
    }
}

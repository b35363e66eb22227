using System.Collections.Generic;

namespace Melmevo.WPF.Controls
{
    /// <summary>
    /// The canvas points of one drawn polyline, in order, each with its distance along the line.
    /// </summary>
    public class CanvasPointOfPolylineCollection : List<(CanvasPointOfPolyline, double)>
    {
        public CanvasPointOfPolylineCollection(DrawingBoardPolyline polyline)
        {
            Polyline = polyline;
        }

        /// <summary>The polyline the points were drawn for.</summary>
        public DrawingBoardPolyline Polyline { get; }
    }
}

using System.Windows;

namespace Melmevo.WPF.Controls
{
    /// <summary>
    /// A polyline point placed on the board's canvas, with the time of the sample it came from.
    /// </summary>
    public struct CanvasPointOfPolyline
    {
        public CanvasPointOfPolyline(Point point, InterpolatableTime time)
        {
            Point = point;
            Time = time;
        }

        public Point Point { get; }

        public InterpolatableTime Time { get; }
    }
}

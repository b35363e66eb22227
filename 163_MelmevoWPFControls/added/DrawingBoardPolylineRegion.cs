using System;

namespace Melmevo.WPF.Controls
{
    /// <summary>
    /// A stretch of a polyline between two sample times, highlighted on the board when selected.
    /// </summary>
    public partial class DrawingBoardPolylineRegion
    {
        public Guid PolyLineID { get; set; }

        public double StartTime { get; set; }

        public double EndTime { get; set; }

        public bool IsSelected { get; set; }
    }
}

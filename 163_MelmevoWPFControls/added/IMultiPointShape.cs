using System.Collections.Generic;

namespace Melmevo.WPF.Controls
{
    /// <summary>
    /// A board shape made of several points (a polyline or a polygon) that can be dragged as a whole.
    /// </summary>
    public interface IMultiPointShape
    {
        List<DrawingBoardPolylinePoint> Points { get; set; }
    }
}

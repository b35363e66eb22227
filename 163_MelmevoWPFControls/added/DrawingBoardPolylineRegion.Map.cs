using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;

namespace Melmevo.WPF.Controls
{
    /// <summary>
    /// The map area's form of a region: the points of the main line that fall inside a result's
    /// region, with the region's colour, style, caption and ids. Its start and end times are those
    /// of the first and last point.
    /// </summary>
    public partial class DrawingBoardPolylineRegion
    {
        public DrawingBoardPolylineRegion()
        {
        }

        public DrawingBoardPolylineRegion(IEnumerable<DrawingBoardPolylinePoint> points, Brush colour, PolylineDrawingStyle drawingStyle, Visibility isSelectable, double thickness)
        {
            Points = points?.ToList() ?? new List<DrawingBoardPolylinePoint>();
            Colour = colour;
            DrawingStyle = drawingStyle;
            IsSelectable = isSelectable;
            Thickness = thickness;
            if (Points.Count != 0)
            {
                StartTime = Points[0].OccuredAt.Time;
                EndTime = Points[Points.Count - 1].OccuredAt.Time;
            }
        }

        public List<DrawingBoardPolylinePoint> Points { get; set; } = new List<DrawingBoardPolylinePoint>();

        public Brush Colour { get; set; }

        public PolylineDrawingStyle DrawingStyle { get; set; }

        public Visibility IsSelectable { get; set; }

        public double Thickness { get; set; }

        public string Description { get; set; }

        /// <summary>The session compared with (empty when the region is not a comparison).</summary>
        public string SecondCompareSessionName { get; set; }

        public bool IsVisible { get; set; } = true;

        public string CategoryName { get; set; }

        /// <summary>The id of the result (region) the stretch shows.</summary>
        public Guid RegionId { get; set; }

        /// <summary>How far (in pixels) the stretch may move before it is drawn again.</summary>
        public double RedrawPixelTolerance { get; set; }
    }
}

using System;
using System.Collections.Generic;
using System.Windows.Media;
using Melmevo.Geodetics;

namespace Melmevo.WPF.Controls
{
    /// <summary>
    /// A line through points on the drawing board (a track, a lane, a marker or measurement line).
    /// </summary>
    public partial class DrawingBoardPolyline : DrawingBoardShape
    {
        public DrawingBoardPolyline(string description, Brush colour, double thickness, PolylineDrawingStyle drawingStyle, List<DrawingBoardPolylinePoint> points, Geodetic reference,
                                    bool showOnlyWhenWithinTheBoundsOfOtherShapes, bool cantBeSelectedByCursor, bool selectable, Guid? externalID, string caption, bool labelMovable, string externalReferenceKey)
            : base(description, points, reference, showOnlyWhenWithinTheBoundsOfOtherShapes, externalID)
        {
            Colour = colour;
            Thickness = thickness;
            DrawingStyle = drawingStyle;
            CantBeSelectedByCursor = cantBeSelectedByCursor;
            Selectable = selectable;
            Caption = caption;
            Movable = labelMovable;
            ExternalReferenceKey = externalReferenceKey;
        }

        /// <summary>A straight line between two points.</summary>
        public DrawingBoardPolyline(string description, Brush colour, double thickness, bool showOnlyWhenWithinTheBoundsOfOtherShapes, DrawingBoardPolylinePoint from, DrawingBoardPolylinePoint to, Geodetic reference)
            : this(description, colour, thickness, PolylineDrawingStyle.Standard, new List<DrawingBoardPolylinePoint> { from, to }, reference, showOnlyWhenWithinTheBoundsOfOtherShapes, false, false, null, null, false, null)
        {
        }

        public Brush Colour { get; set; }

        public double Thickness { get; set; }

        public PolylineDrawingStyle DrawingStyle { get; set; }

        public bool CantBeSelectedByCursor { get; set; }

        /// <summary>Left out of drawing and of cursor moves.</summary>
        public bool Hidden { get; set; }

        /// <summary>Draws an arrow head at the end of the line.</summary>
        public bool ShowArrow { get; set; }

        /// <summary>The caller's key for what the line shows (e.g. a lane's file name).</summary>
        public string ExternalReferenceKey { get; }

        /// <summary>Ids of polylines whose points follow this one in time (shown with the cursor).</summary>
        public List<Guid> LinkedWithPolyLines { get; set; } = new List<Guid>();
    }
}

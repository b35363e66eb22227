using System;
using System.Collections.Generic;
using System.Windows.Media;
using Melmevo.Geodetics;

namespace Melmevo.WPF.Controls
{
    /// <summary>
    /// The fuller form the lane views build their lines with: a tag and whether the line is
    /// drawn smoothed (anti-aliased), and the form that gives the stroke as dashed or not.
    /// </summary>
    public partial class DrawingBoardPolyline
    {
        public DrawingBoardPolyline(string description, Brush colour, double thickness, PolylineDrawingStyle drawingStyle, List<DrawingBoardPolylinePoint> points, Geodetic reference,
                                    bool showOnlyWhenWithinTheBoundsOfOtherShapes, bool cantBeSelectedByCursor, bool selectable, Guid? externalID = null, string caption = null, bool labelMovable = false,
                                    string externalReferenceKey = null, object tag = null, bool isSmoothDisplay = false)
            : this(description, colour, thickness, drawingStyle, points, reference, showOnlyWhenWithinTheBoundsOfOtherShapes, cantBeSelectedByCursor, selectable, externalID, caption, labelMovable, externalReferenceKey)
        {
            Tag = tag;
            IsSmoothDisplay = isSmoothDisplay;
        }

        public DrawingBoardPolyline(string description, Brush colour, double thickness, bool dashed, List<DrawingBoardPolylinePoint> points, Geodetic reference,
                                    bool showOnlyWhenWithinTheBoundsOfOtherShapes, bool cantBeSelectedByCursor, bool selectable, Guid? externalID = null, string caption = null, bool labelMovable = false,
                                    string externalReferenceKey = null, object tag = null, bool isSmoothDisplay = false)
            : this(description, colour, thickness, dashed ? PolylineDrawingStyle.Dashed : PolylineDrawingStyle.Standard, points, reference, showOnlyWhenWithinTheBoundsOfOtherShapes, cantBeSelectedByCursor, selectable, externalID, caption, labelMovable, externalReferenceKey, tag, isSmoothDisplay)
        {
        }

        /// <summary>Whether the line is drawn smoothed (anti-aliased) rather than as plain pixels.</summary>
        public bool IsSmoothDisplay { get; set; }
    }
}

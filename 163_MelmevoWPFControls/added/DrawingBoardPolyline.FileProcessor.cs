using System;
using System.Collections.Generic;
using System.Windows.Media;
using Melmevo.Geodetics;

namespace Melmevo.WPF.Controls
{
    /// <summary>
    /// The form the File Processor's lane plug-ins (018, 058, 094) draw lanes and vehicle paths in:
    /// dashed or solid, with a fill (the shorter calls take the lanes' form, which has none).
    /// </summary>
    public partial class DrawingBoardPolyline
    {
        public DrawingBoardPolyline(string description, Brush colour, double thickness, bool dashed, List<DrawingBoardPolylinePoint> points, Geodetic reference,
                                    bool showOnlyWhenWithinTheBoundsOfOtherShapes, bool cantBeSelectedByCursor, bool selectable, Guid? externalID, string caption,
                                    bool labelMovable, string externalReferenceKey, Brush fill, bool isSmoothDisplay)
            : this(description, colour, thickness, dashed ? PolylineDrawingStyle.Dashed : PolylineDrawingStyle.Standard, points, reference,
                   showOnlyWhenWithinTheBoundsOfOtherShapes, cantBeSelectedByCursor, selectable, externalID, caption, labelMovable, externalReferenceKey)
        {
            Fill = fill;
            IsSmoothDisplay = isSmoothDisplay;
        }

        /// <summary>The brush the area under the line is filled with; none by default.</summary>
        public Brush Fill { get; set; }
    }
}

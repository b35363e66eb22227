using System;
using System.Collections.Generic;
using System.Windows.Media;
using Melmevo.Geodetics;

namespace Melmevo.WPF.Controls
{
    /// <summary>
    /// A closed, filled shape on the drawing board (e.g. a vehicle outline), labelled with its caption.
    /// </summary>
    public partial class DrawingBoardPolygon : DrawingBoardShape
    {
        public DrawingBoardPolygon(string caption, Brush fill, Brush stroke, bool showOnlyWhenWithinTheBoundsOfOtherShapes, List<DrawingBoardPolylinePoint> points, Geodetic reference, Guid? externalID = null)
            : base(caption, points, reference, showOnlyWhenWithinTheBoundsOfOtherShapes, externalID)
        {
            Caption = caption;
            Fill = fill;
            Stroke = stroke;
        }

        public Brush Fill { get; set; }

        public Brush Stroke { get; set; }
    }
}

using System;
using System.Collections.Generic;
using System.Windows.Media;
using Melmevo.Geodetics;

namespace Melmevo.WPF.Controls
{
    /// <summary>
    /// The map area's form of a polygon (a marked area): its fill and border by the names the
    /// area settings use, selectable, with a label that may be moved.
    /// </summary>
    public partial class DrawingBoardPolygon
    {
        public DrawingBoardPolygon(string caption, Brush fill, Brush stroke, bool showOnlyWhenWithinTheBoundsOfOtherShapes, List<DrawingBoardPolylinePoint> points, Geodetic reference, Guid externalID, bool selectable, bool labelMovable)
            : this(caption, fill, stroke, showOnlyWhenWithinTheBoundsOfOtherShapes, points, reference, (Guid?)externalID)
        {
            Selectable = selectable;
            Movable = labelMovable;
        }

        public Brush FillColour
        {
            get => Fill;
            set => Fill = value;
        }

        public Brush BorderColour
        {
            get => Stroke;
            set => Stroke = value;
        }
    }
}

using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;

namespace Melmevo.WPF.Controls
{
    /// <summary>
    /// A cursor shape without a label: a vehicle outline in metres (filled, one pixel wide) unless
    /// the caller says otherwise.
    /// </summary>
    public partial class CursorDimension
    {
        public CursorDimension(string description, List<(string Label, Point Point)> pointShape, double orientationInDegree,
            SolidColorBrush brush, int thickness = 1, bool isPolygon = true, CoOrdinateUnit unitType = CoOrdinateUnit.Metre)
            : this(description, pointShape, orientationInDegree, brush, thickness, isPolygon, unitType, null)
        {
        }
    }
}

/*
 * Describes a cursor shape as a list of optionally labelled points, together with its orientation,
 * fill brush, line thickness, polygon flag, coordinate unit and label. Both constructors set every
 * field except the default heading, and each gives the instance a fresh Guid that Id exposes as a
 * string. The overload taking plain points pairs each point with an empty label. Apart from
 * DefaultHeadingInDegree, which stays null until assigned, the properties are read-only after
 * construction.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;

namespace Melmevo.WPF.Controls
{
    public partial class CursorDimension
    {
        private System.Guid id;
        private string description;
        /// <summary>
        /// The labelled-points constructor stores the caller's own list, so later changes the
        /// caller makes to it show through PointsShape; the plain-points overload builds a new list
        /// instead.
        /// </summary>
        private List<(string Label, Point Point)> pointsShape;
        private double orientationInDegree;
        /// <summary>
        /// Neither constructor sets this, so it is null until a caller assigns
        /// DefaultHeadingInDegree.
        /// </summary>
        private double? defaultHeadingInDegree;
        private SolidColorBrush fillBrush;
        private bool isPolygon;
        private int thickness;
        private string label;
        private CoOrdinateUnit unitType;

        public enum CoOrdinateUnit
        {
            Metre,
            Pixels
        }

        public CursorDimension(string description, List<(string Label, Point Point)> pointShape, double orientationInDegree,
            SolidColorBrush brush, int thickness, bool isPolygon, CoOrdinateUnit unitType, string label)
        {
            this.id = System.Guid.NewGuid();
            this.description = description;
            this.pointsShape = pointShape;
            this.orientationInDegree = orientationInDegree;
            this.fillBrush = brush;
            this.thickness = (int)thickness;
            this.isPolygon = isPolygon;
            this.unitType = unitType;
            this.label = label;
        }

        public CursorDimension(string description, List<Point> pointShape, double orientationInDegree,
            SolidColorBrush brush, int thickness, bool isPolygon, CoOrdinateUnit unitType, string label)
        {
            this.id = System.Guid.NewGuid();
            this.description = description;
            // Each point is paired with an empty label, and the order and count of the points are
            // kept.
            this.pointsShape = pointShape.Select(p => ("", p)).ToList();
            this.orientationInDegree = orientationInDegree;
            this.fillBrush = brush;
            this.thickness = (int)thickness;
            this.isPolygon = isPolygon;
            this.unitType = unitType;
            this.label = label;
        }

        public string Id
        {
            // Every instance gets its own Guid, so two descriptors built from identical arguments
            // still report different Ids.
            get { return id.ToString(); }
        }

        public string Description
        {
            get { return description; }
        }
        internal string Label
        {
            get { return label; }
        }

        public List<(string Label, Point Point)> PointsShape
        {
            get { return pointsShape; }
        }

        public double OrientationInDegree
        {
            get { return orientationInDegree; }
        }

        public double? DefaultHeadingInDegree
        {
            get { return defaultHeadingInDegree; }
            set { defaultHeadingInDegree = value; }
        }

        public SolidColorBrush Brush
        {
            get { return fillBrush; }
        }

        public int Thickness
        {
            get { return thickness; }
        }

        public bool IsPolygon
        {
            get { return isPolygon; }
        }

        public CoOrdinateUnit UnitType
        {
            get { return unitType; }
        }
    }
}

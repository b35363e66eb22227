using System.Windows;
using System.Windows.Media;
using System.Windows.Shapes;

namespace Melmevo.WPF.Controls
{
    /// <summary>
    /// A line shape with optional arrowheads. Derived shapes fill pathfigLine (start point) and
    /// polysegLine (the other points), put pathfigLine into pathgeo, and return base.DefiningGeometry,
    /// which adds the arrowheads at the ends named by ArrowEnds.
    /// </summary>
    public abstract class ArrowLineBase : Shape
    {
        public static readonly DependencyProperty ArrowAngleProperty =
            DependencyProperty.Register(nameof(ArrowAngle), typeof(double), typeof(ArrowLineBase), new FrameworkPropertyMetadata(45.0, FrameworkPropertyMetadataOptions.AffectsMeasure));

        public static readonly DependencyProperty ArrowLengthProperty =
            DependencyProperty.Register(nameof(ArrowLength), typeof(double), typeof(ArrowLineBase), new FrameworkPropertyMetadata(12.0, FrameworkPropertyMetadataOptions.AffectsMeasure));

        public static readonly DependencyProperty ArrowEndsProperty =
            DependencyProperty.Register(nameof(ArrowEnds), typeof(ArrowEnds), typeof(ArrowLineBase), new FrameworkPropertyMetadata(ArrowEnds.End, FrameworkPropertyMetadataOptions.AffectsMeasure));

        public static readonly DependencyProperty IsArrowClosedProperty =
            DependencyProperty.Register(nameof(IsArrowClosed), typeof(bool), typeof(ArrowLineBase), new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.AffectsMeasure));

        protected PathGeometry pathgeo;
        protected PathFigure pathfigLine;
        protected PolyLineSegment polysegLine;
        private readonly PathFigure pathfigHead1;
        private readonly PathFigure pathfigHead2;

        protected ArrowLineBase()
        {
            pathgeo = new PathGeometry();
            pathfigLine = new PathFigure();
            polysegLine = new PolyLineSegment();
            pathfigLine.Segments.Add(polysegLine);
            pathfigHead1 = new PathFigure();
            pathfigHead1.Segments.Add(new PolyLineSegment());
            pathfigHead2 = new PathFigure();
            pathfigHead2.Segments.Add(new PolyLineSegment());
        }

        /// <summary>Full angle between the two sides of an arrowhead, in degrees.</summary>
        public double ArrowAngle
        {
            get => (double)GetValue(ArrowAngleProperty);
            set => SetValue(ArrowAngleProperty, value);
        }

        /// <summary>Length of each side of an arrowhead.</summary>
        public double ArrowLength
        {
            get => (double)GetValue(ArrowLengthProperty);
            set => SetValue(ArrowLengthProperty, value);
        }

        public ArrowEnds ArrowEnds
        {
            get => (ArrowEnds)GetValue(ArrowEndsProperty);
            set => SetValue(ArrowEndsProperty, value);
        }

        /// <summary>Closes each arrowhead into a triangle.</summary>
        public bool IsArrowClosed
        {
            get => (bool)GetValue(IsArrowClosedProperty);
            set => SetValue(IsArrowClosedProperty, value);
        }

        protected override Geometry DefiningGeometry
        {
            get
            {
                int count = polysegLine.Points.Count;
                if (count > 0)
                {
                    if ((ArrowEnds & ArrowEnds.Start) == ArrowEnds.Start)
                    {
                        pathgeo.Figures.Add(CalculateArrow(pathfigHead1, polysegLine.Points[0], pathfigLine.StartPoint));
                    }
                    if ((ArrowEnds & ArrowEnds.End) == ArrowEnds.End)
                    {
                        Point before = count == 1 ? pathfigLine.StartPoint : polysegLine.Points[count - 2];
                        pathgeo.Figures.Add(CalculateArrow(pathfigHead2, before, polysegLine.Points[count - 1]));
                    }
                }
                return pathgeo;
            }
        }

        /// <summary>An arrowhead at <paramref name="tip"/> pointing away from <paramref name="from"/>.</summary>
        private PathFigure CalculateArrow(PathFigure figure, Point from, Point tip)
        {
            var side = from - tip;
            if (side.Length > 0)
            {
                side.Normalize();
            }
            side *= ArrowLength;
            var segment = (PolyLineSegment)figure.Segments[0];
            segment.Points.Clear();
            var rotation = new Matrix();
            rotation.Rotate(ArrowAngle / 2);
            figure.StartPoint = tip + side * rotation;
            segment.Points.Add(tip);
            rotation.Rotate(-ArrowAngle);
            segment.Points.Add(tip + side * rotation);
            figure.IsClosed = IsArrowClosed;
            return figure;
        }
    }
}

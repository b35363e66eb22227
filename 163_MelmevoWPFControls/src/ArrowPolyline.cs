using System.Windows;
using System.Windows.Media;

namespace Melmevo.WPF.Controls
{
    // Summary:
    //     Draws a polyline between specified points.
    public class ArrowPolyline : ArrowLineBase
    {
        // Summary:
        //     Identifies the ArrowPolyline.Points dependency property.
        //
        // Returns:
        //     The identifier for the ArrowPolyline.Points dependency property.
        public static readonly DependencyProperty PointsProperty = DependencyProperty.Register(
            "Points",
            typeof(PointCollection),
            typeof(ArrowPolyline),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsMeasure));

        //
        // Summary:
        //     Initializes a new instance of the ArrowPolyline class.
        public ArrowPolyline()
            : base()
        {
            // DefiningGeometry reads Points.Count directly, so Points starts as an empty
            // collection rather than null.
            Points = new PointCollection();
        }

        //
        // Summary:
        //     Gets or sets the System.Windows.Media.PointCollection of System.Windows.Point
        //     values that specify the vertices that are used to draw the shape. This is
        //     a dependency property.
        //
        // Returns:
        //     The System.Windows.Media.PointCollection of System.Windows.Point values
        //     that specify the vertices that are used to draw the shape.
        public PointCollection Points
        {
            get
            {
                return (PointCollection)GetValue(PointsProperty);
            }
            set
            {
                SetValue(PointsProperty, value);
            }
        }

        // Summary:
        //     Draws the line and arrowheads.
        //
        // Returns:
        //     A System.Windows.Media.Geometry that represents this ArrowPolyline.
        protected override Geometry DefiningGeometry
        {
            get
            {
                // Clear first, so repeated geometry requests do not stack old figures.
                pathgeo.Figures.Clear();

                // If there are no points, we can't draw the lines
                if (Points.Count > 0)
                {
                    //Set the line start
                    pathfigLine.StartPoint = Points[0];

                    //Add the points
                    polysegLine.Points.Clear();
                    // Starts at index 1, because point 0 is the figure's start point. A single
                    // point yields a figure with no segments.
                    for (int i = 1; i < Points.Count; i++)
                    {
                        polysegLine.Points.Add(Points[i]);
                    }

                    //Update the figure
                    pathgeo.Figures.Add(pathfigLine);
                }

                return base.DefiningGeometry;
            }
        }
    }
}

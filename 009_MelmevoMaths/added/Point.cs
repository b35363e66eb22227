namespace Melmevo.Maths
{
    /// <summary>
    /// A point of data to fit a curve to, or of a fitted curve.
    /// </summary>
    public struct Point
    {
        public Point(double x, double y)
        {
            X = x;
            Y = y;
        }

        public Point(double x, double y, double z)
            : this(x, y)
        {
            Z = z;
        }

        public double X { get; set; }

        public double Y { get; set; }

        /// <summary>Height, zero for a point in the plane.</summary>
        public double Z { get; set; }

        /// <summary>A point of the WPF plane (screen or canvas position) as a point in the plane.</summary>
        public static implicit operator Point(System.Windows.Point point) => new Point(point.X, point.Y);
    }
}

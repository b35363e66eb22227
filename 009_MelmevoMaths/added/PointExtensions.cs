using System.Collections.Generic;
using System.Linq;
using MathNet.Numerics.LinearRegression;

namespace Melmevo.Maths
{
    /// <summary>
    /// Straight line of best fit (least squares, Y on X) through a set of points.
    /// </summary>
    public static class PointExtensions
    {
        public static double Intercept(this IEnumerable<Point> points) => Fit(points).A;

        public static double Slope(this IEnumerable<Point> points) => Fit(points).B;

        private static (double A, double B) Fit(IEnumerable<Point> points)
        {
            Point[] all = points.ToArray();
            var line = SimpleRegression.Fit(all.Select(p => p.X).ToArray(), all.Select(p => p.Y).ToArray());
            return (line.Item1, line.Item2);
        }
    }
}

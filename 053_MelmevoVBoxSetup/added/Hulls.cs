using System;
using System.Collections.Generic;
using System.Linq;

namespace Melmevo.VBox.Setup
{
    /// <summary>
    /// The convex hull of points in a plane ([x, y] pairs), anticlockwise from the lowest point
    /// (Andrew's monotone chain).
    /// </summary>
    public static class ConvexHull
    {
        public static List<double[]> GetConvexHull(List<double[]> points)
        {
            var sorted = points.Distinct(new PointComparer()).OrderBy(p => p[0]).ThenBy(p => p[1]).ToList();
            if (sorted.Count < 3)
            {
                return sorted;
            }

            var hull = new List<double[]>();
            foreach (var pass in new[] { sorted, Enumerable.Reverse(sorted).ToList() })
            {
                int start = hull.Count;
                foreach (var p in pass)
                {
                    while (hull.Count >= start + 2 && Cross(hull[hull.Count - 2], hull[hull.Count - 1], p) <= 0)
                    {
                        hull.RemoveAt(hull.Count - 1);
                    }
                    hull.Add(p);
                }
                hull.RemoveAt(hull.Count - 1);
            }
            return hull;
        }

        internal static double Cross(double[] o, double[] a, double[] b) => (a[0] - o[0]) * (b[1] - o[1]) - (a[1] - o[1]) * (b[0] - o[0]);

        internal static double Distance(double[] a, double[] b) => Math.Sqrt((a[0] - b[0]) * (a[0] - b[0]) + (a[1] - b[1]) * (a[1] - b[1]));

        private class PointComparer : IEqualityComparer<double[]>
        {
            public bool Equals(double[] a, double[] b) => a[0] == b[0] && a[1] == b[1];

            public int GetHashCode(double[] p) => p[0].GetHashCode() ^ p[1].GetHashCode();
        }
    }

    /// <summary>
    /// A concave hull made from the convex hull by digging in: an edge takes the inner point
    /// nearest to it (one that is nearer to this edge than to the edges beside it) when the edge's
    /// length over the point's distance from the nearer end of the edge is more than the
    /// concavity.
    /// </summary>
    public static class ConcaveHull
    {
        public static List<double[]> GetConcaveHull(List<double[]> convexHull, List<double[]> points, double concavity)
        {
            var hull = new List<double[]>(convexHull);
            var inner = points.Where(p => !hull.Any(h => h[0] == p[0] && h[1] == p[1])).ToList();
            bool dug = true;
            while (dug && inner.Count > 0 && hull.Count >= 3)
            {
                dug = false;
                for (int i = 0; i < hull.Count; i++)
                {
                    double[] a = hull[i];
                    double[] b = hull[(i + 1) % hull.Count];
                    double length = ConvexHull.Distance(a, b);
                    double[] nearest = null;
                    double nearestDistance = double.MaxValue;
                    foreach (var p in inner)
                    {
                        double d = DistanceToSegment(p, a, b);
                        if (d < nearestDistance
                            && d <= DistanceToSegment(p, hull[(i + hull.Count - 1) % hull.Count], a)
                            && d <= DistanceToSegment(p, b, hull[(i + 2) % hull.Count]))
                        {
                            nearest = p;
                            nearestDistance = d;
                        }
                    }

                    if (nearest != null)
                    {
                        double decision = Math.Min(ConvexHull.Distance(nearest, a), ConvexHull.Distance(nearest, b));
                        if (decision > 0 && length / decision > concavity)
                        {
                            hull.Insert(i + 1, nearest);
                            inner.Remove(nearest);
                            dug = true;
                        }
                    }
                }
            }
            return hull;
        }

        private static double DistanceToSegment(double[] p, double[] a, double[] b)
        {
            double dx = b[0] - a[0];
            double dy = b[1] - a[1];
            double lengthSquared = dx * dx + dy * dy;
            double t = lengthSquared == 0 ? 0 : Math.Max(0, Math.Min(1, ((p[0] - a[0]) * dx + (p[1] - a[1]) * dy) / lengthSquared));
            return ConvexHull.Distance(p, new[] { a[0] + t * dx, a[1] + t * dy });
        }
    }
}

using System;

namespace Melmevo.Maths
{
    /// <summary>
    /// Plane geometry of points, line segments and circles.
    /// </summary>
    public static class Geometry
    {
        /// <summary>
        /// True when segment a1-a2 crosses segment b1-b2 (touching counts); gives the crossing point.
        /// Parallel segments do not cross.
        /// </summary>
        public static bool IsIntersecting(Point a1, Point a2, Point b1, Point b2, out Point? intersection)
        {
            intersection = null;
            double rx = a2.X - a1.X, ry = a2.Y - a1.Y, sx = b2.X - b1.X, sy = b2.Y - b1.Y;
            double denominator = rx * sy - ry * sx;
            if (denominator == 0)
            {
                return false;
            }
            double t = ((b1.X - a1.X) * sy - (b1.Y - a1.Y) * sx) / denominator;
            double u = ((b1.X - a1.X) * ry - (b1.Y - a1.Y) * rx) / denominator;
            if (t < 0 || t > 1 || u < 0 || u > 1)
            {
                return false;
            }
            intersection = new Point(a1.X + t * rx, a1.Y + t * ry);
            return true;
        }

        /// <summary>
        /// True when segment a-b passes through the circle; gives the points where it meets the circle's edge
        /// (null where that point lies outside the segment).
        /// </summary>
        public static bool IsLineIntersectsCircle(Point centre, double radius, Point a, Point b, out Point? first, out Point? second)
        {
            first = second = null;
            double dx = b.X - a.X, dy = b.Y - a.Y, fx = a.X - centre.X, fy = a.Y - centre.Y;
            double qa = dx * dx + dy * dy, qb = 2 * (fx * dx + fy * dy), qc = fx * fx + fy * fy - radius * radius;
            if (qa == 0)
            {
                return qc <= 0;
            }
            double discriminant = qb * qb - 4 * qa * qc;
            if (discriminant < 0)
            {
                return false;
            }
            double root = Math.Sqrt(discriminant);
            double t1 = (-qb - root) / (2 * qa), t2 = (-qb + root) / (2 * qa);
            if (t1 >= 0 && t1 <= 1)
            {
                first = new Point(a.X + t1 * dx, a.Y + t1 * dy);
            }
            if (t2 >= 0 && t2 <= 1)
            {
                second = new Point(a.X + t2 * dx, a.Y + t2 * dy);
            }
            // Inside the circle the whole way (t1 < 0 and t2 > 1) also counts.
            return t1 <= 1 && t2 >= 0;
        }
    }
}

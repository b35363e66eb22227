using System;

namespace Melmevo.Maths
{
    /// <summary>
    /// Plane geometry of points, line segments and circles.
    /// </summary>
    public static partial class Geometry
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
    

        /// <summary>
        /// Turns the point about the centre by the angle in degrees, anticlockwise (x towards y).
        /// </summary>
        public static void RotatePoint(ref Point point, Point centre, double angleInDegrees)
        {
            double radians = angleInDegrees * Math.PI / 180.0;
            double cos = Math.Cos(radians), sin = Math.Sin(radians);
            double dx = point.X - centre.X, dy = point.Y - centre.Y;
            point = new Point(centre.X + dx * cos - dy * sin, centre.Y + dx * sin + dy * cos) { Z = point.Z };
        }

        /// <summary>The y of the line through a and b at the given x.</summary>
        public static double GetInterPolatedY(Point a, Point b, double x) => a.Y + (b.Y - a.Y) * (x - a.X) / (b.X - a.X);

        /// <summary>The x of the line through a and b at the given y.</summary>
        public static double GetInterPolatedX(Point a, Point b, double y) => a.X + (b.X - a.X) * (y - a.Y) / (b.Y - a.Y);

        /// <summary>
        /// The square of the distance from the point to the segment a-b (to the whole line through them
        /// when <paramref name="infiniteLine"/> is set); gives the nearest point on it.
        /// </summary>
        public static double GetDistanceSquareBetweenPointAndLineSegment(Point point, Point a, Point b, bool infiniteLine, out Point nearest)
            => GetDistanceSquareBetweenPointAndLineSegment(point, a, b, infiniteLine, out nearest, out _);

        /// <summary>
        /// As above; <paramref name="withinSegment"/> tells whether the foot of the perpendicular falls
        /// between a and b.
        /// </summary>
        public static double GetDistanceSquareBetweenPointAndLineSegment(Point point, Point a, Point b, bool infiniteLine, out Point nearest, out bool withinSegment)
        {
            double dx = b.X - a.X, dy = b.Y - a.Y;
            double lengthSquared = dx * dx + dy * dy;
            double t = lengthSquared == 0 ? 0 : ((point.X - a.X) * dx + (point.Y - a.Y) * dy) / lengthSquared;
            withinSegment = t >= 0 && t <= 1;
            if (!infiniteLine)
            {
                t = Math.Max(0, Math.Min(1, t));
            }
            nearest = new Point(a.X + t * dx, a.Y + t * dy, a.Z + t * (b.Z - a.Z));
            double ex = point.X - nearest.X, ey = point.Y - nearest.Y;
            return ex * ex + ey * ey;
        }

        /// <summary>The angle a minus b in degrees, brought into (-180, 180].</summary>
        public static double GetAngleDifference(double a, double b)
        {
            double difference = (a - b) % 360.0;
            if (difference > 180)
            {
                difference -= 360;
            }
            else if (difference <= -180)
            {
                difference += 360;
            }
            return difference;
        }

        /// <summary>
        /// The centre of the circle driven at <paramref name="speedKmh"/> with the yaw rate [deg/s, positive turning right]
        /// from <paramref name="point"/> (X east, Y north) on the heading [deg from north, clockwise]; gives the radius [m],
        /// negative for a left turn. Without yaw rate the path is straight: the point itself, radius infinite.
        /// </summary>
        public static Point GetCentrePointOfCurve(Point point, double speedKmh, double yawRateInDegreePerSecond, double headingInDegree, out double radius)
        {
            if (yawRateInDegreePerSecond == 0)
            {
                radius = double.PositiveInfinity;
                return point;
            }
            radius = (speedKmh / 3.6) / (yawRateInDegreePerSecond * Math.PI / 180.0);
            double heading = headingInDegree * Math.PI / 180.0;
            return new Point(point.X + radius * Math.Cos(heading), point.Y - radius * Math.Sin(heading));
        }

        /// <summary>
        /// Where the vehicle is <paramref name="seconds"/> after <paramref name="point"/>, driving round the centre
        /// (GetCentrePointOfCurve; the radius is worked out again when not given) or straight on without yaw rate.
        /// </summary>
        public static Point GetNextPointInCurve(Point point, Point centre, double? radius, double speedKmh, double yawRateInDegreePerSecond, double headingInDegree, double seconds)
        {
            double heading = headingInDegree * Math.PI / 180.0;
            if (yawRateInDegreePerSecond == 0)
            {
                double distance = speedKmh / 3.6 * seconds;
                return new Point(point.X + distance * Math.Sin(heading), point.Y + distance * Math.Cos(heading));
            }
            double r = radius ?? (speedKmh / 3.6) / (yawRateInDegreePerSecond * Math.PI / 180.0);
            double newHeading = heading + yawRateInDegreePerSecond * Math.PI / 180.0 * seconds;
            return new Point(centre.X - r * Math.Cos(newHeading), centre.Y + r * Math.Sin(newHeading));
        }
    }
}

using System;

namespace Melmevo.Maths
{
    /// <summary>
    /// Which side of a line a point lies, and the compass heading from one point to another,
    /// for points whose X is east and Y is north.
    /// </summary>
    public static partial class Geometry
    {
        /// <summary>
        /// 1 when p lies to the right of the line from a to b (looking from a towards b), -1 when
        /// to its left, 0 when on it.
        /// </summary>
        public static int GetSide(Point a, Point b, Point p)
        {
            double cross = (b.X - a.X) * (p.Y - a.Y) - (b.Y - a.Y) * (p.X - a.X);
            return cross < 0 ? 1 : cross > 0 ? -1 : 0;
        }

        /// <summary>
        /// The heading from one point to another in degrees, clockwise from north (Y), from 0 up
        /// to 360.
        /// </summary>
        public static double GetHeadingInDegrees(Point from, Point to)
        {
            double heading = Math.Atan2(to.X - from.X, to.Y - from.Y) * 180 / Math.PI;
            return heading < 0 ? heading + 360 : heading;
        }
    }
}

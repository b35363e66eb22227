using Melmevo.Maths;
using Xunit;

namespace Melmevo.Tests.Maths
{
    public class GeometryTests
    {
        // A point beyond the end of a segment is measured to the end point, or, for the whole
        // line, to the foot of the perpendicular (which then lies outside the segment).
        [Fact]
        public void DistanceToSegmentStopsAtItsEnds()
        {
            var a = new Point(0, 0);
            var b = new Point(10, 0);
            var p = new Point(13, 4);

            double toSegment = Geometry.GetDistanceSquareBetweenPointAndLineSegment(p, a, b, false, out Point nearest);
            double toLine = Geometry.GetDistanceSquareBetweenPointAndLineSegment(p, a, b, true, out Point foot, out bool within);

            Assert.Equal(25, toSegment, 9);
            Assert.Equal(10, nearest.X, 9);
            Assert.Equal(16, toLine, 9);
            Assert.Equal(13, foot.X, 9);
            Assert.False(within);
        }

        // A vehicle outline point (x forward, y right, y negated for the plane) turned by 90 degrees
        // ends up with forward along +y.
        [Fact]
        public void RotateTurnsAnticlockwise()
        {
            var p = new Point(2, -1);
            Geometry.RotatePoint(ref p, new Point(0, 0), 90);
            Assert.Equal(1, p.X, 9);
            Assert.Equal(2, p.Y, 9);
        }
    }
}

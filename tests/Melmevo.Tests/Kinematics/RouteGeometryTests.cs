using System;
using System.Linq;
using Melmevo.Geodetics;
using Melmevo.Kinematics;
using Xunit;

namespace Melmevo.Tests.Kinematics
{
    public class RouteGeometryTests
    {
        private static readonly Geodetic Origin = Geodetic.FromDegrees(52.0, -1.0, 0);

        /// <summary>The position north and east [m] of the origin, in its horizontal plane.</summary>
        private static Geodetic At(double north, double east)
        {
            var reference = Origin;
            var referenceEcef = Origin.ToEcef();
            return new LocalTangentPlane(north, east).ToEcef(ref reference, ref referenceEcef).ToGeodetic();
        }

        [Fact]
        public void SmoothingDropsPointsThatStayNearTheStraightLine()
        {
            var points = new[] { At(0, 0), At(100, 3), At(200, -2), At(300, 0) };

            var smoothed = RouteSmoothingAlgorithm.Execute(points, GravitationalModel.None);

            Assert.Equal(new[] { points[0], points[3] }, smoothed);
        }

        [Fact]
        public void SmoothingKeepsACornerFurtherFromTheLineThanTheLimit()
        {
            var points = new[] { At(0, 0), At(100, 0), At(200, 0), At(200, 100), At(200, 200) };

            var smoothed = RouteSmoothingAlgorithm.Execute(points, GravitationalModel.None);

            Assert.Equal(new[] { points[0], points[2], points[4] }, smoothed);
        }

        [Fact]
        public void SmoothingKeepsTheCornersOfALoopThatEndsWhereItStarts()
        {
            var points = new[] { At(0, 0), At(100, 0), At(100, 100), At(0, 100), At(0, 0) };

            var smoothed = RouteSmoothingAlgorithm.Execute(points, GravitationalModel.None);

            Assert.Equal(points, smoothed);
        }

        [Fact]
        public void CurveDetectionKeepsEveryPointOfATrackTooShortForAWindow()
        {
            var points = new[] { At(0, 0), At(100, 0), At(200, 0) };

            var curve = CurveDetectionAlgorithm.Execute(points, GravitationalModel.None);

            Assert.Equal(3, curve.Length);
            Assert.InRange(curve[0].ToNed(Origin).North, -0.01, 0.01);
        }

        [Fact]
        public void CurveDetectionPutsTheArcOfABendOnItsFittedCircle()
        {
            // A quarter circle of radius 100 m about the origin, one point every 7.5 degrees.
            var points = Enumerable.Range(0, 13)
                .Select(i => i * 7.5 * Math.PI / 180)
                .Select(angle => At(100 * Math.Cos(angle), 100 * Math.Sin(angle)))
                .ToArray();

            var curve = CurveDetectionAlgorithm.Execute(points, GravitationalModel.None);

            Assert.NotEmpty(curve);
            foreach (var point in curve)
            {
                var ned = point.ToNed(Origin);
                Assert.InRange(Math.Sqrt((ned.North * ned.North) + (ned.East * ned.East)), 99.0, 101.0);
            }
        }
    }
}

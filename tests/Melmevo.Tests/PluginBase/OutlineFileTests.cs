using System.Collections.Generic;
using Melmevo.Geodetics;
using Melmevo.VBOXTestSuite.PluginBase.Map;
using Melmevo.WPF.Controls;
using Xunit;

namespace Melmevo.Tests.PluginBase
{
    // The map follows a timed path (an outline with a UTC time per point): the place at a time
    // lies between the two points either side of it, and there is none outside the path's times.
    public class OutlineFileTests
    {
        private static OutlineFile TimedPath()
        {
            var points = new List<LatLongAndXY>
            {
                new LatLongAndXY(null, new LocalTangentPlane(0, 0, 0)),
                new LatLongAndXY(null, new LocalTangentPlane(10, 0, 0)),
                new LatLongAndXY(null, new LocalTangentPlane(20, 20, 0)),
            };
            return new OutlineFile("path", "Path", points, Geodetic.FromDegrees(52, -1, 0))
            {
                UtcTimes = new List<double> { 100, 110, 120 },
                Lags = new List<double> { 0.0, 0.2, 0.4 },
            };
        }

        [Fact]
        public void PlaceAtATimeLiesBetweenTheNeighbouringPoints()
        {
            LatLongAndXY? at = TimedPath().GetPositionAt(115);

            Assert.NotNull(at);
            Assert.Equal(15, at.Value.XYPoint.Value.North, 9);
            Assert.Equal(10, at.Value.XYPoint.Value.East, 9);
            Assert.Null(at.Value.LatLong);
            Assert.Equal(0.3, TimedPath().GetLagSecondsAt(115).Value, 9);
        }

        [Fact]
        public void NoPlaceOutsideThePathsTimes()
        {
            Assert.Null(TimedPath().GetPositionAt(99.9));
            Assert.Null(TimedPath().GetPositionAt(120.1));
            Assert.Equal(20, TimedPath().GetPositionAt(120).Value.XYPoint.Value.East, 9);
        }
    }
}

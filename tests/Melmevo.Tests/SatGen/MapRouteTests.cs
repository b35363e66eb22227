using System;
using Melmevo.Geodetics;
using Melmevo.MapsLibrary.Model;
using Melmevo.SatGen.Core;
using Xunit;

namespace Melmevo.Tests.SatGen
{
    /// <summary>
    /// A scenario route leg's speed and travel time (SatGen.Core's MapRoute.Update, as the route editor updates a
    /// leg between two markers): a leg timed by its travel time takes its speed from the distance; otherwise
    /// its travel time follows from the speed.
    /// </summary>
    public class MapRouteTests
    {
        private static readonly Geodetic[] Leg = { Geodetic.FromDegrees(51.0, -1.0, 0), Geodetic.FromDegrees(51.1, -1.0, 0) };

        [Fact]
        public void ALegTimedByItsTravelTimeTakesItsSpeedFromTheDistance()
        {
            var route = new MapRoute(RoutingMode.TravelTime, 50, null);

            route.Update(1, 2, RoutingMode.TravelTime, Leg, 10, TimeSpan.FromMinutes(30));

            Assert.Equal(20, route.TargetSpeed);
        }

        [Fact]
        public void OtherLegsTakeTheirTravelTimeFromTheSpeed()
        {
            var route = new MapRoute(RoutingMode.StraightLine, 40, null);

            route.Update(1, 2, RoutingMode.StraightLine, Leg, 10, null);

            Assert.Equal(40, route.TargetSpeed);
            Assert.Equal(TimeSpan.FromMinutes(15), route.TravelTime);
        }

        [Fact]
        public void ALegLoadedWithNoSpeedTakesItsTravelTimeFromTheDefaultSpeed()
        {
            var route = new MapRoute(1, 2, Leg, RoutingMode.StraightLine, null, 0, null, null);

            route.Update(1, 2, RoutingMode.StraightLine, Leg, 10, null);

            Assert.Equal(TimeSpan.FromMinutes(12), route.TravelTime);
        }
    }
}

using System.Collections.Generic;
using Melmevo.VBOXTestSuite.MiningCornerAnalysis;
using Xunit;

namespace Melmevo.Tests.TestSuitePlugins.MiningCornerAnalysis
{
    // The superelevation a corner needs for the run's speed and radius (the calculated elevation
    // column of the mining corner analysis), from the site's speed/radius table. The plug-in's
    // settings, session data and results hold WPF types that Mono cannot load, so the run itself
    // is not driven here; the corner calculation the service calls is.
    public class CornerSuperelevationTests
    {
        private static double Superelevation(double speed, double radius)
        {
            CornerCalculations.Instance.SpeedRadiusEntries = new List<SpeedRadiusEntry>
            {
                new SpeedRadiusEntry { Speed = 20, Radius = 50, Elevation = 4 },
                new SpeedRadiusEntry { Speed = 40, Radius = 50, Elevation = 12 },
                new SpeedRadiusEntry { Speed = 20, Radius = 100, Elevation = 2 },
                new SpeedRadiusEntry { Speed = 40, Radius = 100, Elevation = 6 },
            };
            return CornerCalculations.Instance.CalculateSuperelevationForSpeedAndRadius(speed, radius);
        }

        [Fact]
        public void InsideTheTableTheElevationIsInterpolatedOverSpeedAndRadius()
        {
            // 30 km/h lies half way between 20 and 40: (4 + 12) / 2 = 8 at 50 m and (2 + 6) / 2 = 4
            // at 100 m; 75 m lies half way between those: (8 + 4) / 2 = 6 %.
            Assert.Equal(6.0, Superelevation(30, 75), 9);
        }

        [Fact]
        public void OutsideTheTableTheElevationComesFromTheEquation()
        {
            // 50 km/h is above the table's 40: v^2 / (127 r) x 100 = 2500 / (127 x 75) x 100 = 26.2467 %.
            Assert.Equal(2500.0 / (127 * 75) * 100, Superelevation(50, 75), 9);
        }
    }
}

using System.Collections.Generic;
using Melmevo.DataSource;
using Melmevo.FileRoutines;
using Melmevo.VBOXTestSuite.MiningCornerAnalysis;
using Xunit;

namespace Melmevo.Tests.TestSuitePlugins.MiningCornerAnalysis
{
    // The superelevation a corner needs for the run's speed and radius (the calculated elevation
    // column of the mining corner analysis), from the site's speed/radius table, and the count
    // of samples above the unbanked corner limit that decides whether it is worked out. The plug-in's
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

        [Fact]
        public void SamplesAreCountedAgainstTheLimitForTheirRadiusOfTurn()
        {
            // 36 km/h (10 m/s) at 50 m and at 100 m: 2 and 1 m/s^2, 0.204 g and 0.102 g; at 75 m the
            // limit is half way, 0.153 g. Of two samples at 75 m only the one at 0.5 g is above it.
            CornerCalculations.Instance.UnbankedCornerInfo = new List<TyreInfo> { new TyreInfo(50, 36), new TyreInfo(100, 36) };
            var samples = new List<Sample>();
            foreach (double lateral in new[] { 0.05, 0.5 })
            {
                var can = new CanChannels();
                can.Channels.Add(new MelmevoChannel(MiningCornerAnalysisViewModel.SmoothedLateralAccelerationChannelName, lateral));
                can.Channels.Add(new MelmevoChannel(MiningCornerAnalysisViewModel.SmoothedRadiusOfTurnChannelName, 75));
                samples.Add(new Sample(new StandardChannels(), new CalculatedChannels(), can));
            }

            Assert.Equal(0.1, CornerCalculations.Instance.CountSamplesAboveLimit(samples, MiningCornerAnalysisViewModel.SmoothedLateralAccelerationChannelName, 0.1), 9);
        }
    }
}

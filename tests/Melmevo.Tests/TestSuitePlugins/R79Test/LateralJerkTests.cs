using System;
using System.Linq;
using Melmevo.VBOXTestSuite.R79Test;
using Xunit;

namespace Melmevo.Tests.TestSuitePlugins.R79Test
{
    /// <summary>
    /// The R79 tests' lateral jerk: the test service low-passes each record's lateral acceleration,
    /// turns it into m/s², averages it over the plug-in's smoother (a window of twice a quarter
    /// second's samples) and takes the change between records times the log rate
    /// (R79TestServiceBase.OnRecordReceivedPreProcess; its plug-in, a view model holding WPF types,
    /// can't be made under Mono, so the filtered values are fed to the smoother here as the service
    /// feeds them).
    /// </summary>
    public class LateralJerkTests
    {
        [Fact]
        public void SteadyJerkIsReachedOnceTheSmoothingWindowHasFilled()
        {
            const double logRate = 10;
            var smoother = new MovingAverageFilter(Convert.ToInt32(Math.Floor(logRate * 0.25)));
            double previous = 0;

            // Lateral acceleration rising 0.1 m/s² a sample at 10 Hz: a steady 1 m/s³.
            double[] jerk = Enumerable.Range(0, 7).Select(i =>
            {
                double smoothed = smoother.GetNextValue(0.1 * i);
                double value = (smoothed - previous) * logRate;
                previous = smoothed;
                return value;
            }).ToArray();

            // Window of 4 (2 x floor(2.5)) first filled with the first value: smoothed 0, 0.025, 0.075,
            // 0.15, 0.25, 0.35, 0.45, so the jerk rises 0, 0.25, 0.5, 0.75 and holds 1 m/s³ from the
            // fifth record, well under the R79 limit of 5 m/s³.
            Assert.Equal(new[] { 0, 0.25, 0.5, 0.75, 1.0, 1.0, 1.0 }, jerk.Select(j => Math.Round(j, 9)));
        }
    }
}

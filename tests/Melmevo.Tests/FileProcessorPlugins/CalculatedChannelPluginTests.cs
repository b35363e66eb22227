using Melmevo.Core;
using Melmevo.FileRoutines;
using Xunit;

namespace Melmevo.Tests.FileProcessorPlugins
{
    /// <summary>
    /// The channel calculations the standard calculated channel plug-in (109) runs per sample.
    /// </summary>
    public class CalculatedChannelPluginTests
    {
        [Fact]
        public void StandardCalculatedChannelPlugin_LongAcceleration_FromSpeedAndElapsedTime()
        {
            // 36 -> 45 km/h between elapsed times 10.0 s and 10.5 s: 2.5 m/s over 0.5 s = 5 m/s^2.
            double g = (double)Calculate.LongitudinalAcceleration(new DataNowAndThen(45.0, 36.0), new DataNowAndThen(10.5, 10.0));

            Assert.Equal(5 / 9.80665, g, 6);
        }
    }
}

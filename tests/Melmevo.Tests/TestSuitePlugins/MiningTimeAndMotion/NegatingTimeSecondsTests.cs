using System.Collections.Generic;
using Melmevo.VBOXTestSuite.MiningTimeAndMotion;
using Xunit;

namespace Melmevo.Tests.TestSuitePlugins.MiningTimeAndMotion
{
    // The mining plug-in's runs (dump, load, queue) hold their clock times and durations in this type;
    // its settings, session data and results hold WPF types, so the run itself does not load under Mono.
    public class NegatingTimeSecondsTests
    {
        [Fact]
        public void LoadStartIsShownAsTheLocalClockTimeOfTheDay()
        {
            // 01:00:00 UTC (3600 s) at UTC-2 is 23:00:00 of the day before: 3600 - 7200 = -3600, + 86400 = 82800.
            var loadStart = new NegatingTimeSeconds(3600, -7200, NegatingTimeSeconds.ClockType.TwentyFour);

            Assert.Equal("23:00:00", loadStart.ToString());
        }

        [Fact]
        public void WithoutSessionDataTheArrivalAtTheLoadSiteKeepsItsUtcTime()
        {
            // Arrival at 10:00:00 UTC (36000 s) with no session data, so no time zone offset.
            var arriveLoad = new NegatingTimeSeconds(36000, null, NegatingTimeSeconds.ClockType.TwentyFour);

            Assert.Equal(36000.0, arriveLoad.ToUtc(), 6);
        }

        [Fact]
        public void ANegativeQueueTimeKeepsItsSignAndTheColumnSortsByValue()
        {
            // A queue time 90 s shorter than the driving time: -00:01:30.
            NegatingTimeSeconds waiting = -90.0;
            var column = new List<NegatingTimeSeconds> { 120.0, waiting, 30.0 };

            column.Sort((a, b) => a.CompareTo(b));

            Assert.Equal("-00:01:30", waiting.ToString());
            Assert.Equal(new[] { -90.0, 30.0, 120.0 }, column.ConvertAll(t => (double)t));
        }
    }
}

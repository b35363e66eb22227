using Melmevo.VBOXTestSuite.LapTimingPlugin;
using Xunit;

namespace Melmevo.Tests.TestSuitePlugins.LapTiming
{
    // The lap timing plug-in's time and delta columns (NegatingTimeSeconds). Its run results,
    // settings and session data hold WPF types that Mono cannot load, so the laps themselves are
    // not timed here.
    public class LapTimeTextTests
    {
        [Fact]
        public void ALapTimeLeavesOutTheZeroHours()
        {
            // 75.5 s is 1 min 15.5 s.
            Assert.Equal("1:15.500", new NegatingTimeSeconds(75.5).ToString());
        }

        [Fact]
        public void ALapFasterThanTheReferenceKeepsItsMinusSign()
        {
            // A lap 64.2 s long against a reference of 68.4 s: delta -4.2 s.
            Assert.Equal("-4.200", new NegatingTimeSeconds(64.2 - 68.4).ToString());
            Assert.Equal("-1:02.500", new NegatingTimeSeconds(-62.5).ToString());
        }
    }
}

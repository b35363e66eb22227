using System.Linq;
using Melmevo.VBOXTestSuite.CoastdownGTR15Test;
using Xunit;

namespace Melmevo.Tests.TestSuitePlugins.CoastdownGTR15
{
    /// <summary>
    /// The GTR 15 coastdown times each speed range band by band: the service and the view model
    /// split each range of the settings into bands of the break-down interval
    /// (SpeedRange.BuildSpeedBreaks), the last band ending at the range's end speed, and note
    /// where another range overlaps it. (The plug-in's result, settings, session data, service and
    /// view model hold WPF types or derive from bases that do, so its run can't be made under Mono.)
    /// </summary>
    public class SpeedBreakTests
    {
        [Fact]
        public void RangeIsSplitIntoBandsOfTheIntervalEndingAtItsEndSpeed()
        {
            var range = new SpeedRange { StartSpeed = 100, EndSpeed = 82 };
            var higher = new SpeedRange { StartSpeed = 120, EndSpeed = 95 };

            range.BuildSpeedBreaks(5, new[] { range, higher });

            // By hand (km/h, shown to 2 places): 100 - 95, 95 - 90, 90 - 85, and the leftover
            // band 85 - 82 ending at the end speed; the 120 - 95 range holds this range's top, so
            // its end, 95 km/h, is the overlap above.
            Assert.Equal(new[] { 95.0, 90.0, 85.0, 82.0 }, range.SpeedBreaks.Select(b => b.Speed));
            Assert.Equal(new[] { "100 - 95", "95 - 90", "90 - 85", "85 - 82" }, range.SpeedBreaks.Select(b => b.Caption));
            Assert.Equal(95.0, range.OverlappingHighSpeedKmh.Speed);
            Assert.Null(range.OverlappingLowSpeedKmh);
        }

        [Fact]
        public void ABandEndingAtAnotherRangesLeftoverEndKeepsItsOwnInterval()
        {
            var first = new SpeedRange { StartSpeed = 100, EndSpeed = 82 };
            var second = new SpeedRange { StartSpeed = 92, EndSpeed = 77 };
            var all = new[] { first, second };

            first.BuildSpeedBreaks(5, all);
            second.BuildSpeedBreaks(5, all);

            // The first range ends with the leftover band 85 - 82; the second has its own 87 - 82.
            Assert.Equal(new[] { "92 - 87", "87 - 82", "82 - 77" }, second.SpeedBreaks.Select(b => b.Caption));
        }
    }
}

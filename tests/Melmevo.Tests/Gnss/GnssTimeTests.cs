using System;
using Melmevo.Geodetics;
using Xunit;

namespace Melmevo.Tests.Gnss
{
    public class GnssTimeTests
    {
        [Fact]
        public void UtcConvertsToEachSystemsWeekAndSecond()
        {
            // GPS week 1930 began at 2017-01-01 00:00:00 GPS time, when GPS was 18 s ahead of UTC.
            GnssTime time = GnssTime.FromUtc(new DateTime(2017, 1, 1, 0, 0, 0, DateTimeKind.Utc));
            Assert.Equal(1930, time.GpsWeek);
            Assert.Equal(18, time.GpsSecondOfWeek);
            Assert.Equal(1930 - 1024, time.GalileoNavicWeek);
            Assert.Equal(1930 - 1356, time.BeiDouWeek);
            Assert.Equal(4, time.BeiDouSecondOfWeek);
            Assert.Equal(time, GnssTime.FromBeiDou(574, 4));
            Assert.Equal(new DateTime(2017, 1, 1, 3, 0, 0), time.GlonassTime());
            Assert.Equal(6, time.GlonassFourYearPeriodNumber());
            Assert.Equal(367, time.GlonassFourYearPeriodDayNumber());
            Assert.Equal(new DateTime(2017, 1, 1, 0, 0, 0, DateTimeKind.Utc), time.UtcTime());
        }

        [Fact]
        public void ALeapSecondMakesOneUtcSecondTwoGnssSeconds()
        {
            GnssTime before = GnssTime.FromUtc(new DateTime(2016, 12, 31, 23, 59, 59, DateTimeKind.Utc));
            GnssTime after = GnssTime.FromUtc(new DateTime(2017, 1, 1, 0, 0, 0, DateTimeKind.Utc));
            Assert.Equal(2.0, (after - before).Seconds);
            Assert.Equal(GnssTime.FromGps(1930, 16), before);
        }

        [Fact]
        public void AddingASpanRollsIntoTheNextWeek()
        {
            GnssTime time = GnssTime.FromGps(2000, GnssTime.SecondsPerWeek - 0.25) + GnssTimeSpan.FromMilliSeconds(750);
            Assert.Equal(2001, time.GpsWeek);
            Assert.Equal(0.5m, (time - GnssTime.FromGps(2001, 0)).SecondsDecimal);
            Assert.True(time > GnssTime.FromGps(2000, 604799));
        }
    }
}

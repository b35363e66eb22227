using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Melmevo.Core;
using Melmevo.DataSource;
using Melmevo.LapTiming;
using Xunit;

namespace Melmevo.Tests.LapTiming
{
    public class LapTimingTests
    {
        // About 5.6 m of latitude, in minutes of arc.
        private const double Step = 0.003;
        private const double SplitLatitude = 3120.0;
        private const double SplitLongitude = -60.0;

        private static List<SplitPoint> NorthboundSplit() => new List<SplitPoint>
        {
            SplitPoint.GetEcefSplitPoint(SplitLatitude, SplitLongitude, SplitLatitude - Step, SplitLongitude, 20, SplitType.SplitFinish, "Finish")
        };

        [Fact]
        public void DrivingThroughTheGateGivesTheCrossingTime()
        {
            SplitResult[] results = new Melmevo.LapTiming.LapTiming().VirtualGate(
                10.0,
                new DataNowAndThen(SplitLatitude + Step, SplitLatitude - Step),
                new DataNowAndThen(SplitLongitude, SplitLongitude),
                NorthboundSplit(),
                20,
                new[] { new DataNowAndThen(10.0, 9.0) });

            SplitResult result = Assert.Single(results);
            Assert.Equal("Finish", result.Split.Name);
            Assert.Equal(9.5, result.InterpolatedValues[0], 3);
        }

        [Fact]
        public void PassingBesideTheGateIsNotACrossing()
        {
            // 0.06 minutes of longitude at 52 degrees is about 68 m east of the split.
            SplitResult[] results = new Melmevo.LapTiming.LapTiming().VirtualGate(
                10.0,
                new DataNowAndThen(SplitLatitude + Step, SplitLatitude - Step),
                new DataNowAndThen(SplitLongitude + 0.06, SplitLongitude + 0.06),
                NorthboundSplit(),
                20,
                null);

            Assert.Empty(results);
        }

        [Fact]
        public void RefFileKeepsItsSplitsAndBasePoint()
        {
            string path = Path.GetTempFileName();
            try
            {
                var refFile = new RefFile { BasePoint = (312000000, -6000000, 85.5), DataPoints = new RefFileDataPoint[0] };
                refFile.Splits.Add(new SplitPoint(SplitType.SplitFinish, "Line", -60.0, 3120.0, -60.0, 3119.99));
                Assert.True(refFile.Save(path));

                RefFile loaded = path.LoadRefFile();
                Assert.Equal((312000000L, -6000000L, 85.5), loaded.BasePoint);
                Assert.Equal(3119.99, (double)loaded.Splits.Single(s => s.Type == SplitType.SplitFinish).LatitudeMinutesMinus10, 5);
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public void RefFileSavedAndLoadedWithACommaDecimalSeparatorKeepsItsNumbers()
        {
            CultureInfo culture = CultureInfo.CurrentCulture;
            string path = Path.GetTempFileName();
            try
            {
                CultureInfo.CurrentCulture = new CultureInfo("de-DE");
                var refFile = new RefFile { BasePoint = (312000000, -6000000, 85.5), DataPointCount = 1, DataPoints = new[] { new RefFileDataPoint(12.5, -3.25, 100, 1, 36.5) } };
                refFile.Splits.Add(new SplitPoint(SplitType.SplitFinish, "Line", -60.0, 3120.0, -60.0, 3119.99));
                Assert.True(refFile.Save(path));

                // The file is written with a dot as its decimal separator whatever the culture.
                RefFile loaded = path.LoadRefFile();
                Assert.Equal(85.5, loaded.BasePoint.Altitude);
                RefFileDataPoint point = Assert.Single(loaded.DataPoints);
                Assert.Equal((12.5, -3.25, 36.5), (point.XOffset, point.YOffset, point.SpeedKph.Value));
            }
            finally
            {
                CultureInfo.CurrentCulture = culture;
                File.Delete(path);
            }
        }

        [Fact]
        public void RefFileWithoutAFinishIsNotSaved()
        {
            var refFile = new RefFile();
            refFile.Splits.Add(new SplitPoint(SplitType.SplitNormal, "Split 1", -60.0, 3120.0, -60.0, 3119.99));
            Assert.False(refFile.Save(Path.Combine(Path.GetTempPath(), "never-written.ref")));
        }
    }
}

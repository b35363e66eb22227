using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Melmevo.DataSource;
using Xunit;

namespace Melmevo.Tests.DataSource
{
    public class DataSourceTests
    {
        [Fact]
        public void SelectedCanData_TextSearch_FindsSignalsByNameOrGroup()
        {
            var signals = new List<CanFullSignal>
            {
                new CanFullSignal { Name = "EngineSpeed", Group = "Powertrain" },
                new CanFullSignal { Name = "WheelSpeedFL", Group = "Chassis" },
                new CanFullSignal { Name = "Gear", Group = "ENGINE_02" }
            };
            var data = new SelectedCanDataBase(new FileInfo("vehicle.dbc"), signals);

            data.TextSearch = "engine";

            Assert.Equal(new[] { "EngineSpeed", "Gear" }, data.AvailableSignals.Select(s => s.Name));
        }

        [Fact]
        public void TimeSeconds_HoursMinutesSeconds_CarriesRoundedMilliseconds()
        {
            TimeSeconds time = 3725.9996;

            Assert.Equal("01:02:06.00", time.ToString(CultureInfo.InvariantCulture, TimeUnit.HoursMinutesSeconds, ':', ToStringOptions.None, "0.00"));
        }

        [Fact]
        public void TimeSeconds_HoursMinutesSeconds_NegativeTimeHasOneSign()
        {
            TimeSeconds time = -3725.5;

            Assert.Equal("-01:02:05.50", time.ToString(CultureInfo.InvariantCulture, TimeUnit.HoursMinutesSeconds, ':', ToStringOptions.None, "0.00"));
        }

        [Fact]
        public void BoxedValues_AreFoundInAnObjectList()
        {
            var values = new System.Collections.ArrayList { (AccelerationG)0.5, (CanData)12.5, (LongitudeMinutes)(-7385.5), (SolutionType)4 };

            Assert.Equal(new[] { 0, 1, 2, 3 }, new object[] { (AccelerationG)0.5, (CanData)12.5, (LongitudeMinutes)(-7385.5), (SolutionType)4 }.Select(v => values.IndexOf(v)));
        }

        [Fact]
        public void LongitudeMinutes_DegreesDecimalMinutes_WestOfGreenwich()
        {
            LongitudeMinutes longitude = -7385.5;

            Assert.Equal("123\u00B05.50 W", longitude.ToString(CultureInfo.InvariantCulture, LatLongUnit.DegreesDecimalMinutes, ToStringOptions.None, "0.00"));
        }

        [Fact]
        public void LongitudeMinutes_Degrees_WestOfGreenwich()
        {
            LongitudeMinutes longitude = -7385.5;

            Assert.Equal("-123.09167", longitude.ToString(CultureInfo.InvariantCulture, LatLongUnit.Degrees, ToStringOptions.None, "0.00"));
        }

        [Fact]
        public void TimeSeconds_UnknownUnit_Throws()
        {
            TimeSeconds time = 1.0;

            Assert.Throws<ArgumentOutOfRangeException>(() => time.ToString(CultureInfo.InvariantCulture, (TimeUnit)99, ':', ToStringOptions.None, "0.00"));
        }
    }
}

using System;
using System.Linq;
using Melmevo.LabSat.Plugins.GpsMonitor;
using Melmevo.LabSat.Plugins.Model;
using Melmevo.Libraries.Nmea;
using Xunit;

namespace Melmevo.Tests.LabSatPlugins
{
    public class GpsMonitorTests
    {
        private static GpsSample Sample(params int[] prns)
        {
            return new GpsSample
            {
                Date = new DateTime(2026, 12, 13),
                Time = new TimeSpan(0, 10, 15, 30, 500),
                Latitude = new Latitude(-33.508333333),
                Longitude = new Longitude(151.25),
                Height = 42.5,
                Satellites = prns.Length,
                SatellitesInView = 12,
                SVs = prns.Select(p => new Sv { Prn = p, Elevation = 10 * p, Snr = 40 + p, UsedInSolution = true }).ToList(),
            };
        }

        [Fact]
        public void ReceiverFix_IsShownAsDegreesDecimalMinutesAndHemisphere()
        {
            var data = new GpsData(Sample(3, 7));

            Assert.Equal(33, data.LatitudeDegs);
            Assert.Equal(30.5, data.LatitudeMins, 6);
            Assert.Equal("S", data.LatitudeHemisphere);
            Assert.Equal(151, data.LongitudeDegs);
            Assert.Equal(15.0, data.LongitudeMins, 6);
            Assert.Equal("E", data.LongitudeHemisphere);
            Assert.Equal(new DateTime(2026, 12, 13, 10, 15, 30, 500), data.Time);
            Assert.Equal(new[] { 3, 7 }, data.SvInfos.Select(s => s.Prn));
        }

        [Fact]
        public void NextFix_UpdatesSatellitesInPlaceAndDropsThoseNoLongerInView()
        {
            var data = new GpsData(Sample(3, 7, 9));
            var kept = data.SvInfos[1];

            var next = Sample(7, 12);
            next.SVs[0].Snr = 20;
            data.Update(next);

            Assert.Equal(new[] { 7, 12 }, data.SvInfos.Select(s => s.Prn));
            Assert.Same(kept, data.SvInfos[0]);
            Assert.Equal(20, kept.Snr);
        }

        [Fact]
        public void SampleWithoutSatelliteList_LeavesTheShownSatellites()
        {
            var data = new GpsData(Sample(3));
            var next = Sample();
            next.SVs = null;

            data.Update(next);

            Assert.Equal(3, data.SvInfos.Single().Prn);
        }

        [Fact]
        public void CanSignal_IdAbove11Bits_IsValidOnlyAsExtended()
        {
            var signal = new Signal { Id = 0x800 };
            Assert.Equal("Standard IDs must be between 0x0 and 0x7FF", signal["Id"]);

            signal.Extended = true;
            Assert.Null(signal["Id"]);

            signal.Id = 0x20000000;
            Assert.Equal("Extended IDs must be between 0x0 and 0x1FFFFFFF", signal["Id"]);
        }

        [Fact]
        public void CanSignal_LengthAndStartByte_MustFitTheEightByteDataField()
        {
            var signal = new Signal { Length = 0, StartByte = 8 };

            Assert.Equal("Each signal can only be from 1 to 8 bytes long", signal["Length"]);
            Assert.Equal("Start byte must be between 0 and 7", signal["StartByte"]);
        }
    }
}

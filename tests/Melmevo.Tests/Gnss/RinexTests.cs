using System;
using System.Globalization;
using System.IO;
using System.Linq;
using Melmevo.Gnss.Rinex;
using Melmevo.Gnss.Rinex.V2.GPS;
using Melmevo.Gnss.Rinex.V4.GPS;
using Xunit;

namespace Melmevo.Tests.Gnss
{
    public class RinexTests
    {
        private static string Header(string content, string label) => content.PadRight(60) + label.PadRight(20);

        private static string D(double value) => value.ToString("0.000000000000E+00", CultureInfo.InvariantCulture).Replace('E', 'D').PadLeft(19);

        [Fact]
        public void Version2NavigationFileIsRead()
        {
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".24n");
            File.WriteAllLines(path, new[]
            {
                Header("     2.00           N: GPS NAV DATA", "RINEX VERSION / TYPE"),
                Header("TESTGEN             TEST                20240305 120000", "PGM / RUN BY / DATE"),
                Header("  " + "  0.1118D-07" + "  0.7451D-08" + " -0.5960D-07" + " -0.5960D-07", "ION ALPHA"),
                Header("    18", "LEAP SECONDS"),
                Header(string.Empty, "END OF HEADER"),
                " 5 24  3  5 12  0  0.0" + D(-8.397013880312E-04) + D(-1.659827830736E-11) + D(0),
                "   " + D(91) + D(93.40625) + D(1.160405478399E-09) + D(0.1620923048),
                "   " + D(-6.0535967350E-06) + D(6.267404183745E-03) + D(6.521120667458E-06) + D(5153.65489006),
                "   " + D(216000) + D(-2.421438694E-08) + D(0.3292370034) + D(-5.960464477539E-08),
                "   " + D(1.115416631) + D(326.59375) + D(2.069587263) + D(-6.383123025E-09),
                "   " + D(3.071556514E-10) + D(1) + D(2304) + D(0),
                "   " + D(2) + D(0) + D(-1.396983861923E-08) + D(91),
                "   " + D(208800) + D(4) + D(0) + D(0),
            });

            var message = (GpsNavigationMessage)new RinexParser().Load(path);
            File.Delete(path);

            Assert.Equal(18, message.LeapSeconds);
            Assert.Equal(1.118e-8, message.IonoA0, 15);
            GpsNavigationMessageRecord record = Assert.Single(message.Records);
            Assert.Equal(5, record.Prn);
            Assert.Equal(new DateTime(2024, 3, 5, 12, 0, 0), record.Epoch);
            Assert.Equal(-8.397013880312E-04, record.SvClockBias, 15);
            Assert.Equal(5153.65489006, record.SqrtA, 8);
            Assert.Equal(216000, record.Toe);
            Assert.Equal(2304, record.GpsWeek);
            Assert.Equal(91, record.Iodc);
            Assert.Equal(4, record.FitInterval);
        }

        [Fact]
        public void Version4NavigationFileWrittenIsReadBack()
        {
            var message = new Melmevo.Gnss.Rinex.V4.NavigationMessage { FormatVersion = 4.01, FileType = FileType.Navigation, SatelliteSystem = SatelliteSystem.GPS, CreatingProgram = "test", LeapSeconds = 18 };
            message.NavigationMessageRecords.Add(new GpsLNavNavigationMessageRecord
            {
                SatellitePRN = 12, NavigationMessageType = Melmevo.Gnss.Rinex.V4.NavigationMessageType.LNAV, TimeOfClock = new DateTime(2024, 3, 5, 14, 0, 0),
                SvClockBias = 1.5e-4, SquareRootA = 5153.7, E_Eccentricity = 0.0123, TimeOfEphemeris = 223200, GpsWeekNumberContinuous = 2304, SvHealth = 0, FitInterval = 4,
            });
            // RinexWriter creates the folders of the path part by part, so the path is relative.
            string path = Path.Combine("rinex-" + Guid.NewGuid().ToString("N"), "nav.rnx");

            Assert.True(Melmevo.Gnss.Rinex.RinexWriter.WriteRinexMessageToFile(path, message));
            var read = (Melmevo.Gnss.Rinex.V4.NavigationMessage)new RinexParser().Load(path);
            Directory.Delete(Path.GetDirectoryName(path), true);

            Assert.Equal(18, read.LeapSeconds);
            var record = (GpsLNavNavigationMessageRecord)read.NavigationMessageRecords.Single();
            Assert.Equal(12, record.SatellitePRN);
            Assert.Equal(new DateTime(2024, 3, 5, 14, 0, 0), record.TimeOfClock);
            Assert.Equal(1.5e-4, record.SvClockBias, 15);
            Assert.Equal(5153.7, record.SquareRootA, 9);
            Assert.Equal(223200, record.TimeOfEphemeris);
            Assert.Equal(2304, record.GpsWeekNumberContinuous);
        }

        [Fact]
        public void UnsupportedVersionGivesNull()
        {
            var stream = new MemoryStream(System.Text.Encoding.ASCII.GetBytes(Header("     3.04           N: GNSS NAV DATA    G", "RINEX VERSION / TYPE") + "\n"));
            Assert.Null(new RinexParser().Parse(stream));
        }
    }
}

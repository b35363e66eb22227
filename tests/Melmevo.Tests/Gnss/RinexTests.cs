using System;
using System.Globalization;
using System.IO;
using System.Linq;
using Melmevo.Gnss.Rinex;
using Melmevo.Gnss.Rinex.V2;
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
        public void Version2ObservationFileWrittenIsReadBack()
        {
            var gps5 = Tuple.Create(SatelliteSystem.GPS, 5);
            var gps12 = Tuple.Create(SatelliteSystem.GPS, 12);
            var data = new ObservationData
            {
                GeneratingProgram = "test", RunBy = "lab", Timestamp = new DateTime(2024, 3, 5, 12, 0, 0), Observer = "obs", Agency = "agency", MarkerName = "mark",
                RecorderId = "1", RecorderType = "rx", RecorderVersion = "1.0", AntennaId = "2", AntennaType = "ant",
                ApproximatePosition = Tuple.Create(3978606.1853, -8652.2099, 4968446.1564), AntennaDelta = Tuple.Create(0.1, 0.0, 0.0),
                WavelengthFactorL1 = 1, WavelengthFactorL2 = 1, Interval = 1,
                ObservationTypes = new[] { Tuple.Create(ObservationType.Pseudorange, 1), Tuple.Create(ObservationType.Phase, 1) },
                FirstObservationTime = new DateTime(2024, 3, 5, 12, 0, 0),
                Satellites = new[] { Tuple.Create(SatelliteSystem.GPS, 5, new[] { 1, 1 }), Tuple.Create(SatelliteSystem.GPS, 12, new[] { 1, 1 }) },
            };
            var record = new ObservationDataRecord { Epoch = new DateTime(2024, 3, 5, 12, 0, 1), Satellites = new[] { gps5, gps12 }, ClockOffset = 0.000123 };
            record.Observables.Add(gps5, new[] { 21000123.456, 110355321.789 });
            record.Observables.Add(gps12, new[] { 23500456.125, 123493111.5 });

            var stream = new MemoryStream();
            using (var writer = new ObservationDataV2Writer(stream))
            {
                writer.WriteHeader(data);
                writer.WriteRecord(record);
            }

            var read = (ObservationData)new RinexParser().Parse(new MemoryStream(stream.ToArray()));

            Assert.Equal(new DateTime(2024, 3, 5, 12, 0, 0), read.FirstObservationTime);
            Assert.Equal(ObservationType.Phase, read.ObservationTypes.Last().Item1);
            ObservationDataRecord readRecord = Assert.Single(read.Records);
            Assert.Equal(record.Epoch, readRecord.Epoch);
            Assert.Equal(0.000123, readRecord.ClockOffset, 9);
            Assert.Equal(new[] { 23500456.125, 123493111.5 }, readRecord.Observables[gps12]);
        }

        // 18 observation types span two header lines and four data lines a satellite; 24 satellites span two epoch lines.
        [Fact]
        public void Version2ObservationFileWithManyTypesAndSatellitesIsReadBack()
        {
            ObservationType[] letters = { ObservationType.Pseudorange, ObservationType.Phase, ObservationType.Doppler, ObservationType.SignalStrength, ObservationType.PseudorangeP };
            var types = Enumerable.Range(0, 18).Select(i => Tuple.Create(letters[i % 5], (i / 5) + 1)).ToArray();
            var satellites = Enumerable.Range(1, 24).Select(prn => Tuple.Create(SatelliteSystem.GPS, prn)).ToArray();
            var data = new ObservationData
            {
                GeneratingProgram = "test", RunBy = "lab", Observer = "obs", Agency = "agency", MarkerName = "mark", RecorderId = "1", RecorderType = "rx", RecorderVersion = "1.0", AntennaId = "2", AntennaType = "ant",
                ApproximatePosition = Tuple.Create(0.0, 0.0, 0.0), AntennaDelta = Tuple.Create(0.0, 0.0, 0.0), ObservationTypes = types,
                Satellites = satellites.Select(s => Tuple.Create(s.Item1, s.Item2, Enumerable.Range(1, 18).ToArray())).ToArray(),
            };
            var record = new ObservationDataRecord { Epoch = new DateTime(2024, 3, 5, 12, 0, 1), Satellites = satellites, ClockOffset = 0.000123 };
            foreach (var satellite in satellites)
            {
                record.Observables.Add(satellite, Enumerable.Range(0, 18).Select(i => 21000000.125 + (satellite.Item2 * 1000) + i).ToArray());
            }

            var stream = new MemoryStream();
            using (var writer = new ObservationDataV2Writer(stream))
            {
                writer.WriteHeader(data);
                writer.WriteRecord(record);
            }

            var read = (ObservationData)new RinexParser().Parse(new MemoryStream(stream.ToArray()));

            Assert.Equal(types, read.ObservationTypes);
            Assert.Equal(Enumerable.Range(1, 18), read.Satellites[23].Item3);
            ObservationDataRecord readRecord = Assert.Single(read.Records);
            Assert.Equal(satellites, readRecord.Satellites);
            Assert.Equal(0.000123, readRecord.ClockOffset, 9);
            Assert.Equal(record.Observables[satellites[23]], readRecord.Observables[satellites[23]]);
        }

        [Fact]
        public void Version2ObservationEpochWithoutClockOffsetIsRead()
        {
            var stream = new MemoryStream(System.Text.Encoding.ASCII.GetBytes(string.Join("\n",
                Header("     2.11           OBSERVATION DATA    G (GPS)", "RINEX VERSION / TYPE"),
                Header("     2    C1    L1", "# / TYPES OF OBSERV"),
                Header(string.Empty, "END OF HEADER"),
                " 24  3  5 12  0  1.0000000  0  1G05",
                "  21000123.456 7 110355321.789 7") + "\n"));

            var read = (ObservationData)new RinexParser().Parse(stream);

            ObservationDataRecord record = Assert.Single(read.Records);
            Assert.Equal(new[] { 21000123.456, 110355321.789 }, record.Observables[Tuple.Create(SatelliteSystem.GPS, 5)]);
        }

        // A header whose lines stop after their label, an ionosphere record, an LNAV ephemeris whose C_rs is negative,
        // and a CNAV ephemeris ending the file.
        [Fact]
        public void Version4NavigationFileWithSeveralRecordKindsIsRead()
        {
            var stream = new MemoryStream(System.Text.Encoding.ASCII.GetBytes(string.Join("\n",
                Header("     4.01           N: GNSS NAV DATA    G", "RINEX VERSION / TYPE"),
                new string(' ', 60) + "END OF HEADER",
                "> ION G01 LNAV",
                "    2024 03 05 00 00 00" + D(1.118e-8) + D(7.451e-9) + D(-5.96e-8),
                "    " + D(-5.96e-8) + D(88064) + D(0) + D(-196608),
                "    " + D(65536) + D(0),
                "> EPH G05 LNAV",
                "G05 2024 03 05 14 00 00" + D(-8.397e-4) + D(-1.66e-11) + D(0),
                "    " + D(91) + D(-12.5) + D(4.5e-9) + D(0.16),
                "    " + D(-6.05e-6) + D(0.0063) + D(6.5e-6) + D(5153.65),
                "    " + D(223200) + D(-2.4e-8) + D(0.33) + D(-6e-8),
                "    " + D(0.96) + D(326.6) + D(2.07) + D(-6.4e-9),
                "    " + D(3.1e-10) + D(1) + D(2304) + D(0),
                "    " + D(2) + D(0) + D(-1.4e-8) + D(91),
                "    " + D(216000) + D(4),
                "> EPH G07 CNAV",
                "G07 2024 03 05 14 00 00" + D(1.5e-4) + D(0) + D(0),
                "    " + D(0) + D(25.5) + D(4.5e-9) + D(0.2),
                "    " + D(1e-6) + D(0.01) + D(1e-6) + D(5153.7),
                "    " + D(223200) + D(0) + D(1.1) + D(0),
                "    " + D(0.95) + D(300) + D(0.5) + D(-8e-9),
                "    " + D(0) + D(0) + D(0) + D(0),
                "    " + D(0) + D(0) + D(0) + D(0),
                "    " + D(0) + D(0) + D(0) + D(0),
                "    " + D(216000) + D(2304)) + "\n"));

            var records = ((Melmevo.Gnss.Rinex.V4.NavigationMessage)new RinexParser().Parse(stream)).NavigationMessageRecords.Where(r => r != null).ToList();

            Assert.Equal(2, records.Count);
            var lnav = Assert.IsType<GpsLNavNavigationMessageRecord>(records[0]);
            Assert.Equal(5, lnav.SatellitePRN);
            Assert.Equal(91, lnav.IssueOfDataEphemeris);
            Assert.Equal(-12.5, lnav.C_rs);
            var cnav = Assert.IsType<GpsCNavNavigationMessageRecord>(records[1]);
            Assert.Equal(7, cnav.SatellitePRN);
            Assert.Equal(2304, cnav.GpsWeekNumberContinuous);
        }

        [Fact]
        public void Version4NavigationFileIsWrittenToANewFolderOfAnAbsolutePath()
        {
            var message = new Melmevo.Gnss.Rinex.V4.NavigationMessage { FormatVersion = 4.01, FileType = FileType.Navigation, SatelliteSystem = SatelliteSystem.GPS, CreatingProgram = "test" };
            string folder = Path.Combine(Path.GetTempPath(), "rinex-" + Guid.NewGuid().ToString("N"));

            Assert.True(Melmevo.Gnss.Rinex.RinexWriter.WriteRinexMessageToFile(Path.Combine(folder, "nav.rnx"), message));
            Assert.True(File.Exists(Path.Combine(folder, "nav.rnx")));
            Directory.Delete(folder, true);
        }

        [Fact]
        public void UnsupportedVersionGivesNull()
        {
            var stream = new MemoryStream(System.Text.Encoding.ASCII.GetBytes(Header("     3.04           N: GNSS NAV DATA    G", "RINEX VERSION / TYPE") + "\n"));
            Assert.Null(new RinexParser().Parse(stream));
        }
    }
}

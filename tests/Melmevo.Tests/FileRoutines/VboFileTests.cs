using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Melmevo.FileRoutines;
using Melmevo.FileRoutines.MelmevoDataFile;
using Xunit;

namespace Melmevo.Tests.FileRoutines
{
    public class VboFileTests : IDisposable
    {
        private readonly string folder = Path.Combine(Path.GetTempPath(), "fra-vbo-" + Guid.NewGuid().ToString("N"));

        public VboFileTests() => Directory.CreateDirectory(folder);

        public void Dispose() => Directory.Delete(folder, true);

        private string Write(string name, string columns, params string[] rows)
        {
            string path = Path.Combine(folder, name);
            System.IO.File.WriteAllText(path,
                "File created on 13/12/2026 @ 10:15:00\r\n\r\n[header]\r\nsatellites\r\ntime\r\nlatitude\r\nlongitude\r\nvelocity kmh\r\nbrake pressure\r\n\r\n" +
                "[channel units]\r\n\r\n\r\n\r\n\r\n\r\nbar\r\n\r\n[comments]\r\nTrack day\r\n\r\n" + columns + "[data]\r\n" + string.Join("\r\n", rows) + "\r\n");
            return path;
        }

        private static ParsedData LoadNow(string path, out LoadDataFile loader)
        {
            ParsedData data = null;
            loader = new LoadDataFile(path, (RequiredChannel)(-1), RequiredCalculatedChannel.Distance, false, ref data, true, false, false, null);
            return data;
        }

        [Fact]
        public void VboReaderLoadsAFileAndSavesItBack()
        {
            string path = Write("run.vbo", "[column names]\r\nsats time lat long velocity brake_pressure\r\n\r\n",
                "136 101530.00 +03119.09973 +00058.49637 036.000 1.5",
                "008 101531.00 +03119.09980 +00058.49600 072.000 2.5");
            var reader = new VBOReader(path);
            var loaded = new ManualResetEventSlim();
            reader.LoadComplete += (s, e) => loaded.Set();

            Assert.True(reader.Load());
            Assert.True(loaded.Wait(10000));
            ParsedData data = reader.FileData;
            Assert.Equal(2, data.Details.LineCount);
            Assert.Equal(8, data.Data.Satellites[0]);
            Assert.Equal(1, data.Data.Dgps[0]);
            Assert.Equal(36930.0, (double)data.Data.UtcTime[0], 6);
            Assert.Equal(-58.49637, (double)data.Data.LongitudeMinutes[0], 6);
            Assert.Equal("bar", data.Data.Can[0].Units);
            Assert.Equal(1.0, data.Details.LogRateHz);

            var saved = new ManualResetEventSlim();
            reader.Save(() => saved.Set());
            Assert.True(saved.Wait(10000));
            ParsedData again = LoadNow(path, out _);
            Assert.Equal(2, again.Details.LineCount);
            Assert.Equal(136, again.Data.Satellites[0] | (again.Data.Dgps[0] << 7));
            Assert.Equal(2.5, (double)again.Data.Can[0].Data[1], 6);
            Assert.Equal("Track day", again.Details.Comments.Lines[0]);
            // 36 then 72 km/h over one second: 15 m at the mean speed.
            Assert.Equal(15.0, (double)again.CalculatedData.DistanceMetres[1], 6);
        }

        [Fact]
        public void MissingColumnNamesIsReportedAsAnError()
        {
            string path = Write("bad.vbo", string.Empty, "008 101530.00 +03119.09973 +00058.49637 036.000 1.5");

            ParsedData data = LoadNow(path, out LoadDataFile loader);

            Assert.Null(data);
            Assert.IsType<InvalidDataException>(loader.Error);
        }

        [Fact]
        public void RowRepeatingATimeReplacesThePreviousRowAndShortRowsAreSkipped()
        {
            string path = Write("dup.vbo", "[column names]\r\nsats time lat long velocity brake_pressure\r\n\r\n",
                "008 101530.00 +03119.09973 +00058.49637 036.000 1.5",
                "008 101530.00 +03119.09973 +00058.49637 040.000 1.7",
                "008 101531.00 +03119.09973",
                "008 101532.00 +03119.09973 +00058.49637 044.000 1.9");

            ParsedData data = LoadNow(path, out _);

            Assert.Equal(2, data.Details.LineCount);
            Assert.Equal(40.0, (double)data.Data.SpeedKilometresPerHour[0], 6);
            Assert.Equal(2, data.Data.Can[0].Data.Count);
        }

        [Fact]
        public void CsvExportWritesVerticalVelocityInTheUnitOfItsUnitRow()
        {
            string path = Path.Combine(folder, "climb.vbo");
            System.IO.File.WriteAllText(path,
                "File created on 13/12/2026 @ 10:15:00\r\n\r\n[header]\r\nsatellites\r\ntime\r\nlatitude\r\nlongitude\r\nvelocity kmh\r\nvertical velocity kmh\r\n\r\n" +
                "[column names]\r\nsats time lat long velocity vert-vel\r\n\r\n[data]\r\n008 101530.00 +03119.09973 +00058.49637 036.000 +016.093\r\n");
            string csv = Path.Combine(folder, "climb.csv");

            MelmevoDataFile.SaveToCsv(new List<ParsedData> { LoadNow(path, out _) }, csv);

            // The unit row gives the user's speed unit, km/h by default: 16.093 km/h, not 10 mph.
            string[] lines = System.IO.File.ReadAllLines(csv);
            string separator = Thread.CurrentThread.CurrentUICulture.TextInfo.ListSeparator;
            int column = Array.IndexOf(lines[Array.IndexOf(lines, "[Column name]") + 1].Split(new[] { separator }, StringSplitOptions.None), "Vertical_velocity");
            Assert.Equal(16.093, double.Parse(lines[lines.Length - 1].Split(new[] { separator }, StringSplitOptions.None)[column]), 3);
        }
    }
}

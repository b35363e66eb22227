using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace Melmevo.FileRoutines.MelmevoDataFile
{
    public partial class MelmevoDataFile
    {
        /// <summary>
        /// Runs SaveToVbo on a BackgroundWorker; saveComplete gets the path when the file exists
        /// afterwards, otherwise an empty string.
        /// </summary>
        public static void SaveToVboAsync(ParsedData file, string saveFileName, Action<string> saveComplete, Action<double> progressCallBack, Func<bool> cancelRequested)
        {
            var bw = new BackgroundWorker();
            bw.DoWork += (s, e) => SaveToVbo(file, saveFileName, progressCallBack, cancelRequested);
            bw.RunWorkerCompleted += (s, e) => saveComplete?.Invoke(e.Error == null && System.IO.File.Exists(saveFileName) ? saveFileName : string.Empty);
            bw.RunWorkerAsync();
        }

        /// <summary>
        /// Writes samples as a new VBO file (the details of file for its header) on a
        /// BackgroundWorker; saveComplete gets the path when the file exists afterwards, otherwise
        /// an empty string.
        /// </summary>
        public static void SaveToVboAsync(ParsedData file, IEnumerable<Sample> samples, string saveFileName, Action<string> saveComplete)
        {
            var bw = new BackgroundWorker();
            bw.DoWork += (s, e) => SaveToVbo(file, samples, saveFileName, true, null, null, null, false);
            bw.RunWorkerCompleted += (s, e) => saveComplete?.Invoke(e.Error == null && System.IO.File.Exists(saveFileName) ? saveFileName : string.Empty);
            bw.RunWorkerAsync();
        }

        /// <summary>
        /// Writes the file back in VBO form: creation line, [header], [channel units], [comments],
        /// the extra sections, [column names] and the [data] rows, overwriting saveFileName.
        /// </summary>
        public static void SaveToVbo(ParsedData file, string saveFileName, Action<double> progressCallBack = null, Func<bool> cancelRequested = null)
        {
            var data = file.Data ?? new File.Data();
            var details = file.Details ?? new File.Details();
            var columns = new List<(string Name, string Column, string Unit, Func<int, string> Value)>();
            var inv = CultureInfo.InvariantCulture;

            if (data.Satellites != null)
                columns.Add(("satellites", "sats", "num", i => (data.Satellites[i]
                    | Flag(data.DualAntenna, i, 0x20) | Flag(data.BrakeTrigger, i, 0x40) | Flag(data.Dgps, i, 0x80) | Flag(data.WavFile, i, 0x100)).ToString("000", inv)));
            if (data.UtcTime != null)
                columns.Add(("time", "time", "hhmmss.ss", i => ToVboTime(data.UtcTime[i])));
            if (data.LatitudeMinutes != null)
                columns.Add(("latitude", "lat", "min", i => ((double)data.LatitudeMinutes[i]).ToString("+00000.000000;-00000.000000", inv)));
            if (data.LongitudeMinutes != null)
                columns.Add(("longitude", "long", "min", i => (-(double)data.LongitudeMinutes[i]).ToString("+00000.000000;-00000.000000", inv)));
            if (data.SpeedKilometresPerHour != null)
                columns.Add(("velocity kmh", "velocity", "km/h", i => ((double)data.SpeedKilometresPerHour[i]).ToString("000.000", inv)));
            if (data.Heading != null)
                columns.Add(("heading", "heading", "deg", i => ((double)data.Heading[i]).ToString("000.00", inv)));
            if (data.HeightMetres != null)
                columns.Add(("height", "height", "m", i => ((double)data.HeightMetres[i]).ToString("+00000.00;-00000.00", inv)));
            if (data.VerticalVelocityKilometresPerHour != null)
                columns.Add(("vertical velocity kmh", "vert-vel", "km/h", i => ((double)data.VerticalVelocityKilometresPerHour[i]).ToString("+000.000;-000.000", inv)));
            if (data.SpeedQualityKilometresPerHour != null)
                columns.Add(("velocity quality", "vel-qual", "km/h", i => ((double)data.SpeedQualityKilometresPerHour[i]).ToString("000.000", inv)));
            if (data.TriggerEventTimeSeconds != null)
                columns.Add(("event 1 time", "event-1", "s", i => ((double)data.TriggerEventTimeSeconds[i]).ToString("0.000000", inv)));
            if (data.GpsSatellites != null)
                columns.Add(("gps_sats", "gps_sats", "num", i => data.GpsSatellites[i].ToString("000", inv)));
            if (data.GlonassSatellites != null)
                columns.Add(("glonass_sats", "glonass_sats", "num", i => data.GlonassSatellites[i].ToString("000", inv)));
            if (data.GpsLongitudinalAcceleration != null)
                columns.Add(("long accel g", "longacc", "g", i => ((double)data.GpsLongitudinalAcceleration[i]).ToString("+00.00;-00.00", inv)));
            if (data.GpsLateralAcceleration != null)
                columns.Add(("lat accel g", "latacc", "g", i => ((double)data.GpsLateralAcceleration[i]).ToString("+00.00;-00.00", inv)));
            if (data.SolutionType != null)
                columns.Add(("solution type", "Solution_Type", "-", i => ((int)data.SolutionType[i]).ToString(inv)));
            if (data.AviFiles?.FileIndex != null)
                columns.Add(("avifileindex", "avifileindex", "-", i => data.AviFiles.FileIndex[i].ToString("0000", inv)));
            if (data.AviFiles?.SyncTime != null)
                columns.Add(("avisynctime", "avisynctime", "ms", i => data.AviFiles.SyncTime[i].ToString("000000000", inv)));
            foreach (var can in data.Can ?? new List<File.CanData>())
            {
                var c = can;
                columns.Add((c.Name, c.Name.Replace(' ', '_'), string.IsNullOrEmpty(c.Units) ? "-" : c.Units, i => ((double)c.Data[i]).ToString("R", inv)));
            }

            int count = details.LineCount;
            using (var writer = new StreamWriter(saveFileName, false, VboFileReader.FileEncoding))
            {
                writer.WriteLine(string.IsNullOrEmpty(details.CreationDateTime)
                    ? "File created on " + DateTime.Now.ToString("dd/MM/yyyy @ HH:mm:ss", inv) : details.CreationDateTime);
                writer.WriteLine();
                WriteSection(writer, "[header]", columns.Select(c => c.Name));
                WriteSection(writer, "[channel units]", columns.Select(c => c.Unit));
                if (details.Comments != null) WriteSection(writer, "[comments]", details.Comments.Lines);
                foreach (var section in details.ExtraSections ?? new List<File.Section>())
                    WriteSection(writer, section.Name, section.Lines);
                WriteSection(writer, "[column names]", new[] { string.Join(" ", columns.Select(c => c.Column)) });
                writer.WriteLine("[data]");

                var row = new StringBuilder();
                for (int i = 0; i < count; i++)
                {
                    if (cancelRequested != null && cancelRequested()) break;
                    row.Clear();
                    foreach (var c in columns)
                    {
                        if (row.Length > 0) row.Append(' ');
                        row.Append(c.Value(i));
                    }
                    writer.WriteLine(row.ToString());
                    progressCallBack?.Invoke((i + 1) * 100.0 / count);
                }
            }
        }

        private static int Flag(List<byte> flags, int index, int bit) => flags != null && flags.Count > index && flags[index] != 0 ? bit : 0;

        /// <summary>Seconds since midnight as "hhmmss.ss", e.g. 36930.5 is "101530.50".</summary>
        private static string ToVboTime(double seconds)
        {
            int hours = (int)(seconds / 3600);
            int minutes = (int)((seconds - hours * 3600) / 60);
            double rest = seconds - hours * 3600 - minutes * 60;
            return (hours * 10000 + minutes * 100 + rest).ToString("000000.00", CultureInfo.InvariantCulture);
        }

        private static void WriteSection(TextWriter writer, string name, IEnumerable<string> lines)
        {
            writer.WriteLine(name);
            foreach (var line in lines) writer.WriteLine(line);
            writer.WriteLine();
        }
    }
}

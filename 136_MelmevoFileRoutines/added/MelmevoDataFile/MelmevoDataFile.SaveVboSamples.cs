using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Melmevo.DataSource;

namespace Melmevo.FileRoutines.MelmevoDataFile
{
    public partial class MelmevoDataFile
    {
        /// <summary>
        /// The standard channels a VBO file holds, in the order they are written: the channel, its
        /// [header] name, [column names] token, unit and value format. The sample's value is
        /// written as it is, except the time (hhmmss.ss) and the longitude (positive west in the file).
        /// </summary>
        private static readonly (VBoxChannel Channel, string Name, string Column, string Unit, Func<double, string> Format)[] VboStandardColumns =
        {
            (VBoxChannel.Satellites, "satellites", "sats", "num", v => ((int)v).ToString("000", CultureInfo.InvariantCulture)),
            (VBoxChannel.Time, "time", "time", "hhmmss.ss", v => ToVboTime(v)),
            (VBoxChannel.Latitude, "latitude", "lat", "min", v => v.ToString("+00000.000000;-00000.000000", CultureInfo.InvariantCulture)),
            (VBoxChannel.Longitude, "longitude", "long", "min", v => (-v).ToString("+00000.000000;-00000.000000", CultureInfo.InvariantCulture)),
            (VBoxChannel.Speed, "velocity kmh", "velocity", "km/h", v => v.ToString("000.000", CultureInfo.InvariantCulture)),
            (VBoxChannel.Heading, "heading", "heading", "deg", v => v.ToString("000.00", CultureInfo.InvariantCulture)),
            (VBoxChannel.Height, "height", "height", "m", v => v.ToString("+00000.00;-00000.00", CultureInfo.InvariantCulture)),
            (VBoxChannel.VerticalVelocity, "vertical velocity kmh", "vert-vel", "km/h", v => v.ToString("+000.000;-000.000", CultureInfo.InvariantCulture)),
            (VBoxChannel.SpeedQuality, "velocity quality", "vel-qual", "km/h", v => v.ToString("000.000", CultureInfo.InvariantCulture)),
            (VBoxChannel.TriggerTimeSec, "event 1 time", "event-1", "s", v => v.ToString("0.000000", CultureInfo.InvariantCulture)),
            (VBoxChannel.GpsSatellites, "gps_sats", "gps_sats", "num", v => ((int)v).ToString("000", CultureInfo.InvariantCulture)),
            (VBoxChannel.GlonassSatellites, "glonass_sats", "glonass_sats", "num", v => ((int)v).ToString("000", CultureInfo.InvariantCulture)),
            (VBoxChannel.LongAccelerationG, "long accel g", "longacc", "g", v => v.ToString("+00.00;-00.00", CultureInfo.InvariantCulture)),
            (VBoxChannel.LatAccelerationG, "lat accel g", "latacc", "g", v => v.ToString("+00.00;-00.00", CultureInfo.InvariantCulture)),
            (VBoxChannel.SolutionType, "solution type", "Solution_Type", "-", v => ((int)v).ToString(CultureInfo.InvariantCulture)),
            (VBoxChannel.VideoFileName, "avifileindex", "avifileindex", "-", v => ((int)v).ToString("0000", CultureInfo.InvariantCulture)),
            (VBoxChannel.VideoSyncTime, "avisynctime", "avisynctime", "ms", v => ((int)v).ToString("000000000", CultureInfo.InvariantCulture)),
        };

        /// <summary>
        /// Saves samples as a VBO file: the header (channels, comments, extra sections) from the
        /// details of <paramref name="file"/>, the rows from <paramref name="samples"/>. Nothing is
        /// written when the samples are null. With <paramref name="doNotWriteHeader"/> only the
        /// rows are written, after what the file already holds.
        /// </summary>
        /// <param name="overwrite">True to start the file afresh, false to add to its end.</param>
        /// <param name="saveComplete">Gets the file name once written (empty when the file is missing).</param>
        /// <param name="cancelRequested">Stops the rows when it returns true.</param>
        /// <param name="progressReportReceiver">Gets the percentage written; returning false stops the rows.</param>
        public static void SaveToVbo(ParsedData file, IEnumerable<Sample> samples, string saveFileName, bool overwrite, Action<string> saveComplete, Func<bool> cancelRequested, Func<double, bool> progressReportReceiver, bool doNotWriteHeader)
        {
            if (samples == null)
            {
                return;
            }

            using (TextWriter writer = new StreamWriter(saveFileName, !overwrite, VboFileReader.FileEncoding))
            {
                if (!doNotWriteHeader)
                {
                    writer.WriteLine(string.IsNullOrEmpty(file?.Details?.CreationDateTime)
                        ? "File created on " + DateTime.Now.ToString("dd/MM/yyyy @ HH:mm:ss", CultureInfo.InvariantCulture) : file.Details.CreationDateTime);
                    writer.WriteLine();
                }

                WriteData(writer, file, samples, p => (cancelRequested == null || !cancelRequested()) && (progressReportReceiver == null || progressReportReceiver(p)), doNotWriteHeader);
            }

            saveComplete?.Invoke(System.IO.File.Exists(saveFileName) ? saveFileName : string.Empty);
        }

        /// <summary>
        /// Writes the VBO sections after the creation line: [header], [channel units], [comments],
        /// the extra sections, [column names] and [data] (left out with
        /// <paramref name="doNotWriteHeader"/>), then one row per sample. The columns are the
        /// standard and CAN channels of the file's details; a value a sample lacks is written as 0.
        /// <paramref name="progressReportReceiver"/> gets the percentage of the file's line count
        /// written and stops the rows by returning false.
        /// </summary>
        public static void WriteData(TextWriter writer, ParsedData file, IEnumerable<Sample> samples, Func<double, bool> progressReportReceiver, bool doNotWriteHeader)
        {
            var details = file.Details ?? new File.Details();
            var standard = VboStandardColumns.Where(c => (details.AvailableChannels & c.Channel) == c.Channel).ToList();
            var can = (details.AvailableCanChannels ?? new List<File.CanChannel>()).ToList();

            if (!doNotWriteHeader)
            {
                WriteSection(writer, "[header]", standard.Select(c => c.Name).Concat(can.Select(c => c.Name)));
                WriteSection(writer, "[channel units]", standard.Select(c => c.Unit).Concat(can.Select(c => string.IsNullOrEmpty(c.Units) ? "-" : c.Units)));
                if (details.Comments != null)
                {
                    WriteSection(writer, "[comments]", details.Comments.Lines);
                }

                foreach (var section in details.ExtraSections ?? new List<File.Section>())
                {
                    WriteSection(writer, section.Name, section.Lines);
                }

                WriteSection(writer, "[column names]", new[] { string.Join(" ", standard.Select(c => c.Column).Concat(can.Select(c => c.Name.Replace(' ', '_')))) });
                writer.WriteLine("[data]");
            }

            int written = 0;
            foreach (var sample in samples)
            {
                var values = new List<string>();
                foreach (var column in standard)
                {
                    double value = StandardValue(sample, column.Channel);
                    if (column.Channel == VBoxChannel.Satellites)
                    {
                        // The status bits travel in the satellites value, as the reader takes them apart.
                        value = (int)value | (StandardValue(sample, VBoxChannel.DualAntenna) != 0 ? 0x20 : 0)
                            | (StandardValue(sample, VBoxChannel.BrakeTrigger) != 0 ? 0x40 : 0)
                            | (StandardValue(sample, VBoxChannel.Dgps) != 0 ? 0x80 : 0);
                    }

                    values.Add(column.Format(value));
                }

                foreach (var channel in can)
                {
                    var found = sample.CanChannels?.Channels.FirstOrDefault(c => string.Equals(c.Name, channel.Name, StringComparison.OrdinalIgnoreCase));
                    values.Add((found == null || double.IsNaN(found.Value) ? 0 : found.Value).ToString("R", CultureInfo.InvariantCulture));
                }

                writer.WriteLine(string.Join(" ", values));
                written++;

                if (progressReportReceiver != null && details.LineCount > 0
                    && !progressReportReceiver(Math.Min(100.0, written * 100.0 / details.LineCount)))
                {
                    break;
                }
            }
        }

        private static double StandardValue(Sample sample, VBoxChannel channel)
        {
            var found = sample.StandardChannels?.Channels.FirstOrDefault(c => c.StandardChannel == channel);
            return found == null ? 0 : found.Value;
        }
    }
}

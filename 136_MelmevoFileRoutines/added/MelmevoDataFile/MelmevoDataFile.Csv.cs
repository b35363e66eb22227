using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using Melmevo.DataSource;

namespace Melmevo.FileRoutines.MelmevoDataFile
{
    public partial class MelmevoDataFile
    {
        /// <summary>
        /// The satellite count with its status bits as one VBO satellites value: 0x20 dual
        /// antenna, 0x40 brake trigger, 0x80 DGPS.
        /// </summary>
        private static byte GetSatellites(File.Data data, int index)
        {
            return (byte)(data.Satellites[index] | Flag(data.DualAntenna, index, 0x20) | Flag(data.BrakeTrigger, index, 0x40) | Flag(data.Dgps, index, 0x80));
        }

        /// <summary>
        /// Writes a "[Column name]" row from the first sample, then one row per sample, in the same
        /// order as the header. progressReportReceiver gets the percentage of the file's lines
        /// written and stops the export by returning false.
        /// </summary>
        private static void WriteCsvFileData(File.Details sourceFileDetails, TextWriter writer, IEnumerable<Sample> samples, bool includeCalculatedChannels, Func<double, bool> progressReportReceiver)
        {
            var culture = CultureInfo.CurrentCulture;
            int written = 0;
            foreach (var sample in samples)
            {
                if (written == 0)
                {
                    writer.WriteLine("[Column name]");
                    var header = new StringBuilder(BuildHeaderStringForCsv(sample, culture));
                    if (includeCalculatedChannels && sample.CalculatedChannels != null)
                    {
                        foreach (var c in sample.CalculatedChannels.Channels)
                            header.Append(culture.TextInfo.ListSeparator).Append(c.Name).Append(" (").Append(c.Units).Append(')');
                    }
                    writer.WriteLine(header.ToString());
                }

                var row = new StringBuilder(BuildValueStringForCsvInUserUnit(sample, culture));
                if (includeCalculatedChannels && sample.CalculatedChannels != null)
                {
                    foreach (var c in sample.CalculatedChannels.Channels)
                        row.Append(culture.TextInfo.ListSeparator).Append(c.Value.ToString(culture));
                }
                writer.WriteLine(row.ToString());
                written++;

                if (progressReportReceiver != null && sourceFileDetails.LineCount > 0
                    && !progressReportReceiver(Math.Min(100.0, written * 100.0 / sourceFileDetails.LineCount)))
                    break;
            }
        }
    }
}

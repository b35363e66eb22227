using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using Melmevo.DataSource;
using Melmevo.FileRoutines.MelmevoDataFile.File;
using CanChannel = Melmevo.FileRoutines.MelmevoDataFile.File.CanChannel;

namespace Melmevo.FileRoutines.MelmevoDataFile
{
    /// <summary>
    /// Reads a VBO text file into ParsedData: the "File created on" line, the bracketed header
    /// sections, then the [data] rows, one value per column named in [column names].
    /// </summary>
    internal static class VboFileReader
    {
        internal static readonly Encoding FileEncoding = Encoding.GetEncoding(1252);

        /// <summary>
        /// Sections kept in Details by name; any other section before [data] goes to ExtraSections.
        /// </summary>
        private static readonly string[] knownSections = { "[header]", "[channel units]", "[comments]", "[column names]", "[data]" };

        internal static ParsedData Read(string fileName, RequiredChannel required, Action<int> progress = null, Func<bool> cancelled = null)
        {
            var fi = new FileInfo(fileName);
            var result = new ParsedData();
            var details = result.Details;
            details.TheFile = fi;
            details.ExtraSections = new List<Section>();
            var sections = new List<Section>();
            long total = Math.Max(1, fi.Length), read = 0;
            int lastPercent = -1;

            using (var reader = new StreamReader(fi.FullName, FileEncoding))
            {
                string line;
                Section current = null;
                while ((line = reader.ReadLine()) != null)
                {
                    read += line.Length + 2;
                    line = line.Replace('\t', ' ').TrimEnd();
                    if (line.StartsWith("["))
                    {
                        TrimTrailingBlankLines(current);
                        if (line.ToLowerInvariant() == "[data]")
                            break;
                        current = new Section(line);
                        sections.Add(current);
                    }
                    else if (current != null)
                    {
                        // Blank lines are kept (a channel without units has a blank units line)
                        // and only those before the next section are dropped.
                        current.Lines.Add(line);
                    }
                    else if (line.ToLowerInvariant().Contains("file created on"))
                    {
                        details.CreationDateTime = line;
                    }
                }

                if (line == null)
                    throw new InvalidDataException("No [data] section in " + fi.Name);

                var columnSection = sections.FirstOrDefault(s => s.Name.ToLowerInvariant() == "[column names]");
                if (columnSection == null || columnSection.Lines.Count == 0)
                    throw new InvalidDataException("No [column names] section in " + fi.Name);

                string[] columns = columnSection.Lines[0].Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                var headerSection = sections.FirstOrDefault(s => s.Name.ToLowerInvariant() == "[header]");
                var unitsSection = sections.FirstOrDefault(s => s.Name.ToLowerInvariant() == "[channel units]");
                details.Comments = sections.FirstOrDefault(s => s.Name.ToLowerInvariant() == "[comments]");
                foreach (var s in sections.Where(s => !knownSections.Contains(s.Name.ToLowerInvariant())))
                    details.ExtraSections.Add(s);

                var avi = sections.FirstOrDefault(s => s.Name.ToLowerInvariant() == VBOReader.AVISectionName);
                if (avi != null && avi.Lines.Count > 0)
                {
                    details.AVIFileBase = avi.Lines[0];
                    details.AVIFileExtension = avi.Lines.Count > 1 ? avi.Lines[1] : "avi";
                }

                var columnReaders = BuildColumns(result, columns, headerSection, unitsSection, required);

                var data = result.Data;
                double lastTime = -1;
                int utcColumn = Array.FindIndex(columns, c => c.ToLowerInvariant() == "time");
                while ((line = reader.ReadLine()) != null)
                {
                    read += line.Length + 2;
                    if (cancelled != null && cancelled()) return null;
                    var values = line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                    if (values.Length < columns.Length) continue;

                    // A row repeating the previous row's time replaces it, so the later row wins.
                    if (utcColumn != -1)
                    {
                        double time = ParseTime(values[utcColumn]);
                        if (time == lastTime)
                        {
                            foreach (var c in columnReaders) c.RemoveLast();
                            details.LineCount--;
                        }
                        lastTime = time;
                    }

                    foreach (var c in columnReaders) c.Add(values[c.Index]);
                    details.LineCount++;

                    int percent = (int)(read * 100 / total);
                    if (progress != null && percent != lastPercent)
                    {
                        lastPercent = percent;
                        progress(Math.Min(100, percent));
                    }
                }

                if (data.Heading != null && data.Heading.Count > 0)
                {
                    details.FirstHeading = new Melmevo.Core.Heading((double)data.Heading[0]);
                }

                if (data.LatitudeMinutes != null && data.LatitudeMinutes.Count > 0)
                {
                    details.FirstLatitude = data.LatitudeMinutes[0];
                }

                if (data.LongitudeMinutes != null && data.LongitudeMinutes.Count > 0)
                {
                    details.FirstLongitude = data.LongitudeMinutes[0];
                }

                if (data.HeightMetres != null && data.HeightMetres.Count > 0)
                {
                    details.FirstHeight = data.HeightMetres[0];
                }

                if (data.UtcTime != null && data.UtcTime.Count > 0)
                {
                    details.StartUtcTime = data.UtcTime[0];
                    details.EndUtcTime = data.UtcTime[data.UtcTime.Count - 1];
                    if (data.UtcTime.Count > 1)
                    {
                        double span = data.UtcTime[data.UtcTime.Count - 1] - data.UtcTime[0];
                        if (span > 0) details.LogRateHz = Math.Round((data.UtcTime.Count - 1) / span, 2);
                    }
                }
            }

            return result;
        }

        private static void TrimTrailingBlankLines(Section section)
        {
            while (section != null && section.Lines.Count > 0 && section.Lines[section.Lines.Count - 1].Length == 0)
                section.Lines.RemoveAt(section.Lines.Count - 1);
        }

        /// <summary>"hhmmss.ss" to seconds since midnight, e.g. "101530.50" is 36930.5.</summary>
        internal static double ParseTime(string text)
        {
            int dot = text.IndexOf('.');
            if (dot < 0) dot = text.Length;
            text = text.PadLeft(text.Length + Math.Max(0, 6 - dot), '0');
            return double.Parse(text.Substring(0, 2), CultureInfo.InvariantCulture) * 3600
                + double.Parse(text.Substring(2, 2), CultureInfo.InvariantCulture) * 60
                + double.Parse(text.Substring(4), CultureInfo.InvariantCulture);
        }

        internal static double ParseValue(string text) => double.Parse(text, NumberStyles.Float, CultureInfo.InvariantCulture);

        private static List<ColumnReader> BuildColumns(ParsedData result, string[] columns, Section header, Section units, RequiredChannel required)
        {
            var data = result.Data;
            var details = result.Details;
            var readers = new List<ColumnReader>();
            bool Wants(RequiredChannel r) => (required & r) == r;

            for (int i = 0; i < columns.Length; i++)
            {
                string headerName = header != null && header.Lines.Count == columns.Length ? header.Lines[i].Trim() : columns[i];
                string unit = units != null && units.Lines.Count == columns.Length ? units.Lines[i].Trim() : string.Empty;
                if (unit == "-") unit = string.Empty;
                int idx = i;
                // Matched on the [header] name as the older reader did, or the column token without one.
                switch (headerName.ToLowerInvariant())
                {
                    case "sats":
                    case "satellites":
                        if (!Wants(RequiredChannel.Satellites) || data.Satellites != null) break;
                        data.Satellites = new List<byte>(); data.Dgps = new List<byte>(); data.BrakeTrigger = new List<byte>();
                        data.DualAntenna = new List<byte>(); data.WavFile = new List<byte>();
                        details.AvailableChannels |= VBoxChannel.Satellites;
                        readers.Add(new ColumnReader(idx, s =>
                        {
                            int v = int.Parse(s, CultureInfo.InvariantCulture);
                            data.WavFile.Add((byte)((v & 0x100) != 0 ? 1 : 0));
                            data.Dgps.Add((byte)((v & 0x80) != 0 ? 1 : 0));
                            data.BrakeTrigger.Add((byte)((v & 0x40) != 0 ? 1 : 0));
                            data.DualAntenna.Add((byte)((v & 0x20) != 0 ? 1 : 0));
                            data.Satellites.Add((byte)(v & 0x1F));
                        }, () => { data.WavFile.RemoveAt(data.WavFile.Count - 1); data.Dgps.RemoveAt(data.Dgps.Count - 1); data.BrakeTrigger.RemoveAt(data.BrakeTrigger.Count - 1); data.DualAntenna.RemoveAt(data.DualAntenna.Count - 1); data.Satellites.RemoveAt(data.Satellites.Count - 1); }));
                        break;
                    case "time":
                        if (!Wants(RequiredChannel.UtcTime)) break;
                        data.UtcTime = new List<TimeSeconds>();
                        details.AvailableChannels |= VBoxChannel.Time;
                        readers.Add(ColumnReader.For(idx, data.UtcTime, s => ParseTime(s)));
                        break;
                    case "lat":
                    case "latitude":
                        if (!Wants(RequiredChannel.Latitude)) break;
                        data.LatitudeMinutes = new List<LatitudeMinutes>();
                        details.AvailableChannels |= VBoxChannel.Latitude;
                        readers.Add(ColumnReader.For(idx, data.LatitudeMinutes, s => ParseValue(s)));
                        break;
                    case "long":
                    case "longitude":
                        if (!Wants(RequiredChannel.Longitude)) break;
                        data.LongitudeMinutes = new List<LongitudeMinutes>();
                        details.AvailableChannels |= VBoxChannel.Longitude;
                        // The file holds minutes positive west; the data keeps them positive east.
                        readers.Add(ColumnReader.For(idx, data.LongitudeMinutes, s => -ParseValue(s)));
                        break;
                    case "velocity":
                    case "velocity kmh":
                        if (!Wants(RequiredChannel.Speed)) break;
                        data.SpeedKilometresPerHour = new List<SpeedKilometresPerHour>();
                        details.AvailableChannels |= VBoxChannel.Speed;
                        readers.Add(ColumnReader.For(idx, data.SpeedKilometresPerHour, s => ParseValue(s)));
                        break;
                    case "heading":
                        if (!Wants(RequiredChannel.Heading)) break;
                        data.Heading = new List<AngleDegrees>();
                        details.AvailableChannels |= VBoxChannel.Heading;
                        readers.Add(ColumnReader.For(idx, data.Heading, s => ParseValue(s)));
                        break;
                    case "height":
                        if (!Wants(RequiredChannel.Height)) break;
                        data.HeightMetres = new List<DistanceMetres>();
                        details.AvailableChannels |= VBoxChannel.Height;
                        readers.Add(ColumnReader.For(idx, data.HeightMetres, s => ParseValue(s)));
                        break;
                    case "vert-vel":
                    case "vertical velocity kmh":
                        if (!Wants(RequiredChannel.VerticalVelocity)) break;
                        data.VerticalVelocityKilometresPerHour = new List<SpeedKilometresPerHour>();
                        details.AvailableChannels |= VBoxChannel.VerticalVelocity;
                        readers.Add(ColumnReader.For(idx, data.VerticalVelocityKilometresPerHour, s => ParseValue(s)));
                        break;
                    case "velocity quality":
                        if (!Wants(RequiredChannel.SpeedQuality)) break;
                        data.SpeedQualityKilometresPerHour = new List<SpeedKilometresPerHour>();
                        details.AvailableChannels |= VBoxChannel.SpeedQuality;
                        readers.Add(ColumnReader.For(idx, data.SpeedQualityKilometresPerHour, s => ParseValue(s)));
                        break;
                    case "event 1 time":
                        if (!Wants(RequiredChannel.TriggerEventTime)) break;
                        data.TriggerEventTimeSeconds = new List<TimeSeconds>();
                        details.AvailableChannels |= VBoxChannel.TriggerTimeSec;
                        readers.Add(ColumnReader.For(idx, data.TriggerEventTimeSeconds, s => ParseValue(s)));
                        break;
                    case "gps_sats":
                        if (!Wants(RequiredChannel.GpsSatellites)) break;
                        data.GpsSatellites = new List<byte>();
                        details.AvailableChannels |= VBoxChannel.GpsSatellites;
                        readers.Add(ColumnReader.For(idx, data.GpsSatellites, s => (byte)ParseValue(s)));
                        break;
                    case "glonass_sats":
                        if (!Wants(RequiredChannel.GlonassSatellites)) break;
                        data.GlonassSatellites = new List<byte>();
                        details.AvailableChannels |= VBoxChannel.GlonassSatellites;
                        readers.Add(ColumnReader.For(idx, data.GlonassSatellites, s => (byte)ParseValue(s)));
                        break;
                    case "long accel g":
                    case "gps_longacc":
                        if (!Wants(RequiredChannel.GpsLongitudinalAcceleration)) break;
                        data.GpsLongitudinalAcceleration = new List<AccelerationG>();
                        details.AvailableChannels |= VBoxChannel.LongAccelerationG;
                        readers.Add(ColumnReader.For(idx, data.GpsLongitudinalAcceleration, s => ParseValue(s)));
                        break;
                    case "lat accel g":
                    case "gps_latacc":
                        if (!Wants(RequiredChannel.GpsLateralAcceleration)) break;
                        data.GpsLateralAcceleration = new List<AccelerationG>();
                        details.AvailableChannels |= VBoxChannel.LatAccelerationG;
                        readers.Add(ColumnReader.For(idx, data.GpsLateralAcceleration, s => ParseValue(s)));
                        break;
                    case "solution type":
                        if (!Wants(RequiredChannel.SolutionType)) break;
                        data.SolutionType = new List<SolutionType>();
                        details.AvailableChannels |= VBoxChannel.SolutionType;
                        readers.Add(ColumnReader.For(idx, data.SolutionType, s => (SolutionType)(int)ParseValue(s)));
                        break;
                    case "avifileindex":
                    case "avisynctime":
                        if (!Wants(RequiredChannel.AviFiles)) break;
                        if (data.AviFiles == null) data.AviFiles = new ParsedData.AviFileData { BaseName = details.AVIFileBase, FileExtension = details.AVIFileExtension ?? "avi" };
                        var list = new List<int>();
                        if (headerName.ToLowerInvariant() == "avifileindex") { data.AviFiles.FileIndex = list; details.AvailableChannels |= VBoxChannel.VideoFileName; }
                        else { data.AviFiles.SyncTime = list; details.AvailableChannels |= VBoxChannel.VideoSyncTime; }
                        readers.Add(ColumnReader.For(idx, list, s => (int)ParseValue(s)));
                        break;
                    default:
                        if (!Wants(RequiredChannel.Can)) break;
                        if (data.Can == null) data.Can = new List<File.CanData>();
                        var channel = new File.CanData(headerName, unit);
                        data.Can.Add(channel);
                        details.AvailableCanChannels.Add(new CanChannel(headerName, unit));
                        readers.Add(ColumnReader.For(idx, channel.Data, s => ParseValue(s)));
                        break;
                }
            }

            return readers;
        }

        /// <summary>
        /// Adds one column's text to its list, and takes the last entry back off for a repeated row.
        /// </summary>
        private sealed class ColumnReader
        {
            private readonly Action<string> add;
            private readonly Action removeLast;

            internal ColumnReader(int index, Action<string> add, Action removeLast)
            {
                Index = index;
                this.add = add;
                this.removeLast = removeLast;
            }

            internal int Index { get; }

            internal static ColumnReader For<T>(int index, List<T> list, Func<string, T> parse)
            {
                return new ColumnReader(index, s => list.Add(parse(s)), () => list.RemoveAt(list.Count - 1));
            }

            internal void Add(string text) => add(text);

            internal void RemoveLast() => removeLast();
        }
    }
}

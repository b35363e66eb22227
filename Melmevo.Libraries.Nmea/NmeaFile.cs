using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace Melmevo.Libraries.Nmea
{
    /// <summary>
    /// The fixes of an NMEA 0183 log file: one GpsSample per epoch (GGA gives time, position, height, geoid
    /// height and satellites; RMC date, knots and heading; VTG speed in km/h), in the order of the file.
    /// </summary>
    public class NmeaFile
    {
        private readonly List<GpsSample> samples = new List<GpsSample>();

        public NmeaFile(string fileName, NmeaFileOptions options)
        {
            GpsSample current = null;
            DateTime date = DateTime.MinValue;
            foreach (string raw in File.ReadLines(fileName))
            {
                string line = raw.Trim();
                int start = line.IndexOf('$');
                if (start < 0)
                {
                    continue;
                }

                line = line.Substring(start + 1);
                int star = line.IndexOf('*');
                if (star >= 0)
                {
                    if (options.HasFlag(NmeaFileOptions.VerifyChecksum) && !ChecksumMatches(line, star))
                    {
                        continue;
                    }

                    line = line.Substring(0, star);
                }

                string[] fields = line.Split(',');
                if (fields[0].Length < 5)
                {
                    continue;
                }

                string type = fields[0].Substring(fields[0].Length - 3);
                TimeSpan? time = fields.Length > 1 ? ParseTime(fields[1]) : null;
                if (type == "GGA" || type == "RMC")
                {
                    if (time == null)
                    {
                        continue;
                    }

                    if (current == null || current.Time != time.Value)
                    {
                        current = new GpsSample { Time = time.Value, Date = date };
                        samples.Add(current);
                    }
                }

                if (current == null)
                {
                    continue;
                }

                switch (type)
                {
                    case "GGA" when fields.Length > 11:
                        current.Latitude = new Latitude(ParseAngle(fields[2], fields[3], 2));
                        current.Longitude = new Longitude(ParseAngle(fields[4], fields[5], 3));
                        current.Satellites = (int)ParseDouble(fields[7]);
                        current.Height = ParseDouble(fields[9]);
                        current.GeoidHeight = ParseDouble(fields[11]);
                        break;
                    case "RMC" when fields.Length > 9:
                        current.Latitude ??= new Latitude(ParseAngle(fields[3], fields[4], 2));
                        current.Longitude ??= new Longitude(ParseAngle(fields[5], fields[6], 3));
                        current.Knots = ParseDouble(fields[7]);
                        current.Heading = ParseDouble(fields[8]);
                        if (DateTime.TryParseExact(fields[9], "ddMMyy", CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime parsed))
                        {
                            date = parsed;
                            current.Date = parsed;
                        }

                        break;
                    case "VTG" when fields.Length > 7:
                        current.Speed = ParseDouble(fields[7]);
                        break;
                }
            }

            samples.RemoveAll(s => s.Latitude == null || s.Longitude == null);
        }

        /// <summary>The fixes, in the order of the file.</summary>
        public IReadOnlyList<GpsSample> Samples => samples;

        /// <summary>The number of fixes.</summary>
        public int Length => samples.Count;

        /// <summary>The commonest time between two fixes in seconds (0 with fewer than two fixes).</summary>
        public double SamplePeriod
        {
            get
            {
                var steps = samples.Zip(samples.Skip(1), (a, b) => Math.Round((b.Time - a.Time).TotalSeconds, 3))
                                   .Where(step => step > 0)
                                   .GroupBy(step => step)
                                   .OrderByDescending(g => g.Count())
                                   .ThenBy(g => g.Key)
                                   .FirstOrDefault();
                return steps?.Key ?? 0.0;
            }
        }

        private static bool ChecksumMatches(string line, int star)
        {
            byte sum = 0;
            for (int i = 0; i < star; i++)
            {
                sum ^= (byte)line[i];
            }

            return star + 3 <= line.Length
                && byte.TryParse(line.Substring(star + 1, 2), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out byte expected)
                && expected == sum;
        }

        private static TimeSpan? ParseTime(string field)
        {
            if (field.Length < 6 || !double.TryParse(field, NumberStyles.Float, CultureInfo.InvariantCulture, out _))
            {
                return null;
            }

            int hours = int.Parse(field.Substring(0, 2), CultureInfo.InvariantCulture);
            int minutes = int.Parse(field.Substring(2, 2), CultureInfo.InvariantCulture);
            double seconds = double.Parse(field.Substring(4), NumberStyles.Float, CultureInfo.InvariantCulture);
            return new TimeSpan(0, hours, minutes, 0) + TimeSpan.FromTicks((long)Math.Round(seconds * TimeSpan.TicksPerSecond));
        }

        /// <summary>An angle ddmm.mmmm (or dddmm.mmmm) and its hemisphere in decimal degrees.</summary>
        private static double ParseAngle(string field, string hemisphere, int degreeDigits)
        {
            if (field.Length <= degreeDigits)
            {
                return 0.0;
            }

            double degrees = ParseDouble(field.Substring(0, degreeDigits)) + (ParseDouble(field.Substring(degreeDigits)) / 60.0);
            return hemisphere == "S" || hemisphere == "W" ? -degrees : degrees;
        }

        private static double ParseDouble(string field)
            => double.TryParse(field, NumberStyles.Float, CultureInfo.InvariantCulture, out double value) ? value : 0.0;
    }
}

using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Melmevo.DataSource.Nmea
{
    /// <summary>
    /// The last NMEA sentence of each kind a unit sent on its serial port (null until one came):
    /// <see cref="Update"/> takes one sentence ("$GPGGA,...*hh") and replaces the matching one.
    /// Times are the sentence's hhmmss.ss as a number; positions are minutes of arc (degrees x 60
    /// plus minutes), negative to the south and west.
    /// </summary>
    public partial class NmeaData
    {
        public GgaSentence GGA { get; private set; }

        public VtgSentence VTG { get; private set; }

        public ZdaSentence ZDA { get; private set; }

        public RmcSentence RMC { get; private set; }

        public GsaSentence GSA { get; private set; }

        public TxtSentence TXT { get; private set; }

        /// <summary>
        /// Reads one sentence; false when it is not one of the kinds kept or a field cannot be read.
        /// </summary>
        public bool Update(string sentence)
        {
            if (string.IsNullOrEmpty(sentence) || sentence[0] != '$' || sentence.Length < 6)
            {
                return false;
            }

            string[] fields = sentence.TrimEnd('\r', '\n').Split(',');
            string kind = fields[0].Substring(fields[0].Length - 3);
            try
            {
                switch (kind)
                {
                    case "GGA":
                        GGA = new GgaSentence
                        {
                            UtcFixTime = Number(Field(fields, 1)),
                            LatitudeMinutes = Minutes(Field(fields, 2), Field(fields, 3), 'S'),
                            LongitudeMinutes = Minutes(Field(fields, 4), Field(fields, 5), 'W'),
                            Satellites = (byte)Number(Field(fields, 7)),
                        };
                        return true;
                    case "VTG":
                        VTG = new VtgSentence { GroundSpeedKilometresPerHour = Number(Field(fields, 7)) };
                        return true;
                    case "ZDA":
                        ZDA = new ZdaSentence { Utctime = Number(Field(fields, 1)) };
                        return true;
                    case "RMC":
                        RMC = new RmcSentence
                        {
                            UtcFixTime = Number(Field(fields, 1)),
                            LatitudeMinutes = Minutes(Field(fields, 3), Field(fields, 4), 'S'),
                            LongitudeMinutes = Minutes(Field(fields, 5), Field(fields, 6), 'W'),
                            SpeedOverGroundKnots = Number(Field(fields, 7)),
                        };
                        return true;
                    case "GSA":
                        GSA = new GsaSentence
                        {
                            SatellitePrn = fields.Skip(3).Take(12).Select(f => f.Split('*')[0]).Where(f => f.Length > 0)
                                .Select(f => int.Parse(f, CultureInfo.InvariantCulture)).ToList(),
                        };
                        return true;
                    case "TXT":
                        TXT = new TxtSentence { Data = fields.Skip(1).ToArray() };
                        return true;
                    default:
                        return false;
                }
            }
            catch (FormatException)
            {
                return false;
            }
        }

        // The field without the checksum that ends the last one.
        private static string Field(string[] fields, int index) =>
            index < fields.Length ? fields[index].Split('*')[0] : string.Empty;

        private static double Number(string field) =>
            field.Length == 0 ? 0 : double.Parse(field, NumberStyles.Float, CultureInfo.InvariantCulture);

        // ddmm.mmmm (or dddmm.mmmm) and its hemisphere letter as minutes of arc.
        private static double Minutes(string value, string hemisphere, char negative)
        {
            if (value.Length == 0)
            {
                return 0;
            }
            double number = Number(value);
            double degrees = Math.Floor(number / 100);
            double minutes = degrees * 60 + (number - degrees * 100);
            return hemisphere.Length > 0 && hemisphere[0] == negative ? -minutes : minutes;
        }

        public class GgaSentence
        {
            public double UtcFixTime { get; set; }

            public double LatitudeMinutes { get; set; }

            public double LongitudeMinutes { get; set; }

            public byte Satellites { get; set; }
        }

        public class VtgSentence
        {
            public double GroundSpeedKilometresPerHour { get; set; }
        }

        public class ZdaSentence
        {
            public double Utctime { get; set; }
        }

        public class RmcSentence
        {
            public double UtcFixTime { get; set; }

            public double LatitudeMinutes { get; set; }

            public double LongitudeMinutes { get; set; }

            public double SpeedOverGroundKnots { get; set; }
        }

        public class GsaSentence
        {
            /// <summary>The satellites used in the fix.</summary>
            public List<int> SatellitePrn { get; set; }
        }

        public class TxtSentence
        {
            /// <summary>The fields after the sentence's name, the last with its checksum.</summary>
            public string[] Data { get; set; }
        }
    }
}

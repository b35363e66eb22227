using System;
using System.Globalization;
using System.Text;

namespace Melmevo.Geodetics
{
    /// <summary>
    /// NMEA 0183 sentences (GGA, RMC, VTG) of a position, with the number of decimal places the caller asks
    /// for. Fields the position does not give (satellites in use, dilution, magnetic variation) are empty.
    /// </summary>
    public static class NmeaSentences
    {
        private const double MetresPerSecondToKnots = 3600.0 / 1852.0;
        private const double MetresPerSecondToKilometresPerHour = 3.6;

        /// <summary>$GPGGA: time, latitude, longitude, fix quality 1 (a fix) and altitude in metres.</summary>
        public static string ToGGALine(this Geodetic position, ref readonly DateTime time, int timestampDecimalPlaces, int latLongDecimalPlaces, int altDecimalPlaces)
        {
            var body = new StringBuilder("GPGGA,");
            body.Append(FormatTime(time, timestampDecimalPlaces)).Append(',');
            AppendLatLong(body, position, latLongDecimalPlaces);
            body.Append(",1,,,");
            body.Append(position.Altitude.ToString("F" + altDecimalPlaces, CultureInfo.InvariantCulture)).Append(",M,,M,,");
            return Sentence(body);
        }

        /// <summary>$GPRMC: time, status A, latitude, longitude, speed over ground in knots, course over ground
        /// in degrees from true north, date.</summary>
        public static string ToRMCLine(this Ecef position, ref readonly DateTime time, GravitationalModel gravitationalModel, int timestampDecimalPlaces, int latLongDecimalPlaces, int headingDecimalPlaces, int speedDecimalPlaces)
        {
            Geodetic geodetic = position.ToGeodetic(gravitationalModel);
            (double speed, double course) = GroundTrack(position, geodetic);
            var body = new StringBuilder("GPRMC,");
            body.Append(FormatTime(time, timestampDecimalPlaces)).Append(",A,");
            AppendLatLong(body, geodetic, latLongDecimalPlaces);
            body.Append(',').Append((speed * MetresPerSecondToKnots).ToString("F" + speedDecimalPlaces, CultureInfo.InvariantCulture));
            body.Append(',').Append(course.ToString("F" + headingDecimalPlaces, CultureInfo.InvariantCulture));
            body.Append(',').Append(time.ToString("ddMMyy", CultureInfo.InvariantCulture)).Append(",,,A");
            return Sentence(body);
        }

        /// <summary>$GPVTG: course over ground from true north, speed in knots and in km/h.</summary>
        public static string ToVTGLine(this Ecef position, GravitationalModel gravitationalModel, int headingDecimalPlaces, int speedDecimalPlaces)
        {
            Geodetic geodetic = position.ToGeodetic(gravitationalModel);
            (double speed, double course) = GroundTrack(position, geodetic);
            var body = new StringBuilder("GPVTG,");
            body.Append(course.ToString("F" + headingDecimalPlaces, CultureInfo.InvariantCulture)).Append(",T,,M,");
            body.Append((speed * MetresPerSecondToKnots).ToString("F" + speedDecimalPlaces, CultureInfo.InvariantCulture)).Append(",N,");
            body.Append((speed * MetresPerSecondToKilometresPerHour).ToString("F" + speedDecimalPlaces, CultureInfo.InvariantCulture)).Append(",K,A");
            return Sentence(body);
        }

        /// <summary>The horizontal speed [m/s] and the course [degrees from true north, 0 to 360) of the
        /// position's velocity.</summary>
        private static (double Speed, double Course) GroundTrack(in Ecef position, in Geodetic geodetic)
        {
            Vector3D v = position.Velocity;
            double sinLat = Math.Sin(geodetic.Latitude), cosLat = Math.Cos(geodetic.Latitude);
            double sinLon = Math.Sin(geodetic.Longitude), cosLon = Math.Cos(geodetic.Longitude);
            double north = (-sinLat * cosLon * v.X) - (sinLat * sinLon * v.Y) + (cosLat * v.Z);
            double east = (-sinLon * v.X) + (cosLon * v.Y);
            double course = Math.Atan2(east, north).ToDegrees();
            return (Math.Sqrt((north * north) + (east * east)), course < 0 ? course + 360 : course);
        }

        private static string FormatTime(DateTime time, int decimalPlaces)
        {
            string seconds = (time.Second + (time.Ticks % TimeSpan.TicksPerSecond / (double)TimeSpan.TicksPerSecond))
                .ToString(decimalPlaces > 0 ? "00." + new string('0', decimalPlaces) : "00", CultureInfo.InvariantCulture);
            return time.ToString("HHmm", CultureInfo.InvariantCulture) + seconds;
        }

        private static void AppendLatLong(StringBuilder body, Geodetic position, int decimalPlaces)
        {
            string minutes = "00." + new string('0', Math.Max(1, decimalPlaces));
            double latitude = Math.Abs(position.Latitude.ToDegrees());
            double longitude = Math.Abs(position.Longitude.ToDegrees());
            body.Append(Math.Floor(latitude).ToString("00", CultureInfo.InvariantCulture))
                .Append(((latitude - Math.Floor(latitude)) * 60).ToString(minutes, CultureInfo.InvariantCulture))
                .Append(position.Latitude < 0 ? ",S," : ",N,");
            body.Append(Math.Floor(longitude).ToString("000", CultureInfo.InvariantCulture))
                .Append(((longitude - Math.Floor(longitude)) * 60).ToString(minutes, CultureInfo.InvariantCulture))
                .Append(position.Longitude < 0 ? ",W" : ",E");
        }

        /// <summary>$, the body, * and the XOR checksum of the body in two hex digits.</summary>
        private static string Sentence(StringBuilder body)
        {
            byte checksum = 0;
            for (int i = 0; i < body.Length; i++)
            {
                checksum ^= (byte)body[i];
            }

            return "$" + body + "*" + checksum.ToString("X2", CultureInfo.InvariantCulture);
        }
    }
}

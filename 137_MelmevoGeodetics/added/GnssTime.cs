using System;

namespace Melmevo.Geodetics
{
    /// <summary>
    /// An instant in GNSS time, held as exact seconds since the GPS epoch (1980-01-06 00:00:00 UTC).
    /// GPS, Galileo and NavIC time run together (Galileo/NavIC week 0 is GPS week 1024); BeiDou time is
    /// 14 s behind GPS time from 2006-01-01; GLONASS time is UTC + 3 h.
    /// </summary>
    public readonly struct GnssTime : IEquatable<GnssTime>, IComparable<GnssTime>
    {
        public const int SecondsPerWeek = 604800;
        public const int SecondsPerDay = 86400;

        private const int GalileoNavicWeekOffset = 1024;
        private const int BeiDouWeekOffset = 1356;
        private const int BeiDouSecondOffset = 14;

        private static readonly DateTime GpsEpoch = new DateTime(1980, 1, 6, 0, 0, 0, DateTimeKind.Utc);

        public static readonly GnssTime MinValue = new GnssTime((DateTime.MinValue.Ticks - GpsEpoch.Ticks) / (decimal)TimeSpan.TicksPerSecond);
        public static readonly GnssTime MaxValue = new GnssTime((DateTime.MaxValue.Ticks - GpsEpoch.Ticks) / (decimal)TimeSpan.TicksPerSecond);

        private readonly decimal seconds;

        private GnssTime(decimal secondsSinceGpsEpoch) => this.seconds = secondsSinceGpsEpoch;

        /// <summary>Seconds since the GPS epoch.</summary>
        public decimal SecondsSinceGpsEpoch => this.seconds;

        public int GpsWeek => Week(this.seconds);
        public int GpsSecondOfWeek => (int)Math.Floor(SecondOfWeek(this.seconds));
        public double GpsSecondOfWeekDouble => (double)SecondOfWeek(this.seconds);
        public int GpsDayOfWeek => GpsSecondOfWeek / SecondsPerDay;

        public int GalileoNavicWeek => GpsWeek - GalileoNavicWeekOffset;
        public int GalileoNavicSecondOfWeek => GpsSecondOfWeek;
        public double GalileoNavicSecondOfWeekDouble => GpsSecondOfWeekDouble;
        public int GalileoNavicDayOfWeek => GpsDayOfWeek;

        public int BeiDouWeek => Week(BeiDouSeconds) - BeiDouWeekOffset;
        public int BeiDouSecondOfWeek => (int)Math.Floor(SecondOfWeek(BeiDouSeconds));
        public double BeiDouSecondOfWeekDouble => (double)SecondOfWeek(BeiDouSeconds);

        private decimal BeiDouSeconds => this.seconds - BeiDouSecondOffset;

        public static GnssTime FromGps(int week, double secondOfWeek) => new GnssTime((decimal)week * SecondsPerWeek + (decimal)secondOfWeek);

        public static GnssTime FromGalileoNavic(int week, double secondOfWeek) => FromGps(week + GalileoNavicWeekOffset, secondOfWeek);

        public static GnssTime FromBeiDou(int week, double secondOfWeek) => new GnssTime((decimal)(week + BeiDouWeekOffset) * SecondsPerWeek + (decimal)secondOfWeek + BeiDouSecondOffset);

        /// <summary>The GNSS time of a UTC time; without a table the published leap seconds are used.</summary>
        public static GnssTime FromUtc(DateTime utc, LeapSeconds leapSeconds = null)
        {
            int offset = (leapSeconds ?? LeapSeconds.Default).GetOffset(utc);
            return new GnssTime((utc.Ticks - GpsEpoch.Ticks) / (decimal)TimeSpan.TicksPerSecond + offset);
        }

        /// <summary>The GNSS time of a GLONASS (Moscow, UTC + 3 h) time.</summary>
        public static GnssTime FromGlonass(DateTime glonassTime, LeapSeconds leapSeconds = null) => FromUtc(glonassTime.AddHours(-3), leapSeconds);

        /// <summary>The GNSS time of a GLONASS four-year period number (N4, 1 from 1996), day in that period (NT, from 1) and second of day.</summary>
        public static GnssTime FromGlonass(int fourYearPeriodNumber, int dayNumber, double secondOfDay, LeapSeconds leapSeconds = null)
        {
            DateTime day = new DateTime(1996 + ((fourYearPeriodNumber - 1) * 4), 1, 1).AddDays(dayNumber - 1);
            return FromGlonass(day, leapSeconds) + new GnssTimeSpan((decimal)secondOfDay);
        }

        public static GnssTime Now(LeapSeconds leapSeconds = null) => FromUtc(DateTime.UtcNow, leapSeconds);

        public static GnssTime Add(GnssTime time, GnssTimeSpan span) => time + span;

        /// <summary>The UTC time; without a table the published leap seconds are used.</summary>
        public DateTime UtcTime(LeapSeconds leapSeconds = null)
        {
            LeapSeconds table = leapSeconds ?? LeapSeconds.Default;
            DateTime gpsClock = new DateTime(GpsEpoch.Ticks + (long)Math.Round(this.seconds * TimeSpan.TicksPerSecond), DateTimeKind.Utc);
            int offset = table.GetOffset(gpsClock.AddSeconds(-table.GetOffset(gpsClock)));
            return gpsClock.AddSeconds(-offset);
        }

        /// <summary>GLONASS time (UTC + 3 h).</summary>
        public DateTime GlonassTime(LeapSeconds leapSeconds = null) => UtcTime(leapSeconds).AddHours(3);

        public int GlonassSecondOfDay(LeapSeconds leapSeconds = null) => (int)Math.Floor(GlonassSecondOfDayDouble(leapSeconds));

        public double GlonassSecondOfDayDouble(LeapSeconds leapSeconds = null)
        {
            DateTime glonass = GlonassTime(leapSeconds);
            return glonass.TimeOfDay.Ticks / (double)TimeSpan.TicksPerSecond;
        }

        /// <summary>GLONASS four-year period number N4 (1 for 1996-1999).</summary>
        public int GlonassFourYearPeriodNumber(LeapSeconds leapSeconds = null) => ((GlonassTime(leapSeconds).Year - 1996) / 4) + 1;

        /// <summary>GLONASS day number NT within the four-year period (1 on 1 January of its leap year).</summary>
        public int GlonassFourYearPeriodDayNumber(LeapSeconds leapSeconds = null)
        {
            DateTime glonass = GlonassTime(leapSeconds);
            DateTime periodStart = new DateTime(1996 + ((GlonassFourYearPeriodNumber(leapSeconds) - 1) * 4), 1, 1);
            return (int)(glonass.Date - periodStart).TotalDays + 1;
        }

        private static int Week(decimal seconds) => (int)Math.Floor(seconds / SecondsPerWeek);

        private static decimal SecondOfWeek(decimal seconds) => seconds - ((decimal)Week(seconds) * SecondsPerWeek);

        public static GnssTime operator +(GnssTime time, GnssTimeSpan span) => new GnssTime(time.seconds + span.SecondsDecimal);
        public static GnssTime operator -(GnssTime time, GnssTimeSpan span) => new GnssTime(time.seconds - span.SecondsDecimal);
        public static GnssTimeSpan operator -(GnssTime a, GnssTime b) => new GnssTimeSpan(a.seconds - b.seconds);
        public static bool operator ==(GnssTime a, GnssTime b) => a.seconds == b.seconds;
        public static bool operator !=(GnssTime a, GnssTime b) => a.seconds != b.seconds;
        public static bool operator <(GnssTime a, GnssTime b) => a.seconds < b.seconds;
        public static bool operator >(GnssTime a, GnssTime b) => a.seconds > b.seconds;
        public static bool operator <=(GnssTime a, GnssTime b) => a.seconds <= b.seconds;
        public static bool operator >=(GnssTime a, GnssTime b) => a.seconds >= b.seconds;

        public int CompareTo(GnssTime other) => this.seconds.CompareTo(other.seconds);
        public bool Equals(GnssTime other) => this.seconds == other.seconds;
        public override bool Equals(object obj) => obj is GnssTime other && Equals(other);
        public override int GetHashCode() => this.seconds.GetHashCode();
        public override string ToString() => $"GPS {GpsWeek}:{GpsSecondOfWeekDouble:0.#########}";
    }
}

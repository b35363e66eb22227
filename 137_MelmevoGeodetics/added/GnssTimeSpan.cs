using System;

namespace Melmevo.Geodetics
{
    /// <summary>
    /// A span of GNSS time, held as decimal seconds so that sample-rate arithmetic stays exact.
    /// </summary>
    public readonly struct GnssTimeSpan : IEquatable<GnssTimeSpan>, IComparable<GnssTimeSpan>
    {
        public static readonly GnssTimeSpan Zero = new GnssTimeSpan(0m);
        public static readonly GnssTimeSpan OneSecond = new GnssTimeSpan(1m);
        public static readonly GnssTimeSpan OneHour = new GnssTimeSpan(3600m);
        public static readonly GnssTimeSpan OneDay = new GnssTimeSpan(86400m);

        private readonly decimal seconds;

        public GnssTimeSpan(decimal seconds) => this.seconds = seconds;

        public GnssTimeSpan(TimeSpan span) => this.seconds = span.Ticks / (decimal)TimeSpan.TicksPerSecond;

        /// <summary>The span in seconds.</summary>
        public double Seconds => (double)this.seconds;

        /// <summary>The span in seconds, exact.</summary>
        public decimal SecondsDecimal => this.seconds;

        /// <summary>The span in days.</summary>
        public double Days => (double)(this.seconds / 86400m);

        /// <summary>The span as a <see cref="System.TimeSpan"/> (rounded to ticks).</summary>
        public TimeSpan TimeSpan => new TimeSpan((long)Math.Round(this.seconds * TimeSpan.TicksPerSecond));

        public static GnssTimeSpan FromSeconds(double seconds) => new GnssTimeSpan((decimal)seconds);

        public static GnssTimeSpan FromSeconds(decimal seconds) => new GnssTimeSpan(seconds);

        public static GnssTimeSpan FromSeconds(int seconds) => new GnssTimeSpan(seconds);

        public static GnssTimeSpan FromMilliSeconds(double milliseconds) => new GnssTimeSpan((decimal)milliseconds / 1000m);

        public static GnssTimeSpan FromMinutes(double minutes) => new GnssTimeSpan((decimal)minutes * 60m);

        public static GnssTimeSpan FromHours(double hours) => new GnssTimeSpan((decimal)hours * 3600m);

        public static GnssTimeSpan FromDays(double days) => new GnssTimeSpan((decimal)days * 86400m);

        public static GnssTimeSpan operator +(GnssTimeSpan a, GnssTimeSpan b) => new GnssTimeSpan(a.seconds + b.seconds);
        public static GnssTimeSpan operator -(GnssTimeSpan a, GnssTimeSpan b) => new GnssTimeSpan(a.seconds - b.seconds);
        public static GnssTimeSpan operator -(GnssTimeSpan a) => new GnssTimeSpan(-a.seconds);
        public static GnssTimeSpan operator *(GnssTimeSpan a, double factor) => new GnssTimeSpan(a.seconds * (decimal)factor);
        public static GnssTimeSpan operator *(double factor, GnssTimeSpan a) => a * factor;
        public static GnssTimeSpan operator /(GnssTimeSpan a, double divisor) => new GnssTimeSpan(a.seconds / (decimal)divisor);
        public static double operator /(GnssTimeSpan a, GnssTimeSpan b) => (double)(a.seconds / b.seconds);
        public static bool operator ==(GnssTimeSpan a, GnssTimeSpan b) => a.seconds == b.seconds;
        public static bool operator !=(GnssTimeSpan a, GnssTimeSpan b) => a.seconds != b.seconds;
        public static bool operator <(GnssTimeSpan a, GnssTimeSpan b) => a.seconds < b.seconds;
        public static bool operator >(GnssTimeSpan a, GnssTimeSpan b) => a.seconds > b.seconds;
        public static bool operator <=(GnssTimeSpan a, GnssTimeSpan b) => a.seconds <= b.seconds;
        public static bool operator >=(GnssTimeSpan a, GnssTimeSpan b) => a.seconds >= b.seconds;

        public int CompareTo(GnssTimeSpan other) => this.seconds.CompareTo(other.seconds);
        public bool Equals(GnssTimeSpan other) => this.seconds == other.seconds;
        public override bool Equals(object obj) => obj is GnssTimeSpan other && Equals(other);
        public override int GetHashCode() => this.seconds.GetHashCode();
        public override string ToString() => this.TimeSpan.ToString();
    }
}

using System;
using System.Globalization;

namespace Melmevo.DataSource
{
    /// <summary>
    /// A time interval, always shown in seconds whatever time format the user has chosen.
    /// </summary>
    public struct TimeAlwaysInSeconds : IMelmevoData, IEquatable<TimeAlwaysInSeconds>, IComparable<TimeAlwaysInSeconds>, IFormattable
    {
        private readonly double data;

        public TimeAlwaysInSeconds(double value)
        {
            this.data = value;
        }

        public static implicit operator TimeAlwaysInSeconds(double value) => new TimeAlwaysInSeconds(value);

        /// <summary>A time in seconds is the same time, shown always in seconds.</summary>
        public static implicit operator TimeAlwaysInSeconds(TimeSeconds value) => new TimeAlwaysInSeconds((double)value);

        public static implicit operator double(TimeAlwaysInSeconds value) => value.data;

        public double ToDouble(System.IFormatProvider provider) => this.data;

        public bool Equals(TimeAlwaysInSeconds other) => this.data == other.data;

        public override bool Equals(object obj) => obj is TimeAlwaysInSeconds other && this.Equals(other);

        public override int GetHashCode() => this.data.GetHashCode();

        public int CompareTo(TimeAlwaysInSeconds other) => this.data.CompareTo(other.data);

        public string ToString(string format, IFormatProvider formatProvider) => this.data.ToString(format, formatProvider);

        public string ToString(string format) => this.data.ToString(format, CultureInfo.CurrentCulture);

        public override string ToString() => this.data.ToString(FormatOptions.Instance.TimeAlwaysInSeconds.Format, CultureInfo.CurrentCulture);
    }
}

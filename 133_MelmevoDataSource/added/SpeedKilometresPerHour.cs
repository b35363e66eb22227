using System;
using System.Globalization;

namespace Melmevo.DataSource
{
    /// <summary>
    /// A speed, stored in km/h.
    /// </summary>
    public partial struct SpeedKilometresPerHour : IEquatable<SpeedKilometresPerHour>, IComparable<SpeedKilometresPerHour>
    {
        private readonly double data;

        public SpeedKilometresPerHour(double value)
        {
            this.data = value;
        }

        public static implicit operator SpeedKilometresPerHour(double value) => new SpeedKilometresPerHour(value);

        public static implicit operator double(SpeedKilometresPerHour value) => value.data;

        public bool Equals(SpeedKilometresPerHour other) => this.data == other.data;

        public override bool Equals(object obj) => obj is SpeedKilometresPerHour other && this.Equals(other);

        public override int GetHashCode() => this.data.GetHashCode();

        public int CompareTo(SpeedKilometresPerHour other) => this.data.CompareTo(other.data);

        /// <summary>Gives the speed in the user's speed unit and decimal places.</summary>
        public override string ToString() =>
            SpeedConstants.ConvertFromDefaultSpeedUnit(this.data, FormatOptions.Instance.Speed.Units).ToString(FormatOptions.Instance.Speed.Format, CultureInfo.CurrentCulture);

        /// <summary>Gives the speed in the user's unit and decimal places, its number written for the given culture.</summary>
        public string ToString(IFormatProvider provider) =>
            SpeedConstants.ConvertFromDefaultSpeedUnit(this.data, FormatOptions.Instance.Speed.Units).ToString(FormatOptions.Instance.Speed.Format, provider);

        /// <summary>Gives the speed in the user's unit with the given number format.</summary>
        public string ToString(string format) =>
            SpeedConstants.ConvertFromDefaultSpeedUnit(this.data, FormatOptions.Instance.Speed.Units).ToString(format, CultureInfo.CurrentCulture);

        /// <summary>Gives the speed in km/h as written in VBO files.</summary>
        public string ToVboString() => this.data.ToString("000.000", CultureInfo.InvariantCulture);

        /// <summary>Gives a vertical velocity in km/h, which may be negative, as written in VBO files.</summary>
        public string ToVerticalVelocityVboString() => this.data.ToString("+000.000;-000.000", CultureInfo.InvariantCulture);
    }
}

using System;
using System.Globalization;

namespace Melmevo.DataSource
{
    /// <summary>
    /// A latitude in minutes of arc, positive to the north.
    /// </summary>
    public partial struct LatitudeMinutes : IEquatable<LatitudeMinutes>, IComparable<LatitudeMinutes>
    {
        private readonly double data;

        public LatitudeMinutes(double value)
        {
            this.data = value;
        }

        public static implicit operator LatitudeMinutes(double value) => new LatitudeMinutes(value);

        public static implicit operator double(LatitudeMinutes value) => value.data;

        public bool Equals(LatitudeMinutes other) => this.data == other.data;

        public override bool Equals(object obj) => obj is LatitudeMinutes other && this.Equals(other);

        public override int GetHashCode() => this.data.GetHashCode();

        public int CompareTo(LatitudeMinutes other) => this.data.CompareTo(other.data);

        public override string ToString() => this.ToString(CultureInfo.CurrentCulture, FormatOptions.Instance.LatLong.Units, FormatOptions.Instance.LatLong.Options, FormatOptions.Instance.LatLong.Format);

        public string ToString(LatLongUnit units) => this.ToString(CultureInfo.CurrentCulture, units, FormatOptions.Instance.LatLong.Options, FormatOptions.Instance.LatLong.Format);

        public string ToString(LatLongUnit units, ToStringOptions options) => this.ToString(CultureInfo.CurrentCulture, units, options, FormatOptions.Instance.LatLong.Format);

        public string ToString(IFormatProvider provider, LatLongUnit units, ToStringOptions options, string format)
        {
            var value = (options & ToStringOptions.ReturnAbsolute) == ToStringOptions.ReturnAbsolute ? Math.Abs(this.data) : this.data;
            switch (units)
            {
                case LatLongUnit.DegreesDecimalMinutes:
                    var degrees = (int)Math.Abs(value / 60);
                    var minutes = Math.Abs(value) - (degrees * 60);
                    var hemisphere = (options & ToStringOptions.ReturnAbsolute) == ToStringOptions.ReturnAbsolute ? string.Empty : this.data < 0 ? Resources.South : Resources.North;
                    return string.Format(provider, "{0}\u00B0{1} {2}", degrees, minutes.ToString(format, provider), hemisphere);
                case LatLongUnit.Minutes:
                    var sign = (options & ToStringOptions.AlwaysSigned) == ToStringOptions.AlwaysSigned && value >= 0 ? "+" : string.Empty;
                    return sign + value.ToString(format, provider);
                case LatLongUnit.DegreesDp5:
                    return (value / 60.0).ToString("0.00000", provider);
                default:
                    throw new ArgumentOutOfRangeException(nameof(units), units, "Latitude units not recognised");
            }
        }

        /// <summary>Gives the latitude in signed minutes as written in VBO files.</summary>
        public string ToVboString() => this.ToString(CultureInfo.CurrentCulture, LatLongUnit.Minutes, ToStringOptions.AlwaysSigned, "00000.000000");
    }
}

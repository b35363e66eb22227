using System;
using System.Globalization;

namespace Melmevo.DataSource
{
    /// <summary>
    /// A distance, stored in metres.
    /// </summary>
    public partial struct DistanceMetres : IMelmevoData, IEquatable<DistanceMetres>, IComparable<DistanceMetres>
    {
        private readonly double data;

        public DistanceMetres(double value)
        {
            this.data = value;
        }

        public static implicit operator DistanceMetres(double value) => new DistanceMetres(value);

        public static implicit operator double(DistanceMetres value) => value.data;

        public double ToDouble(System.IFormatProvider provider) => this.data;

        public bool Equals(DistanceMetres other) => this.data == other.data;

        public override bool Equals(object obj) => obj is DistanceMetres other && this.Equals(other);

        public override int GetHashCode() => this.data.GetHashCode();

        public int CompareTo(DistanceMetres other) => this.data.CompareTo(other.data);

        /// <summary>Gives the distance in the user's distance unit and decimal places.</summary>
        public override string ToString() =>
            DistanceConstants.ConvertFromDefaultDistanceUnit(this.data, FormatOptions.Instance.Distance.Units).ToString(FormatOptions.Instance.Distance.Format, CultureInfo.CurrentCulture);

        /// <summary>Gives the distance in the user's unit and decimal places, its number written for the given culture.</summary>
        public string ToString(IFormatProvider provider) =>
            DistanceConstants.ConvertFromDefaultDistanceUnit(this.data, FormatOptions.Instance.Distance.Units).ToString(FormatOptions.Instance.Distance.Format, provider);

        /// <summary>Gives the distance in the user's unit with the given number format.</summary>
        public string ToString(string format) =>
            DistanceConstants.ConvertFromDefaultDistanceUnit(this.data, FormatOptions.Instance.Distance.Units).ToString(format, CultureInfo.CurrentCulture);

        /// <summary>Gives the distance in metres as written in VBO files.</summary>
        public string ToVboString() => this.data.ToString("+0000000.000;-0000000.000", CultureInfo.InvariantCulture);
    }
}

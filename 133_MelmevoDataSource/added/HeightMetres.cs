using System;
using System.Globalization;

namespace Melmevo.DataSource
{
    /// <summary>
    /// A height, stored in metres.
    /// </summary>
    public struct HeightMetres : IEquatable<HeightMetres>, IComparable<HeightMetres>
    {
        private readonly double data;

        public HeightMetres(double value)
        {
            this.data = value;
        }

        public static implicit operator HeightMetres(double value) => new HeightMetres(value);

        public static implicit operator double(HeightMetres value) => value.data;

        public bool Equals(HeightMetres other) => this.data == other.data;

        public override bool Equals(object obj) => obj is HeightMetres other && this.Equals(other);

        public override int GetHashCode() => this.data.GetHashCode();

        public int CompareTo(HeightMetres other) => this.data.CompareTo(other.data);

        public override string ToString() =>
            DistanceConstants.ConvertFromDefaultDistanceUnit(this.data, FormatOptions.Instance.Distance.Units).ToString(FormatOptions.Instance.Distance.Format, CultureInfo.CurrentCulture);

        /// <summary>Gives the height in metres as written in VBO files.</summary>
        public string ToVboString() => this.data.ToString("+00000.00;-00000.00", CultureInfo.InvariantCulture);
    }
}

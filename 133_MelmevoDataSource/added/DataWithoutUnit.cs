using System;
using System.Globalization;

namespace Melmevo.DataSource
{
    /// <summary>
    /// A value without a unit, shown as it is, with no unit conversion.
    /// </summary>
    public struct DataWithoutUnit : IMelmevoData, IEquatable<DataWithoutUnit>, IComparable<DataWithoutUnit>, IFormattable
    {
        private readonly double data;

        public DataWithoutUnit(double value)
        {
            this.data = value;
        }

        public static implicit operator DataWithoutUnit(double value) => new DataWithoutUnit(value);

        public static implicit operator double(DataWithoutUnit value) => value.data;

        public double ToDouble(System.IFormatProvider provider) => this.data;

        public bool Equals(DataWithoutUnit other) => this.data == other.data;

        public override bool Equals(object obj) => obj is DataWithoutUnit other && this.Equals(other);

        public override int GetHashCode() => this.data.GetHashCode();

        public int CompareTo(DataWithoutUnit other) => this.data.CompareTo(other.data);

        public string ToString(string format, IFormatProvider formatProvider) => this.data.ToString(format, formatProvider);

        public string ToString(string format) => this.data.ToString(format, CultureInfo.CurrentCulture);

        public override string ToString() => this.data.ToString(CultureInfo.CurrentCulture);
    }
}

using System;
using System.Globalization;

namespace Melmevo.DataSource
{
    /// <summary>
    /// An angle in degrees, such as a heading.
    /// </summary>
    public struct AngleDegrees : IMelmevoData, IEquatable<AngleDegrees>, IComparable<AngleDegrees>
    {
        private readonly double data;

        public AngleDegrees(double value)
        {
            this.data = value;
        }

        public static implicit operator AngleDegrees(double value) => new AngleDegrees(value);

        public static implicit operator double(AngleDegrees value) => value.data;

        public double ToDouble(System.IFormatProvider provider) => this.data;

        /// <summary>
        /// Brings an angle into the compass range [0, 360).
        /// </summary>
        public static double ToCompass(double degrees)
        {
            var result = degrees % 360.0;
            return result < 0 ? result + 360.0 : result;
        }

        /// <summary>
        /// Gives the shortest turn from <paramref name="to"/> to <paramref name="from"/>, in the range
        /// (-180, 180], or its size when <paramref name="absolute"/> is set; e.g. 10 and 350 differ by 20.
        /// </summary>
        public static double DifferenceBetween(double from, double to, bool absolute = false)
        {
            var difference = ToCompass(from - to);
            difference = difference > 180.0 ? difference - 360.0 : difference;
            return absolute ? Math.Abs(difference) : difference;
        }

        public bool Equals(AngleDegrees other) => this.data == other.data;

        public override bool Equals(object obj) => obj is AngleDegrees other && this.Equals(other);

        public override int GetHashCode() => this.data.GetHashCode();

        public int CompareTo(AngleDegrees other) => this.data.CompareTo(other.data);

        /// <summary>Gives the angle in the user's angle unit and decimal places.</summary>
        public override string ToString() =>
            AngleConstants.ConvertFromDefaultAngleUnit(this.data, FormatOptions.Instance.Angle.Units).ToString(FormatOptions.Instance.Angle.Format, CultureInfo.CurrentCulture);
    }
}

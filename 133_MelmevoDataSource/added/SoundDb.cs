using System;
using System.Globalization;

namespace Melmevo.DataSource
{
    /// <summary>
    /// A sound level in decibels.
    /// </summary>
    public struct SoundDb : IMelmevoData, IEquatable<SoundDb>, IComparable<SoundDb>, IFormattable
    {
        private readonly double data;

        public SoundDb(double value)
        {
            this.data = value;
        }

        public static implicit operator SoundDb(double value) => new SoundDb(value);

        public static implicit operator double(SoundDb value) => value.data;

        public double ToDouble(System.IFormatProvider provider) => this.data;

        public bool Equals(SoundDb other) => this.data == other.data;

        public override bool Equals(object obj) => obj is SoundDb other && this.Equals(other);

        public override int GetHashCode() => this.data.GetHashCode();

        public int CompareTo(SoundDb other) => this.data.CompareTo(other.data);

        public string ToString(string format, IFormatProvider formatProvider) => this.data.ToString(format, formatProvider);

        public string ToString(string format) => this.data.ToString(format, CultureInfo.CurrentCulture);

        public override string ToString() =>
            SoundConstants.ConvertFromDefaultSoundUnit(this.data, FormatOptions.Instance.Sound.Units).ToString(FormatOptions.Instance.Sound.Format, CultureInfo.CurrentCulture);
    }
}

using System;

namespace Melmevo.DataSource
{
    /// <summary>
    /// A time interval held in seconds and always shown in minutes.
    /// </summary>
    public struct TimeAlwaysInMinutes
    {
        private readonly double data;

        public TimeAlwaysInMinutes(double value)
        {
            this.data = value;
        }

        public static implicit operator TimeAlwaysInMinutes(double value) => new TimeAlwaysInMinutes(value);

        public static implicit operator double(TimeAlwaysInMinutes value) => value.data;

        public string ToString(IFormatProvider provider) => (this.data / 60.0).ToString(provider);

        public override string ToString() => this.ToString(System.Globalization.CultureInfo.CurrentCulture);
    }
}

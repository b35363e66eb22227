using System;

namespace Melmevo.DataSource
{
    /// <summary>
    /// A temperature in degrees Celsius, the stored unit of temperature channels.
    /// </summary>
    public struct TemperatureDegreeC
    {
        private readonly double data;

        public TemperatureDegreeC(double value)
        {
            this.data = value;
        }

        public static implicit operator TemperatureDegreeC(double value) => new TemperatureDegreeC(value);

        public static implicit operator double(TemperatureDegreeC value) => value.data;

        public string ToString(IFormatProvider provider) => this.data.ToString(provider);

        public override string ToString() => this.ToString(System.Globalization.CultureInfo.CurrentCulture);
    }
}

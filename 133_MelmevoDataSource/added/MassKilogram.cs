using System;

namespace Melmevo.DataSource
{
    /// <summary>
    /// A mass in kilograms, the stored unit of mass channels.
    /// </summary>
    public struct MassKilogram
    {
        private readonly double data;

        public MassKilogram(double value)
        {
            this.data = value;
        }

        public static implicit operator MassKilogram(double value) => new MassKilogram(value);

        public static implicit operator double(MassKilogram value) => value.data;

        public string ToString(IFormatProvider provider) => this.data.ToString(provider);

        public override string ToString() => this.ToString(System.Globalization.CultureInfo.CurrentCulture);
    }
}

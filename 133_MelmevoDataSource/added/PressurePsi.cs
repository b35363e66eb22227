using System;

namespace Melmevo.DataSource
{
    /// <summary>
    /// A pressure in psi, the stored unit of pressure channels.
    /// </summary>
    public struct PressurePsi
    {
        private readonly double data;

        public PressurePsi(double value)
        {
            this.data = value;
        }

        public static implicit operator PressurePsi(double value) => new PressurePsi(value);

        public static implicit operator double(PressurePsi value) => value.data;

        public string ToString(IFormatProvider provider) => this.data.ToString(provider);

        public override string ToString() => this.ToString(System.Globalization.CultureInfo.CurrentCulture);
    }
}

using System;

namespace Melmevo.DataSource
{
    /// <summary>
    /// A whole-number channel value without a unit, such as a count or a state.
    /// </summary>
    public struct IntegerDataWithoutUnit : IMelmevoData
    {
        private readonly double data;

        public IntegerDataWithoutUnit(double value)
        {
            this.data = value;
        }

        public static implicit operator IntegerDataWithoutUnit(double value) => new IntegerDataWithoutUnit(value);

        public static implicit operator double(IntegerDataWithoutUnit value) => value.data;

        public double ToDouble(System.IFormatProvider provider) => this.data;

        public string ToString(IFormatProvider provider) => Math.Round(this.data).ToString("0", provider);

        public override string ToString() => this.ToString(System.Globalization.CultureInfo.CurrentCulture);
    }
}

using System;

namespace Melmevo.DataSource
{
    /// <summary>
    /// A time in seconds read as the plain number it holds, as the other unit values are
    /// (<see cref="IMelmevoData.ToDouble"/>).
    /// </summary>
    public static class MelmevoDataExtensions
    {
        /// <summary>The number of seconds a time holds.</summary>
        public static double ToDouble(this TimeSeconds value, IFormatProvider provider) => (double)value;
    }
}

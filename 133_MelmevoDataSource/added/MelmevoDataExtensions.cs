using System;

namespace Melmevo.DataSource
{
    /// <summary>
    /// A unit value read as the plain number it holds, in the way its callers read it.
    /// </summary>
    public static class MelmevoDataExtensions
    {
        /// <summary>The number a unit value holds, through its <see cref="IConvertible"/> conversion.</summary>
        public static double ToDouble(this IMelmevoData value, IFormatProvider provider) => Convert.ToDouble(value, provider);

        /// <summary>The number of seconds a time holds.</summary>
        public static double ToDouble(this TimeSeconds value, IFormatProvider provider) => (double)value;
    }
}

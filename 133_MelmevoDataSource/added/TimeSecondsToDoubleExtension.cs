using System;

namespace Melmevo.DataSource
{
    public static class TimeSecondsToDoubleExtension
    {
        /// <summary>The time as a number of seconds, as the unit values give theirs.</summary>
        public static double ToDouble(this TimeSeconds value, IFormatProvider provider) => (double)value;
    }
}

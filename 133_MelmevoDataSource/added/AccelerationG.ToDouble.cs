using System;

namespace Melmevo.DataSource
{
    public partial struct AccelerationG
    {
        /// <summary>The acceleration as a number of g, as the unit values give theirs.</summary>
        public double ToDouble(IFormatProvider provider) => (double)this;
    }
}

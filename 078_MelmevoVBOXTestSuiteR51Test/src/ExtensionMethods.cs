using Melmevo.DataSource;

namespace Melmevo.VBOXTestSuite.R51Test
{
    /// <summary>
    /// Class containing any extension methods that are used by the plugin
    /// </summary>
    internal static class ExtensionMethods
    {
        /// <summary>
        /// Converts an <see cref="AccelerationG"/> value to its equivalent value in the default SI unit (m/s²)
        /// </summary>
        /// <returns>The converted value in m/s²</returns>
        internal static double ToSiUnits(this AccelerationG valueInG)
        {
            // The cast reads the G value out of the struct, so the conversion takes plain G and
            // returns m/s², e.g. 1 G gives about 9.81.
            return AccelerationConstants.ConvertFromDefaultAccelerationUnit((double)valueInG, AccelerationUnit.MetresPerSecondSquared);
        }

        /// <summary>
        /// Converts a nullable acceleration value in G to its equivalent value in the default SI unit (m/s²), treating a missing value as zero
        /// </summary>
        /// <returns>The converted value in m/s²</returns>
        internal static double ToSiUnits(this double? valueInG)
        {
            // A null input yields zero rather than null, so callers can't tell a missing
            // acceleration from a real zero.
            return AccelerationConstants.ConvertFromDefaultAccelerationUnit(valueInG.GetValueOrDefault(), AccelerationUnit.MetresPerSecondSquared);
        }
    }
}

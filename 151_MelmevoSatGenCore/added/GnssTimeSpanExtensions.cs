using System.Globalization;
using Melmevo.Geodetics;

namespace Melmevo.SatGen.Core
{
    internal static class GnssTimeSpanExtensions
    {
        /// <summary>The span in seconds with three decimals, culture-invariant (12.500).</summary>
        public static string ToStringInvariant(this GnssTimeSpan span)
            => span.Seconds.ToString("0.000", CultureInfo.InvariantCulture);
    }
}

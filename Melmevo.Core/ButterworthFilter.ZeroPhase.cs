using System.Collections.Generic;

namespace Melmevo.Core
{
    public partial class ButterworthFilter
    {
        /// <summary>
        /// Filters a whole series without phase lag: once forwards, then the result once backwards,
        /// each pass starting from the steady state of its first sample.
        /// </summary>
        public List<double> FilterZeroPhase(IList<double> values)
        {
            var forwards = new double[values.Count];
            started = false;
            for (int i = 0; i < values.Count; i++)
            {
                forwards[i] = GetNextValue(values[i]);
            }

            var result = new double[values.Count];
            started = false;
            for (int i = values.Count - 1; i >= 0; i--)
            {
                result[i] = GetNextValue(forwards[i]);
            }

            return new List<double>(result);
        }
    }
}

namespace Melmevo.Gnss.SatGen.Net48
{
    /// <summary>
    /// The bit operation the files use from System.Numerics.BitOperations, which net48 lacks.
    /// </summary>
    internal static class BitOperations
    {
        /// <summary>The integer base-2 logarithm (the index of the highest set bit); 0 for 0.</summary>
        internal static int Log2(uint value)
        {
            int result = 0;
            while ((value >>= 1) != 0)
            {
                result++;
            }

            return result;
        }
    }
}

#nullable disable


namespace Melmevo.Gnss.Galileo
{
    public static partial class CodeE5aI
    {
        /// <summary>
        /// One tap setting string per satellite; the ranging code arrays are indexed the same way.
        /// </summary>
        private static readonly string[] taps;

        /// <summary>
        /// Every primary ranging code array is meant to hold this many chips, one full code period.
        /// </summary>
        private const int length = 10230;

        // Ranging codes represented by the tap sequences converted into an array of bytes
        private static readonly byte[][] rangingCodeG1;

        // Ranging codes represented by the tap sequences converted into an array of bytes
        private static readonly byte[][] rangingCodeG2;

        // Ranging codes represented by the tap sequences converted into an array of integer sbytes, where 0 is mapped to 1 and 1 is mapped to -1
        private static readonly sbyte[][] rangingCodeG1_i;

        // Ranging codes represented by the tap sequences converted into an array of integer sbytes, where 0 is mapped to 1 and 1 is mapped to -1
        private static readonly sbyte[][] rangingCodeG2_i;

        /// <summary>
        /// Register width in bits for generating the codes; the initial condition below must fit
        /// within it.
        /// </summary>
        private const int initialRegisterSize = 20;
        private const string secondaryG2CodeInitialConditions = "842E9";

        private static readonly byte[] secondaryCodeG1;
        private static readonly byte[] secondaryCodeG2;
    }
}

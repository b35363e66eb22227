/*
 * Holds five static jagged code tables, of bytes or signed bytes, and exposes each through a
 * get-only property that hands back the stored array itself rather than a copy.
 */
using System.Diagnostics;

namespace Melmevo.Gnss.Galileo
{
    public static partial class CodeE5bQ
    {
        /// <summary>
        /// Readonly only fixes which array each field refers to once static initialization sets it,
        /// so callers can still change its elements.
        /// </summary>
        private static readonly byte[][] primaryCodes;
        private static readonly byte[][] negatedPrimaryCodes;
        private static readonly sbyte[][] primarySignedCodes;
        private static readonly sbyte[][] negatedPrimarySignedCodes;
        private static readonly byte[][] secondaryCodes;

        public static byte[][] PrimaryCodes
        {
            // Makes a debugger step over this accessor instead of into it.
            [DebuggerStepThrough]
            get => primaryCodes;
        }

        public static byte[][] NegatedPrimaryCodes
        {
            [DebuggerStepThrough]
            get => negatedPrimaryCodes;
        }

        public static sbyte[][] PrimarySignedCodes
        {
            [DebuggerStepThrough]
            get => primarySignedCodes;
        }

        public static sbyte[][] NegatedPrimarySignedCodes
        {
            [DebuggerStepThrough]
            get => negatedPrimarySignedCodes;
        }

        public static byte[][] SecondaryCodes
        {
            [DebuggerStepThrough]
            get => secondaryCodes;
        }
    }
}

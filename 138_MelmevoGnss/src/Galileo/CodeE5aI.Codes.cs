using System.Diagnostics;

namespace Melmevo.Gnss.Galileo
{
    /// <summary>
    /// Contains the ranging codes for the E5a I signal.
    /// </summary>
    public static partial class CodeE5aI
    {
        static readonly byte[][] codesPrimary;
        /// <summary>
        /// Holds the same codes chip by chip negated; element c must pair with element c of the
        /// primary codes, since the AltBOC builder picks one or the other by a code bit.
        /// </summary>
        static readonly byte[][] negatedCodesPrimary;
        /// <summary>
        /// Signed form of the primary codes, one sbyte per chip with values +1 or -1 only.
        /// </summary>
        static readonly sbyte[][] signedCodesPrimary;
        static readonly sbyte[][] negatedSignedCodesPrimary;
        /// <summary>
        /// A single code shared by all satellites, unlike the primary codes which are indexed per
        /// code.
        /// </summary>
        static readonly byte[] codeSecondary;
        static readonly byte[] negatedCodeSecondary;

        /// <summary>
        /// The primary ranging codes for E5a I.
        /// </summary>
        public static byte[][] PrimaryCodes
        {
            [DebuggerStepThrough]
            get => codesPrimary;
        }

        /// <summary>
        /// The negated primary ranging codes for E5a I.
        /// </summary>
        public static byte[][] NegatedPrimaryCodes
        {
            [DebuggerStepThrough]
            get => negatedCodesPrimary;
        }

        /// <summary>
        /// The primary ranging codes for E5a I in signed ({ +1, -1 }) form.
        /// </summary>
        public static sbyte[][] PrimarySignedCodes
        {
            [DebuggerStepThrough]
            get => signedCodesPrimary;
        }

        /// <summary>
        /// The negated primary ranging codes for E5a I in signed ({ +1, -1 }) form.
        /// </summary>
        public static sbyte[][] NegatedPrimarySignedCodes
        {
            [DebuggerStepThrough]
            get => negatedSignedCodesPrimary;
        }

        /// <summary>
        /// The secondary ranging code for E5a I.
        /// </summary>
        public static byte[] SecondaryCode
        {
            [DebuggerStepThrough]
            get => codeSecondary;
        }

        /// <summary>
        /// The negated secondary ranging code for E5a I.
        /// </summary>
        public static byte[] NegatedSecondaryCode
        {
            [DebuggerStepThrough]
            get => negatedCodeSecondary;
        }
    }
}

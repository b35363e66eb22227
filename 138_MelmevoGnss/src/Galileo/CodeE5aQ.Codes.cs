/*
 * Holds the CodeE5aQ primary and secondary code tables as static jagged arrays, and each read-only
 * property returns the stored array itself rather than a copy.
 */
using System.Diagnostics;

namespace Melmevo.Gnss.Galileo;

public static partial class CodeE5aQ
{
    /// <summary>
    /// readonly fixes only the outer reference, so the elements of the inner arrays can still be
    /// written through PrimaryCodes.
    /// </summary>
    private static readonly byte[][] primaryCodes;

    private static readonly byte[][] negatedPrimaryCodes;

    private static readonly sbyte[][] primarySignedCodes;

    private static readonly sbyte[][] negatedPrimarySignedCodes;

    private static readonly byte[][] secondaryCodes;

    public static byte[][] PrimaryCodes
    {
        // DebuggerStepThrough makes the debugger step over this getter, and every accessor here
        // carries it.
        [DebuggerStepThrough]
        get
        {
            return primaryCodes;
        }
    }

    public static byte[][] NegatedPrimaryCodes
    {
        [DebuggerStepThrough]
        get
        {
            return negatedPrimaryCodes;
        }
    }

    public static sbyte[][] PrimarySignedCodes
    {
        [DebuggerStepThrough]
        get
        {
            return primarySignedCodes;
        }
    }

    public static sbyte[][] NegatedPrimarySignedCodes
    {
        [DebuggerStepThrough]
        get
        {
            return negatedPrimarySignedCodes;
        }
    }

    public static byte[][] SecondaryCodes
    {
        [DebuggerStepThrough]
        get
        {
            return secondaryCodes;
        }
    }
}

/*
 * Exposes static, getter-only access to six static readonly code tables: primary and secondary
 * codes, primary codes in byte and signed-byte forms, and a negated counterpart for each table.
 * Each getter returns the stored array reference itself, not a copy.
 */
using Melmevo.DataTypes;
using Melmevo.Maths;
using Melmevo.Utilities;

namespace Melmevo.Gnss.Galileo;

public static partial class CodeE5bI
{
    /// <summary>
    /// Jagged array where each inner array is one code; readonly fixes only the reference, not the
    /// elements.
    /// </summary>
    private static readonly byte[][] primaryCodes;
    private static readonly byte[][] negatedPrimaryCodes;
    private static readonly sbyte[][] primarySignedCodes;
    private static readonly sbyte[][] negatedPrimarySignedCodes;
    private static readonly byte[] secondaryCode;
    private static readonly byte[] negatedSecondaryCode;

    public static byte[][] PrimaryCodes
    {
        // DebuggerStepThrough makes the debugger step over this getter instead of into it.
        [System.Diagnostics.DebuggerStepThrough]
        get
        {
            // Returns the shared array, so any write by a caller changes what every later caller
            // reads.
            return primaryCodes;
        }
    }

    public static byte[][] NegatedPrimaryCodes
    {
        [System.Diagnostics.DebuggerStepThrough]
        get
        {
            return negatedPrimaryCodes;
        }
    }

    public static sbyte[][] PrimarySignedCodes
    {
        [System.Diagnostics.DebuggerStepThrough]
        get
        {
            return primarySignedCodes;
        }
    }

    public static sbyte[][] NegatedPrimarySignedCodes
    {
        [System.Diagnostics.DebuggerStepThrough]
        get
        {
            return negatedPrimarySignedCodes;
        }
    }

    /// <summary>
    /// Unlike the primary tables, the secondary code is one flat array.
    /// </summary>
    public static byte[] SecondaryCode
    {
        [System.Diagnostics.DebuggerStepThrough]
        get
        {
            return secondaryCode;
        }
    }

    public static byte[] NegatedSecondaryCode
    {
        [System.Diagnostics.DebuggerStepThrough]
        get
        {
            return negatedSecondaryCode;
        }
    }
}

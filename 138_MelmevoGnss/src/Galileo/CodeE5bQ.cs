/*
 * Holds read-only static tables for a code: octal strings, jagged byte and signed-byte arrays, and
 * fixed primary and secondary lengths.
 */
namespace Melmevo.Gnss.Galileo;

public static partial class CodeE5bQ
{
    private static readonly string[] OctalCodesSecondaryCodes;

    private static readonly string[] OctalInitialStates;

    private const int PrimaryCodeLength = 10230;

    private static readonly byte[][] PrimaryCodeElements;
    private static readonly byte[][] InitialState;
    /// <summary>
    /// Signed bytes can hold negative element values, which the byte arrays above cannot.
    /// </summary>
    private static readonly sbyte[][] PrimaryCode;
    private static readonly sbyte[][] SecondaryCode;

    //Length of the secondary code.
    private const int SecondaryCodeLength = 100;

    private static readonly byte[][] Reg1;
}

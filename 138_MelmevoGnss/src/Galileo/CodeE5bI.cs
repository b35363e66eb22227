/*
 * Holds the static state for Galileo E5bI codes: byte and signed-byte arrays of primary and
 * secondary codes, a 10230 chip length, PRN identifiers and constellation constants.
 */
namespace Melmevo.Gnss.Galileo;

/// <summary>
/// Provides the 10230 chip Code for E5bI Galileo signals.
/// </summary>
public static partial class CodeE5bI
{
    #region Fields
    private static readonly string[] PrnIds;
    private const int CodeLen = 10230;
    private static readonly byte[][] Codes;
    private static readonly byte[][] SecCodes;
    /// <summary>
    /// Signed-byte arrays held alongside the byte arrays Codes and SecCodes.
    /// </summary>
    private static readonly sbyte[][] CachedCodes;
    private static readonly sbyte[][] CachedSecCodes;
    private const int EarliestSvPrn = 4;
    private const string ConstellationId = "E";
    private static readonly byte[] PrimCode;
    private static readonly byte[] SecCode;
    #endregion
}

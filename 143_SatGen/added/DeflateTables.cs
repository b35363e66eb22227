using System;

/// <summary>
/// The code tables of the obfuscator's compressed payloads (StreamCopy.InflateStream). The table is not in
/// the tree: every member throws and names it (no values are supplied and nothing is decoded).
/// </summary>
internal static class DeflateTables
{
    private static InvalidOperationException Missing(string member)
        => new InvalidOperationException($"The hidden code table DeflateTables is not in the tree (DeflateTables.{member}).");

    internal static CodeTables FixedTables => throw Missing(nameof(FixedTables));

    internal static int[] DistanceBase => throw Missing(nameof(DistanceBase));

    internal static int[] DistanceExtraBits => throw Missing(nameof(DistanceExtraBits));

    internal static int[] CodeLengthOrder => throw Missing(nameof(CodeLengthOrder));

    internal static CodeTables CreateTables(CodeEntry[] literalCodes, CodeEntry[] distanceCodes) => throw Missing(nameof(CreateTables));

    internal static void GetLengthBase(int symbol, out int baseLength, out int extraBits) => throw Missing(nameof(GetLengthBase));

    internal static HuffmanNode BuildTree(CodeEntry[] codes) => throw Missing(nameof(BuildTree));

    internal static CodeEntry[] CreateCodes(int[] lengths) => throw Missing(nameof(CreateCodes));

    internal static void AssignCodes(CodeEntry[] codes) => throw Missing(nameof(AssignCodes));
}

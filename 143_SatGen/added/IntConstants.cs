using System;

/// <summary>
/// The obfuscator's table of numeric constants, which the code reads by index. The table is not in the
/// tree: every member throws and names it (no values are supplied and nothing is decoded).
/// </summary>
internal static class IntConstants
{
    private static InvalidOperationException Missing(string member, int index)
        => new InvalidOperationException($"The hidden constant table IntConstants is not in the tree (IntConstants.{member}({index})).");

    internal static int Get(int index) => throw Missing(nameof(Get), index);

    internal static int GetInt(int index) => throw Missing(nameof(GetInt), index);

    internal static int GetInt32(int index) => throw Missing(nameof(GetInt32), index);

    internal static double GetDouble(int index) => throw Missing(nameof(GetDouble), index);

    internal static int ewj(int index) => throw Missing(nameof(ewj), index);

    internal static double ewm(int index) => throw Missing(nameof(ewm), index);
}

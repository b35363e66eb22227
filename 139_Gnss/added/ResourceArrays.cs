using System;

/// <summary>
/// The obfuscator's table of numeric constants, which the code reads by index. The table is not in the tree:
/// every member throws and names it (no values are supplied and nothing is decoded).
/// </summary>
internal static class ResourceArrays
{
    private static InvalidOperationException Missing(string member, int index)
        => new InvalidOperationException($"The hidden constant table ResourceArrays is not in the tree (ResourceArrays.{member}({index})).");

    internal static int GetIntElement(int index) => throw Missing(nameof(GetIntElement), index);

    internal static double GetDoubleElement(int index) => throw Missing(nameof(GetDoubleElement), index);
}

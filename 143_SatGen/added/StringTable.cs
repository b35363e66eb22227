using System;

/// <summary>
/// The obfuscator's table of hidden strings, which the code reads by key. The table is not in the tree:
/// every member throws and names it (no text is supplied and nothing is decoded).
/// </summary>
internal static class StringTable
{
    private static InvalidOperationException Missing(string member, int key)
        => new InvalidOperationException($"The hidden string table StringTable is not in the tree (StringTable.{member}({key})).");

    internal static string Get(string text, int key) => throw Missing(nameof(Get), key);

    internal static string exa(string text, int key) => throw Missing(nameof(exa), key);
}

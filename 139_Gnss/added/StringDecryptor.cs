using System;

/// <summary>
/// The obfuscator's table of hidden strings, which the code reads by key. The table is not in the tree:
/// Decrypt throws and names it (no text is supplied and nothing is decoded).
/// </summary>
internal static class StringDecryptor
{
    internal static string Decrypt(string text, int key)
        => throw new InvalidOperationException($"The hidden string table StringDecryptor is not in the tree (StringDecryptor.Decrypt({key})).");
}

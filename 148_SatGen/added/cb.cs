using System;
using System.IO;

/// <summary>
/// The obfuscator's reader of the program's hidden resource tables (the string table that
/// <see cref="StringLookup"/> reads and the constant table that <see cref="ResourceArrays"/> reads).
/// Neither the tables nor their reader are in the tree, and they are not decoded here.
/// </summary>
internal static class cb
{
    public static Stream cfa(Stream stream) =>
        throw new InvalidOperationException("The SatGen program's hidden resource tables (StringLookup's string table, ResourceArrays' constant table) are not in the tree.");
}

// The obfuscator's string table that the add-on reads its literal strings from. The table is not in the tree: each member throws.
using System;
using System.Collections.Generic;

namespace QuaneniaSoftware.Internal
{
    internal static class StringTable
    {
        private const string Missing = "The hidden string table QuaneniaSoftware.Internal.StringTable is not in the tree.";

        public static string Get(int index) { throw new InvalidOperationException(Missing); }

        public static string GetString(int index) { throw new InvalidOperationException(Missing); }

        public static string v5O(int index) { throw new InvalidOperationException(Missing); }
    }
}

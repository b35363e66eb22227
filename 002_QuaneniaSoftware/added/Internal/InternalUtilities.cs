// The obfuscator's start-up of its hidden string table (the code calls it before it reads StringTable). Neither is in the tree: the member throws.
using System;
using System.Collections.Generic;

namespace QuaneniaSoftware.Internal
{
    internal static class InternalUtilities
    {
        public static void Initialize()
        {
            throw new InvalidOperationException("The hidden string table QuaneniaSoftware.Internal.StringTable (and its start-up InternalUtilities) is not in the tree.");
        }
    }
}

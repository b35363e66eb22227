// Checks on names and token ids that the reflection classes and the context factory share.
using System;
using System.Collections.Generic;
using QuaneniaSoftware.Text.Languages.Python.Implementation;

namespace QuaneniaSoftware.Internal
{
    internal static class ValidationHelpers
    {
        /// <summary>Whether a name is public: it does not start with an underscore.</summary>
        public static bool IsNotPrefixed(string name) => !string.IsNullOrEmpty(name) && name[0] != '_';

        /// <summary>Whether a token id is in the keyword range of the Python token ids.</summary>
        public static bool IsWithinRange(int tokenId) => PythonTokenId.IsKeywordClassificationType(tokenId);
    }
}

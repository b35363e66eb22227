// Stand-in for the QuaneniaSoftware SyntaxEditor's the ambient highlighting style registry.
using System;
using System.Collections.Generic;

namespace QuaneniaSoftware.Windows.Controls.SyntaxEditor.Highlighting
{
    public static class AmbientHighlightingStyleRegistry
    {
        private static readonly IHighlightingStyleRegistry instance = new Implementation.HighlightingStyleRegistry();

        public static IHighlightingStyleRegistry Instance { get { return instance; } }
    }
}

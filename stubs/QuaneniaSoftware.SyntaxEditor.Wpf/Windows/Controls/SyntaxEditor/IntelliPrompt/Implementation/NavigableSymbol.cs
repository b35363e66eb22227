// Stand-in for the QuaneniaSoftware SyntaxEditor's NavigableSymbol.
using System;
using System.Collections.Generic;

namespace QuaneniaSoftware.Windows.Controls.SyntaxEditor.IntelliPrompt.Implementation
{
    public class NavigableSymbol : INavigableSymbol
    {
        public IContentProvider ContentProvider { get; set; }
        public int HierarchyLevel { get; set; }
        public QuaneniaSoftware.Text.TextSnapshotRange SnapshotRange { get; set; }
    }
}

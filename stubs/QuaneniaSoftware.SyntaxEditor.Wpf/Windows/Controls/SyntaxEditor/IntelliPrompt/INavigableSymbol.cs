// Stand-in for the QuaneniaSoftware SyntaxEditor's INavigableSymbol: a symbol of the document's outline list.
using System;
using System.Collections.Generic;

namespace QuaneniaSoftware.Windows.Controls.SyntaxEditor.IntelliPrompt
{
    public interface INavigableSymbol
    {
        IContentProvider ContentProvider { get; }
        int HierarchyLevel { get; }
        QuaneniaSoftware.Text.TextSnapshotRange SnapshotRange { get; }
    }
}

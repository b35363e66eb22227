// Stand-in for the QuaneniaSoftware SyntaxEditor's IEditorView: one view of a document in the editor.
using System;
using System.Collections.Generic;

namespace QuaneniaSoftware.Windows.Controls.SyntaxEditor
{
    public interface IEditorView
    {
        IEditorViewSelection Selection { get; }
        IEditorViewScroller Scroller { get; }
        Highlighting.IHighlightingStyleRegistry HighlightingStyleRegistry { get; }
        QuaneniaSoftware.Text.ITextSnapshotReader GetReader();
    }
}

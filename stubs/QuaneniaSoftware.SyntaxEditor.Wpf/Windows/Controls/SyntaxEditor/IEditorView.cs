// Stand-in for the QuaneniaSoftware SyntaxEditor's IEditorView: one view of an editor's document.
using System;
using System.Collections.Generic;

namespace QuaneniaSoftware.Windows.Controls.SyntaxEditor
{
    public interface IEditorView : ITextView
    {
        IEditorViewSelection Selection { get; }
        IEditorViewScroller Scroller { get; }
        SyntaxEditor SyntaxEditor { get; }
        QuaneniaSoftware.Text.ITextSnapshotReader GetReader();
    }
}

// Stand-in for the QuaneniaSoftware SyntaxEditor's IEditorViewSelection: a view's selection.
using System;
using System.Collections.Generic;

namespace QuaneniaSoftware.Windows.Controls.SyntaxEditor
{
    public interface IEditorViewSelection
    {
        QuaneniaSoftware.Text.TextSnapshotOffset EndSnapshotOffset { get; }
        int CaretOffset { get; set; }
        int StartOffset { get; set; }
        void SelectToLineEnd();
    }
}

// Stand-in for the QuaneniaSoftware SyntaxEditor's EditorViewSelectionEventArgs: a view whose selection (or caret) moved.
using System;

namespace QuaneniaSoftware.Windows.Controls.SyntaxEditor
{
    public class EditorViewSelectionEventArgs : EventArgs
    {
        public EditorViewSelectionEventArgs(IEditorView view)
        {
            this.View = view;
        }

        public IEditorView View { get; private set; }
    }
}

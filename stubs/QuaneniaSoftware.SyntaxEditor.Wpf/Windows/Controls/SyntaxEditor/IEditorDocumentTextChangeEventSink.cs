// Stand-in for the QuaneniaSoftware SyntaxEditor's IEditorDocumentTextChangeEventSink: a language service told of text changes in an editor.
using System;
using System.Collections.Generic;

namespace QuaneniaSoftware.Windows.Controls.SyntaxEditor
{
    public interface IEditorDocumentTextChangeEventSink
    {
        void NotifyDocumentTextChanged(SyntaxEditor editor, EditorSnapshotChangedEventArgs e);
        void NotifyDocumentTextChanging(SyntaxEditor editor, EditorSnapshotChangingEventArgs e);
    }
}

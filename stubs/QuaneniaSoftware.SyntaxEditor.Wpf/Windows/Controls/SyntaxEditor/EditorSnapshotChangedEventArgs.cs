// Stand-in for the QuaneniaSoftware SyntaxEditor's EditorSnapshotChangedEventArgs: a text change made in an editor, and the text typed.
using System;
using System.Collections.Generic;

namespace QuaneniaSoftware.Windows.Controls.SyntaxEditor
{
    public class EditorSnapshotChangedEventArgs : EventArgs
    {
        public EditorSnapshotChangedEventArgs(QuaneniaSoftware.Text.ITextChange textChange, string typedText)
        {
            this.TextChange = textChange;
            this.TypedText = typedText;
        }

        public bool Handled { get; set; }
        public QuaneniaSoftware.Text.ITextChange TextChange { get; private set; }
        public string TypedText { get; private set; }
    }
}

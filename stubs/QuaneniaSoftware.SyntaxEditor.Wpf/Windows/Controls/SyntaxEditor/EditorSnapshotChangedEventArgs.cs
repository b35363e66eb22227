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

        public EditorSnapshotChangedEventArgs(QuaneniaSoftware.Text.ITextChange textChange, string typedText, QuaneniaSoftware.Text.TextSnapshotRange changedSnapshotRange, bool isTypedWordStart)
            : this(textChange, typedText)
        {
            this.ChangedSnapshotRange = changedSnapshotRange;
            this.IsTypedWordStart = isTypedWordStart;
        }
        /// <summary>The range the change covers in the new snapshot.</summary>
        public QuaneniaSoftware.Text.TextSnapshotRange ChangedSnapshotRange { get; private set; }
        /// <summary>Whether the typed text starts a word (a letter typed after a non-word character).</summary>
        public bool IsTypedWordStart { get; private set; }
        public bool Handled { get; set; }
        public QuaneniaSoftware.Text.ITextChange TextChange { get; private set; }
        public string TypedText { get; private set; }
    }
}

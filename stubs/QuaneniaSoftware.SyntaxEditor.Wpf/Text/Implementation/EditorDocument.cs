// Stand-in for the QuaneniaSoftware SyntaxEditor's EditorDocument: a code document that tells of each text change and
// marks itself modified.
using System;

namespace QuaneniaSoftware.Text.Implementation
{
    public class EditorDocument : CodeDocument, IEditorDocument
    {
        public Tagging.IIndicatorManager IndicatorManager { get; } = new Tagging.Implementation.IndicatorManager();

        public bool IsModified { get; set; }

        public event EventHandler<TextSnapshotChangedEventArgs> TextChanged;

        public new void SetText(string text)
        {
            ITextSnapshot oldSnapshot = this.CurrentSnapshot;
            base.SetText(text);
            this.IsModified = true;
            this.TextChanged?.Invoke(this, new TextSnapshotChangedEventArgs(oldSnapshot, this.CurrentSnapshot));
        }
    }
}

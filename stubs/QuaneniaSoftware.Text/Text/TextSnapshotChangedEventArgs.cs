// Stand-in for the QuaneniaSoftware text framework's TextSnapshotChangedEventArgs: a document's text before and after a change.
using System;

namespace QuaneniaSoftware.Text
{
    public class TextSnapshotChangedEventArgs : EventArgs
    {
        public TextSnapshotChangedEventArgs(ITextSnapshot oldSnapshot, ITextSnapshot newSnapshot)
        {
            this.OldSnapshot = oldSnapshot;
            this.NewSnapshot = newSnapshot;
        }

        public ITextSnapshot OldSnapshot { get; private set; }

        public ITextSnapshot NewSnapshot { get; private set; }
    }
}

// Stand-in for the QuaneniaSoftware text framework's TextSnapshotRange: a range within a snapshot.
using System;
using System.Collections.Generic;

namespace QuaneniaSoftware.Text
{
    public struct TextSnapshotRange
    {
        private readonly ITextSnapshot snapshot;
        private readonly TextRange textRange;

        public TextSnapshotRange(ITextSnapshot snapshot, TextRange textRange)
        {
            this.snapshot = snapshot;
            this.textRange = textRange;
        }

        public TextSnapshotRange(ITextSnapshot snapshot, int startOffset, int endOffset)
            : this(snapshot, new TextRange(startOffset, endOffset)) { }

        public ITextSnapshot Snapshot { get { return this.snapshot; } }
        public TextRange TextRange { get { return this.textRange; } }
        public int StartOffset { get { return this.textRange.StartOffset; } }
        public int EndOffset { get { return this.textRange.EndOffset; } }
        public bool IsDeleted { get { return this.snapshot == null || this.textRange.IsDeleted; } }
        public string Text { get { return this.snapshot.GetSubstring(this.textRange); } }
        /// <summary>The snapshot line the range starts on.</summary>
        public ITextSnapshotLine StartLine { get { return new Implementation.TextSnapshotLine(this.snapshot, this.snapshot.OffsetToPosition(this.StartOffset).Line); } }

        public static bool operator ==(TextSnapshotRange left, TextSnapshotRange right) { return left.snapshot == right.snapshot && left.textRange == right.textRange; }
        public static bool operator !=(TextSnapshotRange left, TextSnapshotRange right) { return !(left == right); }
        public override bool Equals(object obj) { return obj is TextSnapshotRange && this == (TextSnapshotRange)obj; }
        public override int GetHashCode() { return this.textRange.GetHashCode(); }
    }
}

// Stand-in for the QuaneniaSoftware text framework's TextSnapshotOffset: an offset within a snapshot.
using System;
using System.Collections.Generic;

namespace QuaneniaSoftware.Text
{
    public struct TextSnapshotOffset
    {
        private readonly ITextSnapshot snapshot;
        private readonly int offset;
    
        public TextSnapshotOffset(ITextSnapshot snapshot, int offset)
        {
            this.snapshot = snapshot;
            this.offset = offset;
        }
    
        public ITextSnapshot Snapshot { get { return this.snapshot; } }
        public int Offset { get { return this.offset; } }
        public bool IsDeleted { get { return this.snapshot == null || this.offset < 0; } }
        public ITextSnapshotLine Line { get { return new Implementation.TextSnapshotLine(this.snapshot, this.snapshot.OffsetToPosition(this.offset).Line); } }
    public TextPosition Position { get { return this.snapshot.OffsetToPosition(this.offset); } }
    
        public static bool operator ==(TextSnapshotOffset left, TextSnapshotOffset right) { return left.snapshot == right.snapshot && left.offset == right.offset; }
        public static bool operator !=(TextSnapshotOffset left, TextSnapshotOffset right) { return !(left == right); }
        public override bool Equals(object obj) { return obj is TextSnapshotOffset && this == (TextSnapshotOffset)obj; }
        public override int GetHashCode() { return this.offset; }
    }
}

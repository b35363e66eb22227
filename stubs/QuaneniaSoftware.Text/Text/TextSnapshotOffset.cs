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
        /// <summary>The column of the offset on its line, a tab reaching the next multiple of the document's tab size.</summary>
        public int Column
        {
            get
            {
                ICodeDocument document = this.snapshot.Document as ICodeDocument;
                int tabSize = (document != null && document.TabSize > 0) ? document.TabSize : 4;
                ITextSnapshotLine line = this.Line;
                int column = 0;
                for (int i = line.StartOffset; i < this.offset; i++)
                    column = (this.snapshot[i] == '\t') ? (column / tabSize + 1) * tabSize : column + 1;
                return column;
            }
        }

        public TextPosition Position { get { return this.snapshot.OffsetToPosition(this.offset); } }

        public static bool operator ==(TextSnapshotOffset left, TextSnapshotOffset right) { return left.snapshot == right.snapshot && left.offset == right.offset; }
        public static bool operator !=(TextSnapshotOffset left, TextSnapshotOffset right) { return !(left == right); }
        public override bool Equals(object obj) { return obj is TextSnapshotOffset && this == (TextSnapshotOffset)obj; }
        public override int GetHashCode() { return this.offset; }
    }
}

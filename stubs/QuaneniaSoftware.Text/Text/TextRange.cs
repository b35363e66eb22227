// Stand-in for the QuaneniaSoftware text framework's TextRange: a start and end offset in a text.
using System;
using System.Collections.Generic;

namespace QuaneniaSoftware.Text
{
    public struct TextRange
    {
        public static readonly TextRange Deleted = new TextRange(-1, -1);

        private readonly int startOffset;
        private readonly int endOffset;

        public TextRange(int offset) : this(offset, offset) { }

        public TextRange(int startOffset, int endOffset)
        {
            this.startOffset = startOffset;
            this.endOffset = endOffset;
        }

        public int StartOffset { get { return this.startOffset; } }
        public int EndOffset { get { return this.endOffset; } }
        public int Length { get { return Math.Abs(this.endOffset - this.startOffset); } }
        public int FirstOffset { get { return Math.Min(this.startOffset, this.endOffset); } }
        public int LastOffset { get { return Math.Max(this.startOffset, this.endOffset); } }
        public bool IsDeleted { get { return this.startOffset < 0 || this.endOffset < 0; } }

        public static bool operator ==(TextRange left, TextRange right) { return left.startOffset == right.startOffset && left.endOffset == right.endOffset; }
        public static bool operator !=(TextRange left, TextRange right) { return !(left == right); }
        public override bool Equals(object obj) { return obj is TextRange && this == (TextRange)obj; }
        public override int GetHashCode() { return this.startOffset ^ (this.endOffset << 16); }
        public override string ToString() { return this.startOffset + "-" + this.endOffset; }
    }
}

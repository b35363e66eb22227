// Stand-in for the QuaneniaSoftware text framework's snapshot line: a line's range, its first non-blank offset and its indent in columns.
using System;
using System.Collections.Generic;

namespace QuaneniaSoftware.Text.Implementation
{
    public class TextSnapshotLine : ITextSnapshotLine
    {
        private readonly ITextSnapshot snapshot;

        public TextSnapshotLine(ITextSnapshot snapshot, int index)
        {
            this.snapshot = snapshot;
            this.Index = index;
            this.StartOffset = snapshot.PositionToOffset(new TextPosition(index, 0));
            int end = this.StartOffset;
            while (end < snapshot.Length && snapshot[end] != '\n')
                end++;
            this.EndOffset = (end > this.StartOffset && snapshot[end - 1] == '\r') ? end - 1 : end;
        }

        public int Index { get; private set; }
        public int StartOffset { get; private set; }
        public int EndOffset { get; private set; }
        public TextSnapshotRange SnapshotRange { get { return new TextSnapshotRange(this.snapshot, this.StartOffset, this.EndOffset); } }
        public string Text { get { return this.snapshot.GetSubstring(new TextRange(this.StartOffset, this.EndOffset)); } }

        /// <summary>The offset of the line's first character that is not a space or tab (the line's end if there is none).</summary>
        public int FirstNonWhitespaceCharacterOffset
        {
            get
            {
                int offset = this.StartOffset;
                while (offset < this.EndOffset && (this.snapshot[offset] == ' ' || this.snapshot[offset] == '\t'))
                    offset++;
                return offset;
            }
        }

        /// <summary>The columns of the line's leading spaces and tabs, a tab reaching the next multiple of the document's tab size.</summary>
        public int IndentAmount
        {
            get
            {
                ICodeDocument document = this.snapshot.Document as ICodeDocument;
                int tabSize = (document != null && document.TabSize > 0) ? document.TabSize : 4;
                int columns = 0;
                for (int offset = this.StartOffset; offset < this.FirstNonWhitespaceCharacterOffset; offset++)
                    columns = (this.snapshot[offset] == '\t') ? (columns / tabSize + 1) * tabSize : columns + 1;
                return columns;
            }
        }
    }
}

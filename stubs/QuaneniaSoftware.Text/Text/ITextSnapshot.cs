// Stand-in for the QuaneniaSoftware text framework's ITextSnapshot: one unchanging version of a document's text.
using System;
using System.Collections.Generic;

namespace QuaneniaSoftware.Text
{
    public interface ITextSnapshot
    {
        ITextDocument Document { get; }
        string Text { get; }
        int Length { get; }
        char this[int offset] { get; }
        ITextSnapshotReader GetReader(int offset);
        string GetSubstring(TextRange textRange);
        TextPosition OffsetToPosition(int offset);
        int PositionToOffset(TextPosition position);
        IList<ITextSnapshotLine> Lines { get; }
        TextRange GetWordTextRange(int offset);
        TextRange TextRange { get; }
        TextSnapshotRange SnapshotRange { get; }
    }
}

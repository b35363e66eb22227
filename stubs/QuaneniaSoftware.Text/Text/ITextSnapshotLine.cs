// Stand-in for the QuaneniaSoftware text framework's ITextSnapshotLine: one line of a snapshot.
using System;
using System.Collections.Generic;

namespace QuaneniaSoftware.Text
{
    public interface ITextSnapshotLine
    {
        int Index { get; }
        int StartOffset { get; }
        int EndOffset { get; }
        int FirstNonWhitespaceCharacterOffset { get; }
        int IndentAmount { get; }
        string Text { get; }
        TextSnapshotRange SnapshotRange { get; }
    }
}

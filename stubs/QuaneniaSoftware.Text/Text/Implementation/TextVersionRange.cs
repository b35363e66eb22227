// Stand-in for the QuaneniaSoftware text framework's version range. The stand-in's snapshots keep no edit history, so a
// range is carried to another snapshot at the same offsets, cut to that snapshot's length.
using System;

namespace QuaneniaSoftware.Text.Implementation
{
    public class TextVersionRange : ITextVersionRange
    {
        public TextVersionRange(TextSnapshotRange range)
        {
            this.StartOffset = range.StartOffset;
            this.EndOffset = range.EndOffset;
        }

        public int StartOffset { get; private set; }

        public int EndOffset { get; private set; }

        public TextSnapshotRange Translate(ITextSnapshot snapshot)
        {
            int start = Math.Max(0, Math.Min(snapshot.Length, this.StartOffset));
            int end = Math.Max(start, Math.Min(snapshot.Length, this.EndOffset));
            return new TextSnapshotRange(snapshot, start, end);
        }
    }
}

// The context factory's translation of an offset into the snapshot its parse data was made from.
using System;
using System.Collections.Generic;
using QuaneniaSoftware.Text.Parsing;

namespace QuaneniaSoftware.Text.Languages.Python.Implementation
{
    public partial class PythonContextFactory
    {
        /// <summary>
        /// The offset in the parse data's snapshot: the same offset, kept within that snapshot's text
        /// (the offset as given when the parse data has no snapshot or the same one).
        /// </summary>
        private static TextSnapshotOffset TranslateToParseDataSnapshot(IPythonParseData parseData, TextSnapshotOffset snapshotOffset)
        {
            if ((parseData == null) || (parseData.Snapshot == null) || (parseData.Snapshot == snapshotOffset.Snapshot))
                return snapshotOffset;
            return new TextSnapshotOffset(parseData.Snapshot, Math.Min(snapshotOffset.Offset, parseData.Snapshot.Length));
        }
    }
}

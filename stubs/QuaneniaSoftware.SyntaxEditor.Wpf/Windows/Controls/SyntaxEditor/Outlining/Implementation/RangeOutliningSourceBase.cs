// Stand-in for the QuaneniaSoftware SyntaxEditor's RangeOutliningSourceBase: collapsible ranges kept for a snapshot and carried to a newer one.
using System;
using System.Collections.Generic;

namespace QuaneniaSoftware.Windows.Controls.SyntaxEditor.Outlining.Implementation
{
    public abstract class RangeOutliningSourceBase : IOutliningSource
    {
        private readonly List<QuaneniaSoftware.Text.TextRange> nodeRanges = new List<QuaneniaSoftware.Text.TextRange>();

        protected RangeOutliningSourceBase(QuaneniaSoftware.Text.ITextSnapshot snapshot)
        {
            this.Snapshot = snapshot;
        }

        public QuaneniaSoftware.Text.ITextSnapshot Snapshot { get; private set; }

        public IList<QuaneniaSoftware.Text.TextRange> NodeRanges { get { return this.nodeRanges.AsReadOnly(); } }

        protected void AddNode(QuaneniaSoftware.Text.TextRange textRange)
        {
            this.nodeRanges.Add(textRange);
        }

        /// <summary>Moves the ranges to another snapshot; without the editor's change tracking they are kept within its text.</summary>
        public void TranslateTo(QuaneniaSoftware.Text.ITextSnapshot snapshot)
        {
            if (snapshot == null || snapshot == this.Snapshot)
                return;
            for (int i = this.nodeRanges.Count - 1; i >= 0; i--)
            {
                QuaneniaSoftware.Text.TextRange range = this.nodeRanges[i];
                if (range.LastOffset > snapshot.Length)
                    this.nodeRanges.RemoveAt(i);
            }
            this.Snapshot = snapshot;
        }
    }
}

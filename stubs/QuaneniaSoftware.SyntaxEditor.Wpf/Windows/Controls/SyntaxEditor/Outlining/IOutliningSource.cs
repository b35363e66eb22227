// Stand-in for the QuaneniaSoftware SyntaxEditor's IOutliningSource: the collapsible ranges of a snapshot.
using System;
using System.Collections.Generic;

namespace QuaneniaSoftware.Windows.Controls.SyntaxEditor.Outlining
{
    public interface IOutliningSource
    {
        QuaneniaSoftware.Text.ITextSnapshot Snapshot { get; }
        IList<QuaneniaSoftware.Text.TextRange> NodeRanges { get; }
    }
}

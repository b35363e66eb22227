// Stand-in for the QuaneniaSoftware SyntaxEditor's IOutliner: a language's outlining service.
using System;
using System.Collections.Generic;

namespace QuaneniaSoftware.Windows.Controls.SyntaxEditor.Outlining
{
    public interface IOutliner
    {
        IOutliningSource GetOutliningSource(QuaneniaSoftware.Text.ITextSnapshot snapshot);
        AutomaticOutliningUpdateTrigger UpdateTrigger { get; }
    }
}

// Stand-in for the QuaneniaSoftware SyntaxEditor's ICompletionFilter: keeps or removes completion items.
using System;
using System.Collections.Generic;

namespace QuaneniaSoftware.Windows.Controls.SyntaxEditor.IntelliPrompt
{
    public interface ICompletionFilter
    {
        string Key { get; }
        CompletionFilterResult Filter(ICompletionSession session, ICompletionItem item);
    }
}

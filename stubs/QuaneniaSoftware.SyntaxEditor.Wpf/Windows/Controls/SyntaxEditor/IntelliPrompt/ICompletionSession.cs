// Stand-in for the QuaneniaSoftware SyntaxEditor's ICompletionSession: a completion list opened in a view.
using System;
using System.Collections.Generic;

namespace QuaneniaSoftware.Windows.Controls.SyntaxEditor.IntelliPrompt
{
    public interface ICompletionSession
    {
        IList<ICompletionFilter> Filters { get; }
        void SortItems();
    }
}

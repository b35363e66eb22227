// Stand-in for the QuaneniaSoftware SyntaxEditor's CompletionFilterResult.
using System;
using System.Collections.Generic;

namespace QuaneniaSoftware.Windows.Controls.SyntaxEditor.IntelliPrompt
{
    public enum CompletionFilterResult
    {
        Keep,
        Remove,
    }
}

// Stand-in for the QuaneniaSoftware SyntaxEditor's CompletionMatchOptions.
using System;
using System.Collections.Generic;

namespace QuaneniaSoftware.Windows.Controls.SyntaxEditor.IntelliPrompt
{
    [Flags]
    public enum CompletionMatchOptions
    {
        None = 0,
        UseAcronyms = 1,
        UseShorthand = 2,
        IsCaseInsensitive = 4,
        RequiresExact = 8,
    }
}

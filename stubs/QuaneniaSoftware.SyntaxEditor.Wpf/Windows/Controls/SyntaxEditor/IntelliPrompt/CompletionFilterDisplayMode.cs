// Stand-in for the QuaneniaSoftware SyntaxEditor's CompletionFilterDisplayMode: how a filter shows in the list.
using System;
using System.Collections.Generic;

namespace QuaneniaSoftware.Windows.Controls.SyntaxEditor.IntelliPrompt
{
    public enum CompletionFilterDisplayMode
    {
        None,
        ToggleButton,
        Tab,
        TabSelected,
    }
}

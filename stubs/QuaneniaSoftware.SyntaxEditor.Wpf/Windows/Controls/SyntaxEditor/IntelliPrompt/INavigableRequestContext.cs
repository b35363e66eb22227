// Stand-in for the QuaneniaSoftware SyntaxEditor's INavigableRequestContext: what asks for symbols.
using System;
using System.Collections.Generic;

namespace QuaneniaSoftware.Windows.Controls.SyntaxEditor.IntelliPrompt
{
    public interface INavigableRequestContext
    {
        string Key { get; }
    }
}

// Stand-in for the QuaneniaSoftware SyntaxEditor's INavigableSymbolSet: the symbols a provider gives.
using System;
using System.Collections.Generic;

namespace QuaneniaSoftware.Windows.Controls.SyntaxEditor.IntelliPrompt
{
    public interface INavigableSymbolSet : IEnumerable<INavigableSymbol>
    {
    }
}

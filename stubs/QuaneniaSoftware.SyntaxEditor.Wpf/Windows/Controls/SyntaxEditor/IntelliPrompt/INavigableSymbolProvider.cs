// Stand-in for the QuaneniaSoftware SyntaxEditor's INavigableSymbolProvider: gives the symbols of a document.
using System;
using System.Collections.Generic;

namespace QuaneniaSoftware.Windows.Controls.SyntaxEditor.IntelliPrompt
{
    public interface INavigableSymbolProvider
    {
        INavigableSymbolSet GetSymbols(INavigableRequestContext context, QuaneniaSoftware.Text.TextSnapshotOffset snapshotOffset, INavigableSymbol parentSymbol);
    }
}

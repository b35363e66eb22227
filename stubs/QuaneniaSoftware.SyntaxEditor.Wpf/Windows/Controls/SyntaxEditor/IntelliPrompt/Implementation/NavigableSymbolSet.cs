// Stand-in for the QuaneniaSoftware SyntaxEditor's NavigableSymbolSet.
using System;
using System.Collections.Generic;

namespace QuaneniaSoftware.Windows.Controls.SyntaxEditor.IntelliPrompt.Implementation
{
    public class NavigableSymbolSet : INavigableSymbolSet
    {
        private readonly List<INavigableSymbol> symbols = new List<INavigableSymbol>();

        public NavigableSymbolSet(IEnumerable<INavigableSymbol> symbols)
        {
            if (symbols != null)
                this.symbols.AddRange(symbols);
        }

        public IEnumerator<INavigableSymbol> GetEnumerator() { return this.symbols.GetEnumerator(); }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() { return this.GetEnumerator(); }
    }
}

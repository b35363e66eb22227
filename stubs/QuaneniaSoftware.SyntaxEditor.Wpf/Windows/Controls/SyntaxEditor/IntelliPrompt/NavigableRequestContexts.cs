// Stand-in for the QuaneniaSoftware SyntaxEditor's the navigable request contexts.
using System;
using System.Collections.Generic;

namespace QuaneniaSoftware.Windows.Controls.SyntaxEditor.IntelliPrompt
{
    public static class NavigableRequestContexts
    {
        private sealed class Context : INavigableRequestContext
        {
            public Context(string key) { this.Key = key; }
            public string Key { get; private set; }
        }

        public static readonly INavigableRequestContext NavigableSymbolSelector = new Context("NavigableSymbolSelector");
    }
}

// Stand-in for the QuaneniaSoftware SyntaxEditor's completion item collection: the items of a session, filled in a batch.
using System;
using System.Collections.Generic;

namespace QuaneniaSoftware.Windows.Controls.SyntaxEditor.IntelliPrompt.Implementation
{
    public class CompletionItemCollection : System.Collections.ObjectModel.Collection<ICompletionItem>
    {
        private sealed class Batch : IDisposable
        {
            public void Dispose() { }
        }

        /// <summary>Starts a batch of changes (the list is redrawn once, after it).</summary>
        public IDisposable CreateBatch() { return new Batch(); }

        public void AddRange(IEnumerable<ICompletionItem> items)
        {
            foreach (ICompletionItem item in items)
                this.Add(item);
        }

        /// <summary>Sorts the items by their text.</summary>
        public void Sort()
        {
            List<ICompletionItem> sorted = new List<ICompletionItem>(this);
            sorted.Sort((x, y) => string.Compare(x.Text, y.Text, StringComparison.OrdinalIgnoreCase));
            this.Clear();
            foreach (ICompletionItem item in sorted)
                this.Add(item);
        }
    }
}

// Stand-in for the QuaneniaSoftware SyntaxEditor's CompletionSession: a completion list; opening it in a view is the editor's (here it only records the view and range).
using System;
using System.Collections.Generic;

namespace QuaneniaSoftware.Windows.Controls.SyntaxEditor.IntelliPrompt.Implementation
{
    public class CompletionSession : ICompletionSession
    {
        private readonly List<ICompletionFilter> filters = new List<ICompletionFilter>();
        private readonly CompletionItemCollection items = new CompletionItemCollection();

        public bool CanCommitWithoutPopup { get; set; }
        public bool CanFilterUnmatchedItems { get; set; }
        public bool CanHighlightMatchedText { get; set; }
        public QuaneniaSoftware.Text.RegularExpressions.CharClass CommitCharacters { get; set; }
        public object Context { get; set; }
        public CompletionMatchOptions MatchOptions { get; set; }
        public IList<ICompletionFilter> Filters { get { return this.filters; } }
        public CompletionItemCollection Items { get { return this.items; } }
        public bool IsOpen { get; private set; }
        public IEditorView View { get; private set; }
        public QuaneniaSoftware.Text.TextRange? TextRange { get; private set; }

        public void SortItems() { this.items.Sort(); }

        public void Open(IEditorView view)
        {
            this.View = view;
            this.IsOpen = true;
        }

        public void Open(IEditorView view, QuaneniaSoftware.Text.TextRange textRange)
        {
            this.TextRange = textRange;
            this.Open(view);
        }
    }
}

// Stand-in for the QuaneniaSoftware SyntaxEditor's CompletionFilter: a filter of the completion list, shown as a button or tab.
using System;
using System.Collections.Generic;

namespace QuaneniaSoftware.Windows.Controls.SyntaxEditor.IntelliPrompt.Implementation
{
    public class CompletionFilter : ICompletionFilter
    {
        private readonly Func<ICompletionSession, ICompletionItem, CompletionFilterResult> filter;

        public CompletionFilter(string key, Func<ICompletionSession, ICompletionItem, CompletionFilterResult> filter)
        {
            if (filter == null)
                throw new ArgumentNullException("filter");
            this.Key = key;
            this.filter = filter;
        }

        public string Key { get; private set; }
        public CompletionFilterDisplayMode DisplayMode { get; set; }
        public string GroupName { get; set; }
        public object ToolTip { get; set; }
        public object Content { get; set; }
        public System.Windows.Input.KeyGesture KeyGesture { get; set; }

        public CompletionFilterResult Filter(ICompletionSession session, ICompletionItem item) { return this.filter(session, item); }
    }
}

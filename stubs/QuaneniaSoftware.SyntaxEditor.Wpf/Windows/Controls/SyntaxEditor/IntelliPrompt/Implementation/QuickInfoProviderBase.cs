// Stand-in for the QuaneniaSoftware SyntaxEditor's QuickInfoProviderBase: a language's hover popup service. The editor asks
// for the context at the pointer and, when it is of one of the provider's context types, has the provider open a session.
using System;
using System.Collections.Generic;
using System.Linq;

namespace QuaneniaSoftware.Windows.Controls.SyntaxEditor.IntelliPrompt.Implementation
{
    public abstract class QuickInfoProviderBase
    {
        protected abstract IEnumerable<Type> ContextTypes { get; }

        public abstract object GetContext(IEditorView view, int offset);

        protected abstract bool RequestSession(IEditorView view, object context);

        /// <summary>The editor's hover: opens the session for the context at the offset, if there is one of a known type.</summary>
        public bool RequestSession(IEditorView view, int offset)
        {
            object context = this.GetContext(view, offset);
            return context != null && this.ContextTypes.Contains(context.GetType()) && this.RequestSession(view, context);
        }
    }
}

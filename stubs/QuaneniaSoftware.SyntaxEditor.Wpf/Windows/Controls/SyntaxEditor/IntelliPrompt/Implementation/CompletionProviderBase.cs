// Stand-in for the QuaneniaSoftware SyntaxEditor's CompletionProviderBase: a language's completion list service.
using System;
using System.Collections.Generic;

namespace QuaneniaSoftware.Windows.Controls.SyntaxEditor.IntelliPrompt.Implementation
{
    public abstract class CompletionProviderBase
    {
        public abstract bool RequestSession(IEditorView view, bool canCommitWithoutPopup);
    }
}

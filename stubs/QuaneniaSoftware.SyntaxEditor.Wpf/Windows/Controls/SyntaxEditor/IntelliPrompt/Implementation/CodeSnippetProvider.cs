// Stand-in for the QuaneniaSoftware SyntaxEditor's CodeSnippetProvider: a language service that expands a snippet's shortcut
// word, typed before the caret, into the snippet's code.
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;

namespace QuaneniaSoftware.Windows.Controls.SyntaxEditor.IntelliPrompt.Implementation
{
    public class CodeSnippetProvider
    {
        public ICodeSnippetFolder RootFolder { get; set; }

        /// <summary>The editor hands each key pressed in a view to its language's snippet provider.</summary>
        public void NotifyViewKeyDown(IEditorView view, KeyEventArgs e) => this.OnViewKeyDown(view, e);

        protected virtual void OnViewKeyDown(IEditorView view, KeyEventArgs e)
        {
        }

        /// <summary>
        /// Expands the word before the caret when it is a snippet's shortcut; returns whether it did.
        /// </summary>
        protected bool CheckForShortcut(IEditorView view)
        {
            QuaneniaSoftware.Text.IEditorDocument document = view?.SyntaxEditor?.Document;
            if (document == null || this.RootFolder == null)
            {
                return false;
            }

            string text = document.CurrentSnapshot.Text;
            int caret = view.Selection.CaretOffset;
            int start = caret;
            while (start > 0 && char.IsLetterOrDigit(text[start - 1]))
            {
                start--;
            }

            string word = text.Substring(start, caret - start);
            ICodeSnippet snippet = word.Length == 0 ? null : AllSnippets(this.RootFolder).FirstOrDefault(s => s.Shortcut == word);
            if (snippet == null)
            {
                return false;
            }

            document.SetText(text.Substring(0, start) + snippet.Text + text.Substring(caret));
            view.Selection.CaretOffset = start + snippet.Text.Length;
            return true;
        }

        private static IEnumerable<ICodeSnippet> AllSnippets(ICodeSnippetFolder folder) =>
            folder.Snippets.Concat(folder.Folders.SelectMany(AllSnippets));
    }
}

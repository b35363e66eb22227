/*
 * Snippet provider that treats Tab and Return as shortcut triggers. It marks the key handled only
 * when CheckForShortcut reports a match. Other keys, or null input, go to base handling.
 */
using System.Runtime.CompilerServices;
using System.Windows.Input;
using QuaneniaSoftware.Text.Utility;
using QuaneniaSoftware.Windows.Controls.SyntaxEditor.IntelliPrompt.Implementation;

internal class ShortcutSnippetProvider : CodeSnippetProvider
{
    protected override void OnViewKeyDown(QuaneniaSoftware.Windows.Controls.SyntaxEditor.IEditorView view, KeyEventArgs e)
    {
        if ((view != null) && (e != null))
        {
            if ((e.Key == Key.Tab) || (e.Key == Key.Return))
            {
                e.Handled = CheckForShortcut(view);
                return;
            }
        }
        base.OnViewKeyDown(view, e);
    }
}

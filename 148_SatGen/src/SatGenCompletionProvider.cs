/*
 * Offers completion items taken from the command catalog. It also opens completion automatically
 * when the user starts typing a word. Its boolean properties are turned into match option flags
 * each time a session is requested. Text change notifications arrive through the sink interface
 * and are forwarded to the virtual handlers.
 */
using QuaneniaSoftware.Windows.Controls.SyntaxEditor;
using QuaneniaSoftware.Windows.Controls.SyntaxEditor.IntelliPrompt;
using QuaneniaSoftware.Windows.Controls.SyntaxEditor.IntelliPrompt.Implementation;
using System;

internal class SatGenCompletionProvider : CompletionProviderBase, IEditorDocumentTextChangeEventSink
{
    public bool CanHighlightMatchedText { get ; set; }
    public bool IsCaseSensitive { get ; set ; }
    public bool RequiresExact { get; set; }
    public bool UseAcronyms { get; set; }
    public bool UseShorthand { get; set; }

    public override bool RequestSession(QuaneniaSoftware.Windows.Controls.SyntaxEditor.IEditorView view, bool canCommitWithoutPopup)
    {
        CompletionSession session = new CompletionSession();
        session.CanCommitWithoutPopup = canCommitWithoutPopup;
        session.CanHighlightMatchedText = this.CanHighlightMatchedText;
        // Starts from None and adds one flag per setting. For example, the defaults set in
        // CreateSyntaxLanguage give IsCaseInsensitive, UseAcronyms and UseShorthand.
        session.MatchOptions = CompletionMatchOptions.None;
        if (!this.IsCaseSensitive)
        {
            session.MatchOptions |= CompletionMatchOptions.IsCaseInsensitive;
        }
        if (this.RequiresExact)
        {
            session.MatchOptions |= CompletionMatchOptions.RequiresExact;
        }
        if (this.UseAcronyms)
        {
            session.MatchOptions |= CompletionMatchOptions.UseAcronyms;
        }
        if (this.UseShorthand)
        {
            session.MatchOptions |= CompletionMatchOptions.UseShorthand;
        }
        // The catalog is queried on every request using the view's highlighting registry. Each
        // entry becomes an item with its name, icon and HTML description.
        var kindConfigurations = CommandCatalog.GetCatalogEntries(view.HighlightingStyleRegistry);
        for (int i = 0; i < kindConfigurations.Length; i++)
        {
            var config = kindConfigurations[i];
            session.Items.Add(new CompletionItem(config.Name, new CommonImageSourceProvider(config.CommonImageKind), new HtmlContentProvider(config.Description)));
        }

        // With no items, no session opens and false tells the caller nothing was shown.
        if (session.Items.Count > 0)
        {
            view.Scroller.ScrollToCaret();
            session.SortItems();
            session.Open(view);
            return true;
        }
        return false;
    }
    protected virtual void OnSnapshotChanged(QuaneniaSoftware.Windows.Controls.SyntaxEditor.SyntaxEditor editor, EditorSnapshotChangedEventArgs e)
    {
        if ((editor == null) || (e == null))
        {
            return;
        }
        var change = e.TextChange;
        // Ignores changes that did not come from the editor's active view.
        if ((change == null) || (change.Source != editor.ActiveView))
        {
            return;
        }
        // Any space anywhere on the first changed line suppresses auto-completion. Typing inside
        // "foo bar", for example, never triggers it.
        if (e.ChangedSnapshotRange.StartLine.Text.Contains(' '))
        {
            return;
        }
        // Checking for an open completion session avoids starting a second one on top of it.
        if (e.IsTypedWordStart && !editor.IntelliPrompt.Sessions.Contains(IntelliPromptSessionTypes.Completion))
        {
            EditorCommands.RequestIntelliPromptCompletionSession.Execute(editor.ActiveView);
        }
    }
    /// <summary>
    /// Empty hook that subclasses can override.
    /// </summary>
    protected virtual void OnSnapshotChanging(QuaneniaSoftware.Windows.Controls.SyntaxEditor.SyntaxEditor editor, EditorSnapshotChangingEventArgs e)
    {
    }

    void IEditorDocumentTextChangeEventSink.NotifyDocumentTextChanged(QuaneniaSoftware.Windows.Controls.SyntaxEditor.SyntaxEditor editor, EditorSnapshotChangedEventArgs e)
    {
        this.OnSnapshotChanged(editor, e);
    }
    void IEditorDocumentTextChangeEventSink.NotifyDocumentTextChanging(QuaneniaSoftware.Windows.Controls.SyntaxEditor.SyntaxEditor editor, EditorSnapshotChangingEventArgs e)
    {
        this.OnSnapshotChanging(editor, e);
    }
}

using System;
using System.Windows;
using QuaneniaSoftware.Text;
using QuaneniaSoftware.Text.Tagging;
using QuaneniaSoftware.Text.Tagging.Implementation;
using QuaneniaSoftware.Windows.Controls.SyntaxEditor.IntelliPrompt.Implementation;
using Melmevo.SatGen.SyntaxEditor;

/// <summary>
/// Adds, clears and navigates error indicators on an editor document.
/// </summary>
internal static class ErrorIndicatorManager
{
    #region Methods
    #region Internal

    /// <summary>
    /// Adds an error indicator that represents a compilation error.
    /// </summary>
    /// <param name="document">The document.</param>
    /// <param name="indicatorRange">The indicator range.</param>
    /// <param name="errorMessage">The error message.</param>
    public static void AddErrorIndicator(IEditorDocument document, TextSnapshotRange indicatorRange, string errorMessage)
    {
        Melmevo.SatGen.SyntaxEditor.ErrorIndicatorTag tag = new ErrorIndicatorTag();
        tag.ContentProvider = new PlainTextContentProvider(errorMessage);

        // Dispatcher.Invoke runs the change on the UI thread and blocks until it finishes, so
        // callers may be on any thread. Application.Current must exist.
        Application.Current.Dispatcher.Invoke(() => document.IndicatorManager.Add<ErrorIndicatorTagger, ErrorIndicatorTag>(indicatorRange, tag));
    }

    /// <summary>
    /// Clears all indicators in the <see cref="ErrorIndicatorTagger" />.
    /// </summary>
    /// <param name="document">The document to clear error indicators from.</param>
    public static void ClearErrorIndicators(IEditorDocument document)
    {
        Application.Current.Dispatcher.Invoke(new Action(() => document.IndicatorManager.Clear<ErrorIndicatorTagger, ErrorIndicatorTag>()));
    }

    /// <summary>
    /// Finds the next error indicator in the specified document.
    /// </summary>
    /// <param name="document">The document.</param>
    public static void FindNextError(IEditorDocument document)
    {
        TagSearchOptions<ErrorIndicatorTag> options = new TagSearchOptions<ErrorIndicatorTag>();
        // Wrapping lets the search continue past the document edge instead of stopping there.
        options.CanWrap = true;
        options.SearchUp = false;

        ZoomIndicator(document, options);
    }

    /// <summary>
    /// Finds the previous error indicator in the specified document.
    /// </summary>
    /// <param name="document">The document.</param>
    public static void FindPreviousError(IEditorDocument document)
    {
        TagSearchOptions<ErrorIndicatorTag> options = new TagSearchOptions<ErrorIndicatorTag>();
        options.CanWrap = true;
        options.SearchUp = true;

        ZoomIndicator(document, options);
    }
    #endregion
    #region Private

    private static IEditorDocument lastSearchedDocument;
    private static ITextVersionRange lastFoundRange;

    private static void ZoomIndicator(IEditorDocument document, ITagSearchOptions<ErrorIndicatorTag> options)
    {
        // The search starts after the last indicator found in this document, or at the end offset of the current snapshot.
        TextSnapshotOffset startOffset = new TextSnapshotOffset(document.CurrentSnapshot, document.CurrentSnapshot.SnapshotRange.EndOffset);
        if (lastFoundRange != null && lastSearchedDocument == document)
        {
            TextSnapshotRange lastRange = lastFoundRange.Translate(document.CurrentSnapshot);
            startOffset = new TextSnapshotOffset(document.CurrentSnapshot, options.SearchUp ? lastRange.StartOffset : lastRange.EndOffset);
        }
        TagVersionRange<ErrorIndicatorTag> range = document.IndicatorManager.FindNext<ErrorIndicatorTagger, ErrorIndicatorTag>(startOffset, options);

        // Null means no indicator was found, and then no event is raised.
        if (range != null)
        {
            lastSearchedDocument = document;
            lastFoundRange = range.VersionRange;
            // Subscribers receive the range that was found.
            EditorEvents.RaiseErrorIndicatorAdded(range);
        }
    }
    #endregion
    #endregion
}

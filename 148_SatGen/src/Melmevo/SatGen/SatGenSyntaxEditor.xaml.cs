/*
 * Connects the syntax editor to the shared EditorEvents: a loaded language opens an IntelliPrompt
 * completion session, a style change puts the caret at the start of the text, cleared errors put
 * it at the end, and a new error indicator selects that error's line. Each caret handler then
 * gives the editor focus. The handlers follow the control's lifetime, so only a loaded control
 * reacts to these events.
 */
using System.Windows;
using System.Windows.Controls;
using QuaneniaSoftware.Text.Tagging;
using Melmevo.SatGen.SyntaxEditor;
using QuaneniaSoftware.Windows.Controls.SyntaxEditor;

namespace Melmevo.SatGen
{
    /// <summary>
    /// Interaction logic for SatGenSyntaxEditor.xaml
    /// </summary>
    public partial class SatGenSyntaxEditor : UserControl
    {
        public SatGenSyntaxEditor()
        {
            // These handlers are attached here and again on Loaded, and removed on Unloaded.
            EditorEvents.LanguageLoaded += PromptEventDispatcherGotFocus;
            EditorEvents.StylesChanged += PromptEventDispatcherGotFocusAndSelectAll;
            EditorEvents.ErrorsCleared += PromptEventDispatcherGotFocusAndFocusEnd;
            EditorEvents.ErrorIndicatorAdded += PromptEventDispatcherGotFocusAndSelectLine;
            InitializeComponent();
            Loaded += SatGenSyntaxEditor_Loaded;
            Unloaded += SatGenSyntaxEditor_Unloaded;
        }

        private void SatGenSyntaxEditor_Loaded(object sender, RoutedEventArgs e)
        {
            // Detaching first undoes the constructor's subscriptions, so after the lines below
            // each handler is attached once, and a control loaded again after Unloaded gets them
            // back.
            SatGenSyntaxEditor_Unloaded(sender, e);
            EditorEvents.LanguageLoaded += PromptEventDispatcherGotFocus;
            EditorEvents.StylesChanged += PromptEventDispatcherGotFocusAndSelectAll;
            EditorEvents.ErrorsCleared += PromptEventDispatcherGotFocusAndFocusEnd;
            EditorEvents.ErrorIndicatorAdded += PromptEventDispatcherGotFocusAndSelectLine;
            // This runs PromptEventDispatcherGotFocusAndFocusEnd, which puts the caret at the end
            // of the text and focuses the editor each time the control loads.
            EditorEvents.RaiseErrorsCleared();
        }

        private void PromptEventDispatcherGotFocus(object sender, System.EventArgs e)
        {
            // The session is requested only when the command allows it for the current active
            // view.
            if (EditorCommands.RequestIntelliPromptCompletionSession.CanExecute(Editor.ActiveView))
            {
                EditorCommands.RequestIntelliPromptCompletionSession.Execute(Editor.ActiveView);
            }
        }

        private void PromptEventDispatcherGotFocusAndSelectAll(object sender, System.EventArgs e)
        {
            Editor.ActiveView.Selection.CaretOffset = Editor.Document.CurrentSnapshot.TextRange.StartOffset;
            Editor.Focus();
        }

        private void PromptEventDispatcherGotFocusAndFocusEnd(object sender, System.EventArgs e)
        {
            Editor.ActiveView.Selection.CaretOffset = Editor.Document.CurrentSnapshot.TextRange.EndOffset;
            Editor.Focus();
        }
        
        private void PromptEventDispatcherGotFocusAndSelectLine(object sender, TagVersionRange<ErrorIndicatorTag> e)
        {
            // The tag's range is translated to the current snapshot because it may refer to an
            // older version of the text. The selection starts at the error and extends to the line
            // end, and then the caret moves to the end of the error range.
            Editor.ActiveView.Selection.StartOffset = e.VersionRange.Translate(Editor.ActiveView.CurrentSnapshot).StartOffset;
            Editor.ActiveView.Selection.SelectToLineEnd();
            Editor.ActiveView.Selection.CaretOffset = e.VersionRange.Translate(Editor.ActiveView.CurrentSnapshot).EndOffset;

            Editor.Focus();
        }

        private void SatGenSyntaxEditor_Unloaded(object sender, RoutedEventArgs e)
        {
            EditorEvents.LanguageLoaded -= PromptEventDispatcherGotFocus;
            EditorEvents.StylesChanged -= PromptEventDispatcherGotFocusAndSelectAll;
            EditorEvents.ErrorsCleared -= PromptEventDispatcherGotFocusAndFocusEnd;
            EditorEvents.ErrorIndicatorAdded -= PromptEventDispatcherGotFocusAndSelectLine;
        }
    }
}

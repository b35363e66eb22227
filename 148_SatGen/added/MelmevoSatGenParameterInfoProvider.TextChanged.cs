using QuaneniaSoftware.Windows.Controls.SyntaxEditor;

namespace Melmevo.SatGen.SyntaxEditor
{
    public sealed partial class MelmevoSatGenParameterInfoProvider
    {
        /// <summary>
        /// After an edit in the active view, an open parameter popup is kept, moved or closed as on a caret move;
        /// typing a separator that starts a parameter (",", "@" or a space) opens it.
        /// </summary>
        private void NotifyDocumentTextChanged(QuaneniaSoftware.Windows.Controls.SyntaxEditor.SyntaxEditor editor, EditorSnapshotChangedEventArgs e)
        {
            IEditorView view = editor?.ActiveView;
            if (view == null || e == null)
            {
                return;
            }

            if (editor.IntelliPrompt.Sessions.Contains(QuaneniaSoftware.Windows.Controls.SyntaxEditor.IntelliPrompt.IntelliPromptSessionTypes.ParameterInfo))
            {
                this.NotifySelectionChanged(view, new EditorViewSelectionEventArgs(view));
            }
            else if (e.TypedText == "," || e.TypedText == "@" || e.TypedText == " ")
            {
                this.RequestSession(view);
            }
        }
    }
}

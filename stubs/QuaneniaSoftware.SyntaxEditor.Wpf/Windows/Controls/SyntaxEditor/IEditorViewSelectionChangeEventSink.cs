// Stand-in for the QuaneniaSoftware SyntaxEditor's IEditorViewSelectionChangeEventSink: a language service told of selection moves.
namespace QuaneniaSoftware.Windows.Controls.SyntaxEditor
{
    public interface IEditorViewSelectionChangeEventSink
    {
        void NotifySelectionChanged(IEditorView view, EditorViewSelectionEventArgs e);
    }
}

// Stand-in for the QuaneniaSoftware SyntaxEditor's popup sessions: a session opened in a view over a text range.
namespace QuaneniaSoftware.Windows.Controls.SyntaxEditor.IntelliPrompt
{
    public interface IIntelliPromptSession
    {
        object SessionType { get; }
        bool IsOpen { get; }
        IEditorView View { get; }
        QuaneniaSoftware.Text.TextSnapshotRange SnapshotRange { get; }
        void Close(bool cancelled);
    }

    public interface IParameterInfoSession : IIntelliPromptSession
    {
    }

    public interface IQuickInfoSession : IIntelliPromptSession
    {
    }
}

// Stand-in for the QuaneniaSoftware SyntaxEditor's IntelliPromptSessionBase: a popup session; opening it registers it with
// the view's editor (drawing the popup is the editor's, not rebuilt here).
using QuaneniaSoftware.Text;

namespace QuaneniaSoftware.Windows.Controls.SyntaxEditor.IntelliPrompt.Implementation
{
    public abstract class IntelliPromptSessionBase : IIntelliPromptSession
    {
        public abstract object SessionType { get; }

        public object Context { get; set; }

        public bool IsOpen { get; private set; }

        public IEditorView View { get; private set; }

        public TextSnapshotRange SnapshotRange { get; private set; }

        public void Open(IEditorView view, TextRange textRange)
        {
            this.View = view;
            this.SnapshotRange = new TextSnapshotRange(view.CurrentSnapshot, textRange);
            this.IsOpen = true;
            view.SyntaxEditor?.IntelliPrompt.Sessions.Add(this);
        }

        public void Close(bool cancelled)
        {
            if (!this.IsOpen)
            {
                return;
            }

            this.IsOpen = false;
            this.View?.SyntaxEditor?.IntelliPrompt.Sessions.Remove(this);
        }
    }
}

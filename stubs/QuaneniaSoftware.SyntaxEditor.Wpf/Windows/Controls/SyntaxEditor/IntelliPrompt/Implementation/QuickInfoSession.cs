// Stand-in for the QuaneniaSoftware SyntaxEditor's QuickInfoSession: the hover popup and its content.
namespace QuaneniaSoftware.Windows.Controls.SyntaxEditor.IntelliPrompt.Implementation
{
    public class QuickInfoSession : IntelliPromptSessionBase, IQuickInfoSession
    {
        public override object SessionType => IntelliPromptSessionTypes.QuickInfo;

        public object Content { get; set; }
    }
}

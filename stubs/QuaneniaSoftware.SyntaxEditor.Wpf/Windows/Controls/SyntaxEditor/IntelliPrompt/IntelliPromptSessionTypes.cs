// Stand-in for the QuaneniaSoftware SyntaxEditor's IntelliPromptSessionTypes: the kinds of popup session, one open at a time
// per kind.
namespace QuaneniaSoftware.Windows.Controls.SyntaxEditor.IntelliPrompt
{
    public static class IntelliPromptSessionTypes
    {
        public static readonly object Completion = "Completion";
        public static readonly object ParameterInfo = "ParameterInfo";
        public static readonly object QuickInfo = "QuickInfo";
    }
}

// Stand-in for the QuaneniaSoftware SyntaxEditor's ParameterInfoProviderBase: a language's signature popup service,
// registered under a key.
namespace QuaneniaSoftware.Windows.Controls.SyntaxEditor.IntelliPrompt.Implementation
{
    public abstract class ParameterInfoProviderBase
    {
        protected ParameterInfoProviderBase(string key)
        {
            this.Key = key;
        }

        public string Key { get; private set; }

        public abstract bool RequestSession(IEditorView view);
    }
}

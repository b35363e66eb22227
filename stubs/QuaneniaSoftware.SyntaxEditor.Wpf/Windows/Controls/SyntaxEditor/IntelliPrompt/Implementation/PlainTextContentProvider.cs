// Stand-in for the QuaneniaSoftware SyntaxEditor's PlainTextContentProvider: popup content that is plain text.
namespace QuaneniaSoftware.Windows.Controls.SyntaxEditor.IntelliPrompt.Implementation
{
    public class PlainTextContentProvider : IContentProvider
    {
        private readonly string text;

        public PlainTextContentProvider(string text)
        {
            this.text = text;
        }

        public object GetContent() { return this.text; }
    }
}

// Stand-in for the QuaneniaSoftware SyntaxEditor's ParameterInfoSession: the signature popup, its signatures and the one shown.
using System.Collections.Generic;

namespace QuaneniaSoftware.Windows.Controls.SyntaxEditor.IntelliPrompt.Implementation
{
    public class ParameterInfoSession : IntelliPromptSessionBase, IParameterInfoSession
    {
        public override object SessionType => IntelliPromptSessionTypes.ParameterInfo;

        public IList<SignatureItem> Items { get; } = new List<SignatureItem>();

        public SignatureItem Selection { get; set; }
    }

    public class SignatureItem
    {
        public SignatureItem(IContentProvider contentProvider)
        {
            this.ContentProvider = contentProvider;
        }

        public IContentProvider ContentProvider { get; private set; }
    }
}

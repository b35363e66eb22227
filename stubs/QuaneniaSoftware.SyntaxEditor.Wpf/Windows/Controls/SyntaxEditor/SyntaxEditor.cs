// Stand-in for the QuaneniaSoftware SyntaxEditor control: its document, its active view and its open popup sessions (the
// editing surface itself is not rebuilt).
using System;
using System.Collections.Generic;

namespace QuaneniaSoftware.Windows.Controls.SyntaxEditor
{
    public class SyntaxEditor : System.Windows.Controls.Control
    {
        public IEditorView ActiveView { get; set; }

        public QuaneniaSoftware.Text.IEditorDocument Document { get; set; } = new QuaneniaSoftware.Text.Implementation.EditorDocument();

        public IntelliPrompt.IntelliPromptManager IntelliPrompt { get; } = new IntelliPrompt.IntelliPromptManager();
    }
}

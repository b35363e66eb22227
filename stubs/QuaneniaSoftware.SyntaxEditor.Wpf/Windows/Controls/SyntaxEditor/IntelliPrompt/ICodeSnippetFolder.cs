// Stand-in for the QuaneniaSoftware SyntaxEditor's code snippet folder and snippet: named snippets, each with a shortcut word
// that expands to its code.
using System.Collections.Generic;

namespace QuaneniaSoftware.Windows.Controls.SyntaxEditor.IntelliPrompt
{
    public interface ICodeSnippetFolder
    {
        string Name { get; }
        IList<ICodeSnippetFolder> Folders { get; }
        IList<ICodeSnippet> Snippets { get; }
    }

    public interface ICodeSnippet
    {
        string Title { get; }
        string Shortcut { get; }
        string Text { get; }
    }
}

// Stand-in for the QuaneniaSoftware text framework's ITag and IIndicatorTag: data attached to a text range; an indicator
// tag is drawn in the editor's margin and shows its content on hover.
using QuaneniaSoftware.Windows.Controls.SyntaxEditor.IntelliPrompt;

namespace QuaneniaSoftware.Text.Tagging
{
    public interface ITag
    {
    }

    public interface IIndicatorTag : ITag
    {
        IContentProvider ContentProvider { get; }
    }
}

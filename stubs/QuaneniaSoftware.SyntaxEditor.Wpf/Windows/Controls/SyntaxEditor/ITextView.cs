// Stand-in for the QuaneniaSoftware SyntaxEditor's ITextView: a view's text and its drawing styles.
namespace QuaneniaSoftware.Windows.Controls.SyntaxEditor
{
    public interface ITextView
    {
        QuaneniaSoftware.Text.ITextSnapshot CurrentSnapshot { get; }
        Highlighting.IHighlightingStyleRegistry HighlightingStyleRegistry { get; }
        System.Windows.Media.Color DefaultBackgroundColor { get; }
    }
}

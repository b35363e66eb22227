// Stand-in for the QuaneniaSoftware SyntaxEditor's ITextViewLine: one line as laid out in a view.
using System.Windows;

namespace QuaneniaSoftware.Windows.Controls.SyntaxEditor
{
    public interface ITextViewLine
    {
        QuaneniaSoftware.Text.TextRange TextRange { get; }

        Rect Bounds { get; }
    }
}

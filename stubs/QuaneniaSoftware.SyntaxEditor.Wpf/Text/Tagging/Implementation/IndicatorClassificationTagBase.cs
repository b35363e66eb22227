// Stand-in for the QuaneniaSoftware text framework's IndicatorClassificationTagBase: an indicator tag that also classifies
// (colours) its text and draws its own glyph in the margin.
using QuaneniaSoftware.Windows.Controls.SyntaxEditor.IntelliPrompt;

namespace QuaneniaSoftware.Text.Tagging.Implementation
{
    public abstract class IndicatorClassificationTagBase : IIndicatorTag
    {
        public abstract IClassificationType ClassificationType { get; }

        public IContentProvider ContentProvider { get; set; }

        public virtual void DrawGlyph(QuaneniaSoftware.Windows.Controls.SyntaxEditor.Implementation.TextViewDrawContext context, QuaneniaSoftware.Windows.Controls.SyntaxEditor.ITextViewLine viewLine, TagSnapshotRange<IIndicatorTag> tagRange, System.Windows.Rect bounds)
        {
        }
    }
}

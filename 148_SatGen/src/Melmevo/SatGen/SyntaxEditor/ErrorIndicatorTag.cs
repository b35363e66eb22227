/*
 * Defines the tag used to mark errors in the editor. A single shared "Error" classification is
 * registered with a highlighting style: a resource-defined background and a white foreground.
 * DrawGlyph paints a filled circle with an X across it, centered in the given bounds.
 */
using System;
using System.Linq;

namespace Melmevo.SatGen.SyntaxEditor;

public class ErrorIndicatorTag : QuaneniaSoftware.Text.Tagging.Implementation.IndicatorClassificationTagBase
{
    private static QuaneniaSoftware.Text.IClassificationType _classificationType = new QuaneniaSoftware.Text.Implementation.ClassificationType("Error");

    /// <summary>Gets the <see cref="QuaneniaSoftware.Text.IClassificationType" /> of this tag.</summary>
    /// <value>The <see cref="QuaneniaSoftware.Text.IClassificationType" /> of this tag.</value>
    public override QuaneniaSoftware.Text.IClassificationType ClassificationType
    {
        get { return _classificationType; }
    }

    /// <summary>
    /// Each channel is read as an Int32 and narrowed to a byte.
    /// </summary>
    private static System.Windows.Media.Color _color = System.Windows.Media.Color.FromRgb((byte)ResourceArrays.GetInt32(102), (byte)ResourceArrays.GetInt32(103), (byte)ResourceArrays.GetInt32(104));

    private static System.Windows.Media.Color _textColor = System.Windows.Media.Colors.White;

    /// <summary>Initializes static members of the <see cref="ErrorIndicatorTag"/> class.</summary>
    static ErrorIndicatorTag()
    {
        QuaneniaSoftware.Windows.Controls.SyntaxEditor.Highlighting.AmbientHighlightingStyleRegistry.Instance.Register(_classificationType, new QuaneniaSoftware.Windows.Controls.SyntaxEditor.Highlighting.Implementation.HighlightingStyle() { Background = _color, Foreground = _textColor });
    }

    public override void DrawGlyph(QuaneniaSoftware.Windows.Controls.SyntaxEditor.Implementation.TextViewDrawContext context, QuaneniaSoftware.Windows.Controls.SyntaxEditor.ITextViewLine viewLine, QuaneniaSoftware.Text.Tagging.TagSnapshotRange<QuaneniaSoftware.Text.Tagging.IIndicatorTag> tagRange, System.Windows.Rect bounds)
    {
        // The size is the smaller bound side minus 2, rounded, then clamped to 16–19. For example,
        // 20×30 gives 18, 12×12 gives 10 raised to 16, and 30×30 gives 28 capped at 19.
        double size = Math.Max(16, Math.Min(19, Math.Round(Math.Min(bounds.Width, bounds.Height) - 2)));
        // Centering a glyph wider than the bounds gives a negative offset, so it spills over
        // evenly on both sides.
        double left = bounds.Left + (bounds.Width - size) / 2;
        double top = bounds.Top + (bounds.Height - size) / 2;

        context.FillEllipse(new System.Windows.Rect(left, top, size, size), _color);
        // With size 16, the strokes run from (2,2) to (10,10) and from (10,2) to (2,10), relative
        // to the glyph's corner.
        context.DrawLine(new System.Windows.Point(left + 2, top + 2), new System.Windows.Point(left + size - 6, top + size - 6), _textColor, QuaneniaSoftware.Windows.Controls.Rendering.LineKind.Solid, ResourceArrays.GetSingle(1));
        context.DrawLine(new System.Windows.Point(left + size - 6, top + 2), new System.Windows.Point(left + 2, top + size - 6), _textColor, QuaneniaSoftware.Windows.Controls.Rendering.LineKind.Solid, ResourceArrays.GetSingle(1));
    }
}

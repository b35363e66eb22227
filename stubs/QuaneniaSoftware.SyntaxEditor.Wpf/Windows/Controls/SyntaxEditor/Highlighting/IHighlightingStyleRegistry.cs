// Stand-in for the QuaneniaSoftware SyntaxEditor's IHighlightingStyleRegistry: the classification types and their styles.
using System;
using System.Collections.Generic;

namespace QuaneniaSoftware.Windows.Controls.SyntaxEditor.Highlighting
{
    public interface IHighlightingStyleRegistry
    {
        IColorPalette CurrentColorPalette { get; }
        IColorPalette LightColorPalette { get; }
        IColorPalette DarkColorPalette { get; }
        QuaneniaSoftware.Text.IClassificationType GetClassificationType(string key);
        IHighlightingStyle this[string key] { get; }
        void Register(QuaneniaSoftware.Text.IClassificationType classificationType, IHighlightingStyle style);
    }
}

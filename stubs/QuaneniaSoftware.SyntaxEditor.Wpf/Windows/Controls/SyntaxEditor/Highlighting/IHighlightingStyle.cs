// Stand-in for the QuaneniaSoftware SyntaxEditor's IHighlightingStyle: how a classification type is drawn.
using System;
using System.Collections.Generic;

namespace QuaneniaSoftware.Windows.Controls.SyntaxEditor.Highlighting
{
    public interface IHighlightingStyle
    {
        System.Windows.Media.Color? Foreground { get; set; }
    }
}

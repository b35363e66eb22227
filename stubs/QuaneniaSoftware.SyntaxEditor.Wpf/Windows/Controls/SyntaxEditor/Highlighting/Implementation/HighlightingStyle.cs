// Stand-in for the QuaneniaSoftware SyntaxEditor's HighlightingStyle.
using System;
using System.Collections.Generic;

namespace QuaneniaSoftware.Windows.Controls.SyntaxEditor.Highlighting.Implementation
{
    public class HighlightingStyle : IHighlightingStyle
    {
        public System.Windows.Media.Color? Foreground { get; set; }
        public System.Windows.Media.Color? Background { get; set; }
    }
}

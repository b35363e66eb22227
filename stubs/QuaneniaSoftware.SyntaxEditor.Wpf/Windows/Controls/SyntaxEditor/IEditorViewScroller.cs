// Stand-in for the QuaneniaSoftware SyntaxEditor's IEditorViewScroller: scrolls a view.
using System;
using System.Collections.Generic;

namespace QuaneniaSoftware.Windows.Controls.SyntaxEditor
{
    public interface IEditorViewScroller
    {
        void ScrollToCaret();
    }
}

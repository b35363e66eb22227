// Stand-in for the QuaneniaSoftware SyntaxEditor's SyntaxEditor control (the editor is not rebuilt): the view that has the focus.
using System;
using System.Collections.Generic;

namespace QuaneniaSoftware.Windows.Controls.SyntaxEditor
{
    public class SyntaxEditor : System.Windows.Controls.Control
    {
        public IEditorView ActiveView { get; set; }
    }
}

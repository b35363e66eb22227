// Stand-in for the QuaneniaSoftware SyntaxEditor's IndentMode.
using System;
using System.Collections.Generic;

namespace QuaneniaSoftware.Windows.Controls.SyntaxEditor
{
    public enum IndentMode
    {
        None,
        Block,
        Smart,
    }
}

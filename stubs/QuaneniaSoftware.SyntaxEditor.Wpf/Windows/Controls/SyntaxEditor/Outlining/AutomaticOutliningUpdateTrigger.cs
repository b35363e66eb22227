// Stand-in for the QuaneniaSoftware SyntaxEditor's AutomaticOutliningUpdateTrigger: when a document's outlining is worked out again.
using System;
using System.Collections.Generic;

namespace QuaneniaSoftware.Windows.Controls.SyntaxEditor.Outlining
{
    public enum AutomaticOutliningUpdateTrigger
    {
        TextChanged,
        ParseDataChanged,
    }
}

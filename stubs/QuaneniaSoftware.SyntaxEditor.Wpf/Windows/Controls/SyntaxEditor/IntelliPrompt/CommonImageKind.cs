// Stand-in for the QuaneniaSoftware SyntaxEditor's CommonImageKind: the editor's stock images for list items.
using System;
using System.Collections.Generic;

namespace QuaneniaSoftware.Windows.Controls.SyntaxEditor.IntelliPrompt
{
    public enum CommonImageKind
    {
        Class,
        ClassInternal,
        Constant,
        Keyword,
        ParameterInfo,
        MembersGroup,
        Method,
        MethodInternal,
        Module,
        Namespace,
        Property,
    }
}

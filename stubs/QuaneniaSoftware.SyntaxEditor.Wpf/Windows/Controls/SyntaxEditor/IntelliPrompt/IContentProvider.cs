// Stand-in for the QuaneniaSoftware SyntaxEditor's IContentProvider: gives the content shown in a popup.
using System;
using System.Collections.Generic;

namespace QuaneniaSoftware.Windows.Controls.SyntaxEditor.IntelliPrompt
{
    public interface IContentProvider
    {
        object GetContent();
    }
}

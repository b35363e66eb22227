// Stand-in for the QuaneniaSoftware SyntaxEditor's ICompletionItem: an item of a completion list.
using System;
using System.Collections.Generic;

namespace QuaneniaSoftware.Windows.Controls.SyntaxEditor.IntelliPrompt
{
    public interface ICompletionItem
    {
        string Text { get; }
        object Tag { get; }
        IImageSourceProvider ImageSourceProvider { get; }
        IContentProvider DescriptionProvider { get; }
    }
}

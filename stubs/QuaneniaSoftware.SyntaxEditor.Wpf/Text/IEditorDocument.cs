// Stand-in for the QuaneniaSoftware SyntaxEditor's IEditorDocument: the code document an editor shows, with its indicators,
// its modified flag and a text-changed event.
using System;

namespace QuaneniaSoftware.Text
{
    public interface IEditorDocument : ICodeDocument
    {
        Tagging.IIndicatorManager IndicatorManager { get; }

        new string FileName { get; set; }

        bool IsModified { get; set; }

        void SetText(string text);

        event EventHandler<TextSnapshotChangedEventArgs> TextChanged;
    }
}

// Stand-in for the QuaneniaSoftware text framework's ITextDocument: a document whose text is read through snapshots.
using System;
using System.Collections.Generic;

namespace QuaneniaSoftware.Text
{
    public interface ITextDocument
    {
        ITextSnapshot CurrentSnapshot { get; }
    string FileName { get; }
    }
}

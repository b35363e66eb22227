// Stand-in for the QuaneniaSoftware text framework's ICodeDocument: a document with a syntax language and parse data.
using System;
using System.Collections.Generic;

namespace QuaneniaSoftware.Text
{
    public interface ICodeDocument : ITextDocument
    {
        ISyntaxLanguage Language { get; }
        Parsing.IParseData ParseData { get; }
        int TabSize { get; }
    }
}

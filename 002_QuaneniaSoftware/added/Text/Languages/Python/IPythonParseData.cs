// The parse data of a Python parse: the syntax tree and the snapshot it was made from.
using System;
using System.Collections.Generic;
using QuaneniaSoftware.Text.Parsing;

namespace QuaneniaSoftware.Text.Languages.Python
{
    public interface IPythonParseData : IParseData
    {
        IAstNode Ast { get; }
        ITextSnapshot Snapshot { get; }
    }
}

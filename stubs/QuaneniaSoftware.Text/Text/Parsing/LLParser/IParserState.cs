// Stand-in for the QuaneniaSoftware LL parser framework's IParserState: the state of a running LL parse (the engine's, not rebuilt).
using System;
using System.Collections.Generic;

namespace QuaneniaSoftware.Text.Parsing.LLParser
{
    public interface IParserState
    {
        ITokenReader TokenReader { get; }
        ITextSnapshot Snapshot { get; }
        ILLParser Parser { get; }
        IAstNodeBuilder AstNodeBuilder { get; }
        void ReportError(IParseError error);
    }
}

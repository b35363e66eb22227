// Stand-in for the QuaneniaSoftware LL parser framework's ITokenReader: the parser's reader of lexed tokens (the engine's, not rebuilt).
using System;
using System.Collections.Generic;

namespace QuaneniaSoftware.Text.Parsing.LLParser
{
    public interface ITokenReader
    {
        Lexing.IToken Token { get; }
        Lexing.IToken LookAheadToken { get; }
        bool IsAtEnd { get; }
        bool Advance();
        bool AdvanceTo(params int[] tokenIds);
        bool AreNext(params int[] tokenIds);
        string GetTokenText(Lexing.IToken token);
        void Push();
        void Pop();
    }
}

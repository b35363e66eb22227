// Stand-in for the QuaneniaSoftware text framework's IMergableLexer: a lexer that gives one token at a time from a reader.
using System;
using System.Collections.Generic;
using QuaneniaSoftware.Text.RegularExpressions;

namespace QuaneniaSoftware.Text.Lexing
{
    public interface IMergableLexer : ILexer
    {
        ILexicalState DefaultLexicalState { get; }
        ITokenIdProvider TokenIdProvider { get; }
        ILexicalStateIdProvider LexicalStateIdProvider { get; }
        IEnumerable<ILexicalStateTransition> GetAllLexicalStateTransitions();
        MergableLexerResult GetNextToken(ITextBufferReader reader, ILexicalState lexicalState);
    }
}

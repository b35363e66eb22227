// Stand-in for the QuaneniaSoftware text framework's ILexicalStateCollection: a lexer's lexical states.
using System;
using System.Collections.Generic;

namespace QuaneniaSoftware.Text.Lexing
{
    public interface ILexicalStateCollection : IList<ILexicalState>
    {
        ILexicalState this[string key] { get; }
    }
}

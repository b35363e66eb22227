// Stand-in for the QuaneniaSoftware text framework's ILexicalState: a state a lexer is in.
using System;
using System.Collections.Generic;

namespace QuaneniaSoftware.Text.Lexing
{
    public interface ILexicalState
    {
        int Id { get; }
        string Key { get; }
    }
}

// Stand-in for the QuaneniaSoftware text framework's ILexer: a language's lexer, a service of the language.
using System;
using System.Collections.Generic;

namespace QuaneniaSoftware.Text.Lexing
{
    public interface ILexer
    {
        string Key { get; }
    }
}

// Stand-in for the QuaneniaSoftware text framework's ILexicalStateIdProvider: the range of a language's lexical state ids.
using System;
using System.Collections.Generic;

namespace QuaneniaSoftware.Text.Lexing
{
    public interface ILexicalStateIdProvider
    {
        int MinId { get; }
        int MaxId { get; }
        string GetDescription(int id);
    }
}

// Stand-in for the QuaneniaSoftware text framework's ILexicalStateIdProvider: the range of a language's lexical state ids.
using System;
using System.Collections.Generic;

namespace QuaneniaSoftware.Text.Lexing
{
    public interface ILexicalStateIdProvider
    {
        int MinId { get; }
        int MaxId { get; }
        bool ContainsId(int id);
        string GetDescription(int id);
        string GetKey(int id);
    }
}

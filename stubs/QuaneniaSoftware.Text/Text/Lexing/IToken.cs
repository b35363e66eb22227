// Stand-in for the QuaneniaSoftware text framework's IToken: a lexed token (id and range).
using System;
using System.Collections.Generic;

namespace QuaneniaSoftware.Text.Lexing
{
    public interface IToken
    {
        int Id { get; }
        int LexicalStateId { get; }
        int StartOffset { get; }
        int EndOffset { get; }
        int Length { get; }
        TextRange TextRange { get; }
        TextPosition StartPosition { get; }
        TextPosition EndPosition { get; }
        string Key { get; }
    }
}

// Stand-in for the QuaneniaSoftware text framework's ILexicalStateTransition: a move from one lexical state into another.
using System;
using System.Collections.Generic;

namespace QuaneniaSoftware.Text.Lexing
{
    public interface ILexicalStateTransition
    {
        ILexicalState LexicalState { get; }
    }
}

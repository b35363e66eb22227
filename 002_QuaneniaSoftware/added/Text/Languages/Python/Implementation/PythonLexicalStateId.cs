// The lexical state ids of the Python lexer: it has one state.
using System;
using System.Collections.Generic;
using QuaneniaSoftware.Text.Lexing;

namespace QuaneniaSoftware.Text.Languages.Python.Implementation
{
    public class PythonLexicalStateId : ILexicalStateIdProvider
    {
        public const int Default = 1;

        public int MinId { get { return Default; } }
        public int MaxId { get { return Default; } }
        public string GetDescription(int id) { return (id == Default) ? "Default" : null; }
    }
}

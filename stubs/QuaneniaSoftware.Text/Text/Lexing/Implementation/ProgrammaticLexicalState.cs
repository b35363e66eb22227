// Stand-in for the QuaneniaSoftware text framework's ProgrammaticLexicalState: a lexical state whose tokens are found by code.
using System;
using System.Collections.Generic;

namespace QuaneniaSoftware.Text.Lexing.Implementation
{
    public class ProgrammaticLexicalState : ILexicalState
    {
        public ProgrammaticLexicalState(int id, string key)
        {
            this.Id = id;
            this.Key = key;
        }

        public int Id { get; private set; }
        public string Key { get; private set; }
        public IList<ILexicalStateTransition> ChildLexicalStateTransitions { get; } = new List<ILexicalStateTransition>();
        public override string ToString() { return this.Key; }
    }
}

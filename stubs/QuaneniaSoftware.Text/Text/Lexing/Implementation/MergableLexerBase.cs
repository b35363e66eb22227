// Stand-in for the QuaneniaSoftware text framework's MergableLexerBase: the base of a hand-written lexer.
using System;
using System.Collections.Generic;

namespace QuaneniaSoftware.Text.Lexing.Implementation
{
    public abstract class MergableLexerBase : IMergableLexer
    {
        protected string KeyCore { get; set; }
        protected ITokenIdProvider TokenIdProviderCore { get; set; }
        protected ILexicalStateIdProvider LexicalStateIdProviderCore { get; set; }
        protected ILexicalState DefaultLexicalStateCore { get; set; }

        public string Key { get { return this.KeyCore; } }
        public ILexicalState DefaultLexicalState { get { return this.DefaultLexicalStateCore; } }
        public ITokenIdProvider TokenIdProvider { get { return this.TokenIdProviderCore; } }
        public ILexicalStateIdProvider LexicalStateIdProvider { get { return this.LexicalStateIdProviderCore; } }

        public abstract IEnumerable<ILexicalStateTransition> GetAllLexicalStateTransitions();
        public abstract MergableLexerResult GetNextToken(ITextBufferReader reader, ILexicalState lexicalState);
    }
}

// Stand-in for the QuaneniaSoftware text framework's LexicalStateTokenData: the lexical state a token was lexed in and its id.
using System;
using System.Collections.Generic;

namespace QuaneniaSoftware.Text.Lexing
{
    public class LexicalStateTokenData
    {
        public LexicalStateTokenData(ILexicalState lexicalState, int tokenId)
        {
            this.LexicalState = lexicalState;
            this.TokenId = tokenId;
        }

        public ILexicalState LexicalState { get; private set; }
        public int TokenId { get; private set; }
    }
}

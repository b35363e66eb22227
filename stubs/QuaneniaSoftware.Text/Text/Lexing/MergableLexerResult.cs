// Stand-in for the QuaneniaSoftware text framework's MergableLexerResult: what one call of a lexer found.
using System;
using System.Collections.Generic;
using QuaneniaSoftware.Text.RegularExpressions;

namespace QuaneniaSoftware.Text.Lexing
{
    public class MergableLexerResult
    {
        public static readonly MergableLexerResult NoMatch = new MergableLexerResult(MatchType.NoMatch, null);

        public MergableLexerResult(MatchType matchType, LexicalStateTokenData tokenData)
        {
            this.MatchType = matchType;
            this.TokenData = tokenData;
        }

        public MatchType MatchType { get; private set; }
        public LexicalStateTokenData TokenData { get; private set; }
        public bool IsSuccess { get { return this.MatchType != MatchType.NoMatch; } }
    }
}

// Stand-in for the QuaneniaSoftware text framework's token class: a token's id, lexical state and place in a snapshot.
using System;
using System.Collections.Generic;

namespace QuaneniaSoftware.Text.Lexing.Implementation
{
    public class Token : IToken
    {
        private readonly ITextSnapshot snapshot;

        public Token(ITextSnapshot snapshot, int id, int lexicalStateId, int startOffset, int endOffset)
        {
            this.snapshot = snapshot;
            this.Id = id;
            this.LexicalStateId = lexicalStateId;
            this.StartOffset = startOffset;
            this.EndOffset = endOffset;
        }

        public int Id { get; private set; }
        public int LexicalStateId { get; private set; }
        public int StartOffset { get; private set; }
        public int EndOffset { get; private set; }
        public int Length { get { return this.EndOffset - this.StartOffset; } }
        public TextRange TextRange { get { return new TextRange(this.StartOffset, this.EndOffset); } }
        public TextPosition StartPosition { get { return this.snapshot.OffsetToPosition(this.StartOffset); } }
        public TextPosition EndPosition { get { return this.snapshot.OffsetToPosition(this.EndOffset); } }
        /// <summary>The token's key: the text it covers (the lexers here key punctuation and words by their text).</summary>
        public string Key { get { return this.snapshot.GetSubstring(this.TextRange); } }
        public override string ToString() { return this.Id + " " + this.TextRange; }
    }
}

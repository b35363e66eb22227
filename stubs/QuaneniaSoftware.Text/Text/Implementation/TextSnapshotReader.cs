// Stand-in for the QuaneniaSoftware text framework's snapshot reader: moves through a snapshot by characters and by the tokens its lexer gives.
using System;
using System.Collections.Generic;

namespace QuaneniaSoftware.Text.Implementation
{
    public class TextSnapshotReader : ITextSnapshotReader
    {
        private readonly TextSnapshot snapshot;
        private readonly StringTextBufferReader bufferReader;

        public TextSnapshotReader(TextSnapshot snapshot, int offset)
        {
            if (snapshot == null)
                throw new ArgumentNullException("snapshot");
            this.snapshot = snapshot;
            this.bufferReader = new StringTextBufferReader(snapshot.Text, offset);
        }

        public ITextSnapshot Snapshot { get { return this.snapshot; } }
        public ITextBufferReader BufferReader { get { return this.bufferReader; } }
        public int Offset { get { return this.bufferReader.Offset; } set { this.bufferReader.Offset = value; } }
        public int Length { get { return this.bufferReader.Length; } }
        public bool IsAtSnapshotStart { get { return this.Offset <= 0; } }
        public bool IsAtSnapshotEnd { get { return this.Offset >= this.Length; } }
        public bool IsAtSnapshotLineStart { get { return this.Offset == this.SnapshotLine.StartOffset; } }
        public ITextSnapshotLine SnapshotLine { get { return new TextSnapshotLine(this.snapshot, this.snapshot.OffsetToPosition(this.Offset).Line); } }
        public bool IsAtSnapshotLineEnd { get { return this.Offset == this.SnapshotLine.EndOffset; } }
        /// <summary>Moves to the start of the token the offset is in (nowhere when it is in none).</summary>
        public void GoToCurrentTokenStart() { Lexing.IToken token = this.Token; if (token != null) this.Offset = token.StartOffset; }
        public void GoToCurrentSnapshotLineEnd() { this.Offset = this.SnapshotLine.EndOffset; }
        public bool IsAtTokenStart { get { Lexing.IToken token = this.Token; return token != null && token.StartOffset == this.Offset; } }

        /// <summary>The token that holds the offset, or <c>null</c> at the end of the snapshot.</summary>
        public Lexing.IToken Token { get { int index = this.IndexAt(this.Offset); return index >= 0 ? this.snapshot.GetTokens()[index] : null; } }

        public string TokenText { get { Lexing.IToken token = this.Token; return token != null ? this.snapshot.GetSubstring(token.TextRange) : null; } }

        public char ReadCharacterReverse() { return this.bufferReader.ReadReverse(); }

        public Lexing.IToken ReadToken()
        {
            Lexing.IToken token = this.Token;
            if (token != null)
                this.Offset = token.EndOffset;
            return token;
        }

        public Lexing.IToken ReadTokenReverse()
        {
            Lexing.IToken token = this.PeekTokenReverse();
            if (token != null)
                this.Offset = token.StartOffset;
            return token;
        }

        /// <summary>The token before the offset: the one holding it when the offset is inside a token, else the one ending there.</summary>
        public Lexing.IToken PeekTokenReverse()
        {
            IList<Lexing.IToken> tokens = this.snapshot.GetTokens();
            int index = this.IndexAt(this.Offset);
            if (index >= 0 && tokens[index].StartOffset < this.Offset)
                return tokens[index];
            index = (index >= 0) ? index - 1 : this.IndexAt(this.Offset - 1);
            return index >= 0 ? tokens[index] : null;
        }

        public bool GoToNextToken() { return this.GoToNextToken(null); }

        public bool GoToNextToken(Func<Lexing.IToken, bool> stop)
        {
            IList<Lexing.IToken> tokens = this.snapshot.GetTokens();
            for (int index = this.IndexAt(this.Offset) + 1; index > 0 && index < tokens.Count; index++)
                if (stop == null || stop(tokens[index]))
                {
                    this.Offset = tokens[index].StartOffset;
                    return true;
                }
            return false;
        }

        public bool GoToPreviousToken() { return this.GoToPreviousToken(null); }

        public bool GoToPreviousToken(Func<Lexing.IToken, bool> stop)
        {
            IList<Lexing.IToken> tokens = this.snapshot.GetTokens();
            int index = this.IndexAt(this.Offset);
            index = (index >= 0) ? index - 1 : this.IndexAt(this.Offset - 1);
            for (; index >= 0; index--)
                if (stop == null || stop(tokens[index]))
                {
                    this.Offset = tokens[index].StartOffset;
                    return true;
                }
            return false;
        }

        public bool GoToPreviousTokenWithId(params int[] ids)
        {
            return this.GoToPreviousToken(t => Array.IndexOf(ids, t.Id) != -1);
        }

        /// <summary>From a closing token, goes back to the opening token that matches it, counting nested pairs.</summary>
        public bool GoToPreviousMatchingTokenById(int closeId, int openId)
        {
            int depth = 0;
            int start = this.Offset;
            while (this.GoToPreviousToken())
            {
                int id = this.Token.Id;
                if (id == closeId)
                    depth++;
                else if (id == openId)
                {
                    if (depth == 0)
                        return true;
                    depth--;
                }
            }
            this.Offset = start;
            return false;
        }

        private int IndexAt(int offset)
        {
            IList<Lexing.IToken> tokens = this.snapshot.GetTokens();
            for (int i = 0; i < tokens.Count; i++)
                if (offset >= tokens[i].StartOffset && offset < tokens[i].EndOffset)
                    return i;
            return -1;
        }
    }
}

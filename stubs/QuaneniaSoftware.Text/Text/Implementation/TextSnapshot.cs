// Stand-in for the QuaneniaSoftware text framework's TextSnapshot: the text of a document at one moment; its tokens come from the language's lexer.
using System;
using System.Collections.Generic;

namespace QuaneniaSoftware.Text.Implementation
{
    public class TextSnapshot : ITextSnapshot
    {
        private readonly string text;
        private IList<Lexing.IToken> tokens;

        public TextSnapshot(ITextDocument document, string text)
        {
            this.Document = document;
            this.text = text ?? string.Empty;
        }

        public ITextDocument Document { get; private set; }
        public string Text { get { return this.text; } }
        public int Length { get { return this.text.Length; } }
        public char this[int offset] { get { return (offset >= 0 && offset < this.text.Length) ? this.text[offset] : '\0'; } }

        /// <summary>The snapshot's lines, the last one ending at the end of the text.</summary>
        public IList<ITextSnapshotLine> Lines
        {
            get
            {
                List<ITextSnapshotLine> lines = new List<ITextSnapshotLine>();
                int count = 1;
                foreach (char c in this.text)
                    if (c == '\n')
                        count++;
                for (int i = 0; i < count; i++)
                    lines.Add(new TextSnapshotLine(this, i));
                return lines;
            }
        }
        /// <summary>The range of the word (letters, digits, underscores) at or just before the offset; empty at the offset when there is none.</summary>
        public TextRange GetWordTextRange(int offset)
        {
            offset = Math.Max(0, Math.Min(this.text.Length, offset));
            int start = offset, end = offset;
            while (start > 0 && (char.IsLetterOrDigit(this.text[start - 1]) || this.text[start - 1] == '_'))
                start--;
            while (end < this.text.Length && (char.IsLetterOrDigit(this.text[end]) || this.text[end] == '_'))
                end++;
            return new TextRange(start, end);
        }
        public TextRange TextRange { get { return new TextRange(0, this.text.Length); } }
        public TextSnapshotRange SnapshotRange { get { return new TextSnapshotRange(this, this.TextRange); } }
        public ITextSnapshotReader GetReader(int offset) { return new TextSnapshotReader(this, offset); }

        public string GetSubstring(TextRange textRange)
        {
            int start = Math.Max(0, Math.Min(this.text.Length, textRange.FirstOffset));
            int end = Math.Max(start, Math.Min(this.text.Length, textRange.LastOffset));
            return this.text.Substring(start, end - start);
        }

        public TextPosition OffsetToPosition(int offset)
        {
            offset = Math.Max(0, Math.Min(this.text.Length, offset));
            int line = 0, lineStart = 0;
            for (int i = 0; i < offset; i++)
                if (this.text[i] == '\n')
                {
                    line++;
                    lineStart = i + 1;
                }
            return new TextPosition(line, offset - lineStart);
        }

        public int PositionToOffset(TextPosition position)
        {
            int line = 0, offset = 0;
            while (line < position.Line && offset < this.text.Length)
                if (this.text[offset++] == '\n')
                    line++;
            return Math.Min(this.text.Length, offset + position.Character);
        }

        /// <summary>
        /// The tokens of the whole text, lexed once by the lexer that the document's language holds
        /// as a service. Text the lexer does not match becomes one-character tokens of id 0.
        /// </summary>
        public IList<Lexing.IToken> GetTokens()
        {
            if (this.tokens == null)
            {
                List<Lexing.IToken> list = new List<Lexing.IToken>();
                ICodeDocument codeDocument = this.Document as ICodeDocument;
                Utility.IServiceLocator services = (codeDocument != null) ? codeDocument.Language as Utility.IServiceLocator : null;
                Lexing.IMergableLexer lexer = (services != null) ? services.GetService<Lexing.ILexer>() as Lexing.IMergableLexer : null;
                if (lexer != null)
                {
                    StringTextBufferReader reader = new StringTextBufferReader(this.text);
                    Lexing.ILexicalState state = lexer.DefaultLexicalState;
                    while (!reader.IsAtEnd)
                    {
                        int start = reader.Offset;
                        Lexing.MergableLexerResult result = lexer.GetNextToken(reader, state);
                        if (result.IsSuccess && reader.Offset > start)
                            list.Add(new Lexing.Implementation.Token(this, result.TokenData.TokenId, result.TokenData.LexicalState.Id, start, reader.Offset));
                        else
                        {
                            reader.Offset = start + 1;
                            list.Add(new Lexing.Implementation.Token(this, 0, state.Id, start, start + 1));
                        }
                    }
                }
                this.tokens = list;
            }
            return this.tokens;
        }
    }
}

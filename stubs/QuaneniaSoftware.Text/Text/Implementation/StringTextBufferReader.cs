// Stand-in for the QuaneniaSoftware text framework's text buffer reader, reading a plain string.
using System;
using System.Collections.Generic;

namespace QuaneniaSoftware.Text.Implementation
{
    /// <summary>Reads the characters of a string forwards and backwards; past either end it gives '\0'.</summary>
    public class StringTextBufferReader : ITextBufferReader
    {
        private readonly string text;
        private int offset;

        public StringTextBufferReader(string text) : this(text, 0) { }

        public StringTextBufferReader(string text, int offset)
        {
            this.text = text ?? string.Empty;
            this.Offset = offset;
        }

        public int Offset
        {
            get { return this.offset; }
            set { this.offset = Math.Max(0, Math.Min(this.text.Length, value)); }
        }

        public int Length { get { return this.text.Length; } }
        public bool IsAtEnd { get { return this.offset >= this.text.Length; } }
        public bool IsAtStart { get { return this.offset <= 0; } }

        public char Peek() { return this.offset < this.text.Length ? this.text[this.offset] : '\0'; }

        public char PeekReverse() { return this.offset > 0 ? this.text[this.offset - 1] : '\0'; }

        public char Read()
        {
            if (this.offset >= this.text.Length)
                return '\0';
            return this.text[this.offset++];
        }

        public char ReadReverse()
        {
            if (this.offset <= 0)
                return '\0';
            return this.text[--this.offset];
        }

        public string GetSubstring(int offset, int length)
        {
            int start = Math.Max(0, Math.Min(this.text.Length, offset));
            int end = Math.Max(start, Math.Min(this.text.Length, offset + length));
            return this.text.Substring(start, end - start);
        }
    }
}

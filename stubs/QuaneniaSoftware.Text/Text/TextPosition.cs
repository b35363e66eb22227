// Stand-in for the QuaneniaSoftware text framework's TextPosition: a zero-based line and character.
using System;
using System.Collections.Generic;

namespace QuaneniaSoftware.Text
{
    public struct TextPosition
    {
        private readonly int line;
        private readonly int character;

        public TextPosition(int line, int character)
        {
            this.line = line;
            this.character = character;
        }

        public int Line { get { return this.line; } }
        public int Character { get { return this.character; } }

        public static bool operator ==(TextPosition left, TextPosition right) { return left.line == right.line && left.character == right.character; }
        public static bool operator !=(TextPosition left, TextPosition right) { return !(left == right); }
        public override bool Equals(object obj) { return obj is TextPosition && this == (TextPosition)obj; }
        public override int GetHashCode() { return (this.line << 16) ^ this.character; }
        public override string ToString() { return "(" + this.line + "," + this.character + ")"; }
    }
}

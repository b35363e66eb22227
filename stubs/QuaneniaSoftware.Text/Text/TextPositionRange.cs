// Stand-in for the QuaneniaSoftware text framework's TextPositionRange: a range of line/character positions.
using System;
using System.Collections.Generic;

namespace QuaneniaSoftware.Text
{
    public struct TextPositionRange
    {
        private readonly TextPosition startPosition;
        private readonly TextPosition endPosition;

        public TextPositionRange(TextPosition startPosition, TextPosition endPosition)
        {
            this.startPosition = startPosition;
            this.endPosition = endPosition;
        }

        public TextPositionRange(int startLine, int startCharacter, int endLine, int endCharacter)
            : this(new TextPosition(startLine, startCharacter), new TextPosition(endLine, endCharacter)) { }

        public TextPosition StartPosition { get { return this.startPosition; } }
        public TextPosition EndPosition { get { return this.endPosition; } }
    }
}

// Stand-in for the QuaneniaSoftware text framework's ParseError.
using System;
using System.Collections.Generic;

namespace QuaneniaSoftware.Text.Parsing.Implementation
{
    public class ParseError : IParseError
    {
        public ParseError(ParseErrorLevel level, string description, TextPositionRange positionRange)
        {
            this.Level = level;
            this.Description = description;
            this.PositionRange = positionRange;
        }

        public ParseErrorLevel Level { get; private set; }
        public string Description { get; private set; }
        public TextPositionRange PositionRange { get; private set; }
    }
}

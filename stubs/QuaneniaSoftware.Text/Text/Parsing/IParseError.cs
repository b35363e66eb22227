// Stand-in for the QuaneniaSoftware text framework's IParseError: an error found by a parse.
using System;
using System.Collections.Generic;

namespace QuaneniaSoftware.Text.Parsing
{
    public interface IParseError
    {
        ParseErrorLevel Level { get; }
        string Description { get; }
        TextPositionRange PositionRange { get; }
    }
}

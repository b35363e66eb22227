// Stand-in for the QuaneniaSoftware LL parser framework's IParserErrorResult: what an error handler tells the engine to do.
using System;
using System.Collections.Generic;

namespace QuaneniaSoftware.Text.Parsing.LLParser
{
    public interface IParserErrorResult
    {
        string Key { get; }
    }
}

// Stand-in for the QuaneniaSoftware LL parser framework's ILLParser: an LL parser and its grammar.
using System;
using System.Collections.Generic;

namespace QuaneniaSoftware.Text.Parsing.LLParser
{
    public interface ILLParser : IParser
    {
        Implementation.Grammar Grammar { get; }
    }
}

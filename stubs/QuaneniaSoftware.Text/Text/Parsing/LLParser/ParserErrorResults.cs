// Stand-in for the QuaneniaSoftware LL parser framework's ParserErrorResults: the error handler answers.
using System;
using System.Collections.Generic;

namespace QuaneniaSoftware.Text.Parsing.LLParser
{
    public static class ParserErrorResults
    {
        private sealed class Result : IParserErrorResult
        {
            public Result(string key) { this.Key = key; }
            public string Key { get; private set; }
        }

        public static readonly IParserErrorResult Continue = new Result("Continue");
    }
}

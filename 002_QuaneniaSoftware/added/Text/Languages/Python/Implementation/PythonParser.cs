// The Python parser: an LL parser over the Python grammar. Running the grammar is the framework's engine (LLParserBase).
using System;
using System.Collections.Generic;
using QuaneniaSoftware.Text.Parsing;
using QuaneniaSoftware.Text.Implementation;
using QuaneniaSoftware.Text.Parsing.Implementation;
using QuaneniaSoftware.Text.Parsing.LLParser.Implementation;

namespace QuaneniaSoftware.Text.Languages.Python.Implementation
{
    public class PythonParser : LLParserBase
    {
        public PythonParser() : base(new PythonGrammar())
        {
        }

        /// <summary>Parses a piece of text on its own, as the context factory does with the expression before the caret.</summary>
        public static IParseData ParseExpression(string text)
        {
            PythonParser parser = new PythonParser();
            ParseRequest request = new ParseRequest(Guid.NewGuid().ToString(), new StringTextBufferReader(text ?? string.Empty), parser, null);
            return parser.Parse(request);
        }
    }
}

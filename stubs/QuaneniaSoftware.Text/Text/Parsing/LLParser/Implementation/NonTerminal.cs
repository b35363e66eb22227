// Stand-in for the QuaneniaSoftware LL parser framework's NonTerminal: a named grammar rule (matching it is the engine's work, not rebuilt).
using System;
using System.Collections.Generic;

namespace QuaneniaSoftware.Text.Parsing.LLParser.Implementation
{
    public class NonTerminal
    {
        public NonTerminal(string key)
        {
            this.Key = key;
        }

        public string Key { get; private set; }

        /// <summary>Whether the rule can start at the parser's look-ahead: the framework's engine decides this.</summary>
        public bool CanMatch(IParserState state)
        {
            throw new NotSupportedException("The LL parser engine that matches grammar rules is the QuaneniaSoftware framework's and is not part of this build.");
        }
    }
}

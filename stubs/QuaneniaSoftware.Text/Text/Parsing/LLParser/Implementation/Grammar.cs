// Stand-in for the QuaneniaSoftware LL parser framework's Grammar: a language's grammar, its rules by key.
using System;
using System.Collections.Generic;

namespace QuaneniaSoftware.Text.Parsing.LLParser.Implementation
{
    public class Grammar
    {
        private readonly Dictionary<string, NonTerminal> nonTerminals = new Dictionary<string, NonTerminal>();

        public IDictionary<string, NonTerminal> NonTerminals { get { return this.nonTerminals; } }
    }
}

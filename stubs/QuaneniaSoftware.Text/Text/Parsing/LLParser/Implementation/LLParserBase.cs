// Stand-in for the QuaneniaSoftware text framework's LLParserBase: an LL parser over a grammar. The engine that runs the grammar is the framework's and is not rebuilt: a parse gives no parse data..
using System;
using System.Collections.Generic;

namespace QuaneniaSoftware.Text.Parsing.LLParser.Implementation
{
    public abstract class LLParserBase : ILLParser
    {
        protected LLParserBase(Grammar grammar)
        {
            if (grammar == null)
                throw new ArgumentNullException("grammar");
            this.Grammar = grammar;
        }

        public Grammar Grammar { get; private set; }

        public virtual string Key { get { return this.GetType().Name; } }

        /// <summary>Running the grammar over the request's tokens is the framework engine's work; without it there is no parse data.</summary>
        public virtual IParseData Parse(IParseRequest request)
        {
            if (request == null)
                throw new ArgumentNullException("request");
            return null;
        }
    }
}

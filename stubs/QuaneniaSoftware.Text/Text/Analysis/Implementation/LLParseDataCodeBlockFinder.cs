// Stand-in for the QuaneniaSoftware text framework's LLParseDataCodeBlockFinder: finds the code block (AST node) around an offset in LL parse data, through a node filter.
using System;
using System.Collections.Generic;

namespace QuaneniaSoftware.Text.Analysis.Implementation
{
    public class LLParseDataCodeBlockFinder
    {
        /// <summary>Decides which AST nodes count as code blocks; <see langword="null"/> lets every node count.</summary>
        public Func<Parsing.IAstNode, bool> Filter { get; set; }
    }
}

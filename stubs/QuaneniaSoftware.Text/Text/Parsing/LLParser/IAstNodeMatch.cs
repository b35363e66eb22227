// Stand-in for the QuaneniaSoftware LL parser framework's IAstNodeMatch: a labelled AST node matched by a grammar term.
using System;
using System.Collections.Generic;

namespace QuaneniaSoftware.Text.Parsing.LLParser
{
    public interface IAstNodeMatch
    {
        string Label { get; }
        IAstNode Node { get; }
    }
}

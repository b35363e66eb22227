// Stand-in for the QuaneniaSoftware LL parser framework's ITreeConstructionNode: builds an AST node from a term's child matches.
using System;
using System.Collections.Generic;

namespace QuaneniaSoftware.Text.Parsing.LLParser
{
    public interface ITreeConstructionNode
    {
        IAstNode CreateNode(IAstNodeMatchCollection childMatches);
    }
}

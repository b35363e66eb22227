// Stand-in for the QuaneniaSoftware LL parser framework's IAstNodeMatchCollection: the child matches that a tree construction node builds a node from.
using System;
using System.Collections.Generic;

namespace QuaneniaSoftware.Text.Parsing.LLParser
{
    public interface IAstNodeMatchCollection : IList<IAstNodeMatch>
    {
        int StartOffset { get; }
        int EndOffset { get; }
    }
}

// Stand-in for the QuaneniaSoftware LL parser framework's IAstNodeBuilder: the engine's builder of AST nodes.
using System;
using System.Collections.Generic;

namespace QuaneniaSoftware.Text.Parsing.LLParser
{
    public interface IAstNodeBuilder
    {
        IAstNodeMatchCollection Matches { get; }
    }
}

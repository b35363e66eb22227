// Stand-in for the QuaneniaSoftware LL parser framework's TreeConstructionNodeBase.
using System;
using System.Collections.Generic;

namespace QuaneniaSoftware.Text.Parsing.LLParser.Implementation
{
    public abstract class TreeConstructionNodeBase : ITreeConstructionNode
    {
        public abstract IAstNode CreateNode(IAstNodeMatchCollection childMatches);
    }
}

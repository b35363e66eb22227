// Stand-in for the QuaneniaSoftware LL parser framework's ParentTreeConstructionNodeBase: a tree construction node over child construction nodes.
using System;
using System.Collections.Generic;

namespace QuaneniaSoftware.Text.Parsing.LLParser.Implementation
{
    public abstract class ParentTreeConstructionNodeBase : TreeConstructionNodeBase
    {
        private readonly List<ITreeConstructionNode> children = new List<ITreeConstructionNode>();

        protected ParentTreeConstructionNodeBase(params ITreeConstructionNode[] children)
        {
            if (children != null)
                this.children.AddRange(children);
        }

        public IList<ITreeConstructionNode> Children { get { return this.children; } }
    }
}

// Stand-in for the QuaneniaSoftware text framework's AstNodeBase: the base of a language's AST node classes; its children are what the node class enumerates.
using System;
using System.Collections.Generic;

namespace QuaneniaSoftware.Text.Parsing.Implementation
{
    public abstract class AstNodeBase : IAstNode
    {
        public abstract int Id { get; }

        public virtual string Value { get { return this.GetType().Name; } }

        public int? StartOffset { get; set; }
        public int? EndOffset { get; set; }

        /// <summary>The length of the node's range, 0 when the node has no range.</summary>
        public int Length
        {
            get { return (this.StartOffset.HasValue && this.EndOffset.HasValue) ? this.EndOffset.Value - this.StartOffset.Value : 0; }
        }

        /// <summary>The parent node. A node's children name it as their parent when they are read.</summary>
        public IAstNode Parent { get; set; }

        /// <summary>The topmost node above this one.</summary>
        public IAstNode Root
        {
            get
            {
                IAstNode node = this;
                while (node.Parent != null)
                    node = node.Parent;
                return node;
            }
        }

        public IList<IAstNode> Children
        {
            get
            {
                List<IAstNode> children = new List<IAstNode>();
                IEnumerator<IAstNode> enumerator = this.GetChildrenEnumerator();
                if (enumerator != null)
                    while (enumerator.MoveNext())
                        if (enumerator.Current != null)
                        {
                            if (enumerator.Current.Parent == null)
                                enumerator.Current.Parent = this;
                            children.Add(enumerator.Current);
                        }
                return children.AsReadOnly();
            }
        }

        public bool HasChildren
        {
            get
            {
                IEnumerator<IAstNode> enumerator = this.GetChildrenEnumerator();
                return enumerator != null && enumerator.MoveNext();
            }
        }

        /// <summary>Yields the node's children; a node class adds its own after the base's.</summary>
        protected virtual IEnumerator<IAstNode> GetChildrenEnumerator()
        {
            yield break;
        }

        /// <summary>Whether the offset is within the node's range (its end excluded).</summary>
        public bool Contains(int offset)
        {
            return this.StartOffset.HasValue && this.EndOffset.HasValue && offset >= this.StartOffset.Value && offset < this.EndOffset.Value;
        }

        /// <summary>The deepest node at or below this one whose range holds the offset.</summary>
        public IAstNode FindDescendantNode(int offset)
        {
            foreach (IAstNode child in this.Children)
                if (child.StartOffset.HasValue && child.EndOffset.HasValue && offset >= child.StartOffset.Value && offset <= child.EndOffset.Value)
                    return child.FindDescendantNode(offset) ?? child;
            return null;
        }

        public override string ToString() { return this.Value; }
    }
}

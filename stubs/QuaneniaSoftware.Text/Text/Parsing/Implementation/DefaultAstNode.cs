// Stand-in for the QuaneniaSoftware text framework's DefaultAstNode: a general AST node with a value and a list of children.
using System;
using System.Collections.Generic;

namespace QuaneniaSoftware.Text.Parsing.Implementation
{
    public class DefaultAstNode : AstNodeBase, IAstNode
    {
        private readonly List<IAstNode> children = new List<IAstNode>();

        public override int Id { get { return 0; } }

        public new IList<IAstNode> Children { get { return this.children; } }

        public new string Value { get; set; }

        protected override IEnumerator<IAstNode> GetChildrenEnumerator() { return this.children.GetEnumerator(); }
    }
}

// An AST node for an expression in parentheses.
using System;
using System.Collections.Generic;
using QuaneniaSoftware.Text.Parsing;

namespace QuaneniaSoftware.Text.Languages.Python.Ast.Implementation
{
    /// <summary>Represents an expression in parentheses.</summary>
    public class ParenthesizedExpression : Expression
    {
        public override int Id => PyNodeId.ParenthesizedExpression;

        /// <summary>Gets or sets the expression inside the parentheses.</summary>
        public Expression ChildExpression { get; set; }

        protected override IEnumerator<IAstNode> GetChildrenEnumerator()
        {
            IEnumerator<IAstNode> baseEnumerator = base.GetChildrenEnumerator();
            if (baseEnumerator != null)
                while (baseEnumerator.MoveNext())
                    yield return baseEnumerator.Current;
            if (this.ChildExpression != null) yield return this.ChildExpression;
        }
    }
}

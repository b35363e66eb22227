// An AST node for a parameter of a function or lambda.
using System;
using System.Collections.Generic;
using QuaneniaSoftware.Text.Parsing;
using QuaneniaSoftware.Text.Parsing.Implementation;

namespace QuaneniaSoftware.Text.Languages.Python.Ast.Implementation
{
    /// <summary>Represents a parameter: its name, kind, annotation and default value.</summary>
    public class Parameter : AstNodeBase
    {
        public override int Id => PyNodeId.Parameter;

        /// <summary>Gets or sets the <see cref="ParameterKind"/>.</summary>
        public ParameterKind Kind { get; set; }

        /// <summary>Gets or sets the name.</summary>
        public SimpleName Name { get; set; }

        /// <summary>Gets or sets the annotation expression (after <c>:</c>).</summary>
        public Expression AnnotationExpression { get; set; }

        /// <summary>Gets or sets the default value expression (after <c>=</c>).</summary>
        public Expression InitializerExpression { get; set; }

        protected override IEnumerator<IAstNode> GetChildrenEnumerator()
        {
            IEnumerator<IAstNode> baseEnumerator = base.GetChildrenEnumerator();
            if (baseEnumerator != null)
                while (baseEnumerator.MoveNext())
                    yield return baseEnumerator.Current;
            if (this.Name != null) yield return this.Name;
            if (this.AnnotationExpression != null) yield return this.AnnotationExpression;
            if (this.InitializerExpression != null) yield return this.InitializerExpression;
        }
    }
}

namespace QuaneniaSoftware.Text.Languages.Python.Ast.Implementation {
    using System.Collections.Generic;
    using QuaneniaSoftware.Text;
    using QuaneniaSoftware.Text.Parsing;

    /// <summary>
    ///	Represents a generator expression.
    /// </summary>
    [System.CodeDom.Compiler.GeneratedCode("LanguageDesigner", "14.2.610.0")]
    public class GeneratorExpression : Expression {

        private Expression fChildExpression;

        /// <summary>
        ///	Gets the unique ID of the node.
        /// </summary>
        public override int Id {
            get {
                return 14028;
            }
        }

        /// <summary>
        /// Gets or sets the child expression.
        /// </summary>
        public Expression ChildExpression {
            get {
                return fChildExpression;
            }
            set {
                if (fChildExpression != value) {
                    fChildExpression = value;
                }
            }
        }

        /// <summary>
        ///	Gets the child nodes.
        /// </summary>
        protected override System.Collections.Generic.IEnumerator<QuaneniaSoftware.Text.Parsing.IAstNode> GetChildrenEnumerator() {
            var baseEnumerator = base.GetChildrenEnumerator();
            if (baseEnumerator != null) {
                while (baseEnumerator.MoveNext()) yield return baseEnumerator.Current;
            }
            IAstNode item = this;
            do {
                var fromNode = item as GeneratorExpression;
                if (fromNode.fChildExpression != null) yield return fromNode.fChildExpression;
                item = null;
            }
            while (item != null);
        }

    }

}

namespace QuaneniaSoftware.Text.Languages.Python.Ast.Implementation {
    using System.Collections.Generic;
    using QuaneniaSoftware.Text;
    using QuaneniaSoftware.Text.Parsing;

    /// <summary>
    ///	Represents an invocation expression.
    /// </summary>
    [System.CodeDom.Compiler.GeneratedCode("LanguageDesigner", "14.2.610.0")]
    public class InvocationExpression : Expression {

        private System.Collections.Generic.IList<Argument> fArguments;
        private Expression fTargetExpression;

        /// <summary>
        ///	Gets the unique ID of the node.
        /// </summary>
        public override int Id {
            get {
                return 14033;
            }
        }

        /// <summary>
        /// Gets the arguments.
        /// </summary>
        public System.Collections.Generic.IList<Argument> Arguments {
            get {
                if (this.fArguments == null) this.fArguments = new System.Collections.Generic.List<Argument>();
                return this.fArguments;
            }
        }

        /// <summary>
        /// Gets a value indicating whether this node has any arguments.
        /// </summary>
        public bool HasArguments {
            get {
                return ((this.fArguments != null) && (this.fArguments.Count > 0));
            }
        }

        /// <summary>
        /// Gets or sets the target expression.
        /// </summary>
        public Expression TargetExpression {
            get {
                return fTargetExpression;
            }
            set {
                if (fTargetExpression != value) {
                    fTargetExpression = value;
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
                var fromNode = item as InvocationExpression;
                if (fromNode.fTargetExpression != null) yield return fromNode.fTargetExpression;
                if (fromNode.fArguments != null) {
                    foreach (var childItem in fromNode.fArguments) if (childItem != null) yield return childItem;
                }
                item = null;
            }
            while (item != null);
        }

    }

}

namespace QuaneniaSoftware.Text.Languages.Python.Ast.Implementation {
    using System.Collections.Generic;
    using QuaneniaSoftware.Text;
    using QuaneniaSoftware.Text.Parsing;
    using QuaneniaSoftware.Text.Parsing.Implementation;

    /// <summary>
    ///	Represents an if statement.
    /// </summary>
    [System.CodeDom.Compiler.GeneratedCode("LanguageDesigner", "14.2.610.0")]
    public class IfStatement : Statement {

        private System.Collections.Generic.IList<IfStatementCondition> fConditions;
        private Statement fElseStatement;

        /// <summary>
        ///	Gets the unique ID of the node.
        /// </summary>
        public override int Id {
            get {
                return 14030;
            }
        }

        /// <summary>
        /// Gets the conditions.
        /// </summary>
        public System.Collections.Generic.IList<IfStatementCondition> Conditions {
            get {
                if (this.fConditions == null) this.fConditions = new System.Collections.Generic.List<IfStatementCondition>();
                return this.fConditions;
            }
        }

        /// <summary>
        /// Gets a value indicating whether this node has any conditions.
        /// </summary>
        public bool HasConditions {
            get {
                return ((this.fConditions != null) && (this.fConditions.Count > 0));
            }
        }

        /// <summary>
        /// Gets or sets the else statement.
        /// </summary>
        public Statement ElseStatement {
            get {
                return fElseStatement;
            }
            set {
                if (fElseStatement != value) {
                    fElseStatement = value;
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
                var fromNode = item as IfStatement;
                if (fromNode.fConditions != null) {
                    foreach (var childItem in fromNode.fConditions) if (childItem != null) yield return childItem;
                }
                if (fromNode.fElseStatement != null) yield return fromNode.fElseStatement;
                item = null;
            }
            while (item != null);
        }

    }

    /// <summary>
    ///	Represents an if condition.
    /// </summary>
    [System.CodeDom.Compiler.GeneratedCode("LanguageDesigner", "14.2.610.0")]
    public class IfStatementCondition : AstNodeBase {

        private Expression fConditionExpression;
        private Statement fStatement;

        /// <summary>
        ///	Gets the unique ID of the node.
        /// </summary>
        public override int Id {
            get {
                return 14031;
            }
        }

        /// <summary>
        /// Gets or sets the condition expression.
        /// </summary>
        public Expression ConditionExpression {
            get {
                return fConditionExpression;
            }
            set {
                if (fConditionExpression != value) {
                    fConditionExpression = value;
                }
            }
        }

        /// <summary>
        /// Gets or sets the statement.
        /// </summary>
        public Statement Statement {
            get {
                return fStatement;
            }
            set {
                if (fStatement != value) {
                    fStatement = value;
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
                var fromNode = item as IfStatementCondition;
                if (fromNode.fConditionExpression != null) yield return fromNode.fConditionExpression;
                if (fromNode.fStatement != null) yield return fromNode.fStatement;
                item = null;
            }
            while (item != null);
        }

    }

}

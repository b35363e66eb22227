namespace QuaneniaSoftware.Text.Languages.Python.Ast.Implementation {
    using System.CodeDom.Compiler;
    using System.Collections;
    using System.Collections.Generic;
    using QuaneniaSoftware.Text;
    using QuaneniaSoftware.Text.Implementation;
    using QuaneniaSoftware.Text.Parsing;
    using QuaneniaSoftware.Text.Parsing.Implementation;
    
    #region ConditionalExpression

    ///<summary>
    /// Represents a conditional expression.
    ///</summary>
    [GeneratedCode("LanguageDesigner", "14.2.610.0")]
    public class ConditionalExpression : Expression {
        
        #region Fields
        
        private Expression conditionExpression;
        private Expression falseExpression;
        private Expression trueExpression;
        #endregion
        
        #region Properties
        
        ///<summary>
        /// Gets the <see cref="AstNodeTypeKey"/> that identifies the type of the <see cref="IAstNode"/>.
        ///</summary>
        public override int Id {
            get {
                return 14015;
            }
        }
        
        ///<summary>
        /// Gets or sets the <see cref="Expression"/> that represents the condition.
        ///</summary>
        public Expression ConditionExpression {
            get {
                return this.conditionExpression;
            }
            set {
                this.conditionExpression = value;
            }
        }
        
        ///<summary>
        /// Gets or sets the <see cref="Expression"/> that represents the false expression.
        ///</summary>
        public Expression FalseExpression {
            get {
                return this.falseExpression;
            }
            set {
                this.falseExpression = value;
            }
        }
        
        ///<summary>
        /// Gets or sets the <see cref="Expression"/> that represents the true expression.
        ///</summary>
        public Expression TrueExpression {
            get {
                return this.trueExpression;
            }
            set {
                this.trueExpression = value;
            }
        }
        #endregion
        
        #region Methods
        
        ///<summary>
        /// Returns an enumerator that enumerates the node's immediate children.
        ///</summary>
        ///<returns>A node enumerator.</returns>
        protected override IEnumerator<IAstNode> GetChildrenEnumerator() {
            IEnumerator<IAstNode> baseChildren = base.GetChildrenEnumerator();
            if (baseChildren != null) {
                while (baseChildren.MoveNext()) {
                    yield return baseChildren.Current;
                }
            }
            if (this.ConditionExpression != null) {
                yield return this.ConditionExpression;
            }
            if (this.TrueExpression != null) {
                yield return this.TrueExpression;
            }
            if (this.FalseExpression != null) {
                yield return this.FalseExpression;
            }
        }
        #endregion
    }
    #endregion
}

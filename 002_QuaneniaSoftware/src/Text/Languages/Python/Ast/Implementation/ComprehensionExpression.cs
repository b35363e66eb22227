namespace QuaneniaSoftware.Text.Languages.Python.Ast.Implementation {
    using System.CodeDom.Compiler;
    using System.Collections;
    using System.Collections.Generic;
    using QuaneniaSoftware.Text;
    using QuaneniaSoftware.Text.Implementation;
    using QuaneniaSoftware.Text.Parsing;
    using QuaneniaSoftware.Text.Parsing.Implementation;
    
    
    #region ComprehensionExpression

    ///<summary>
    /// Represents a comprehension.
    ///</summary>
    [GeneratedCode("LanguageDesigner", "14.2.610.0")]
    public class ComprehensionExpression : Expression {
        
        #region Fields
        
        private Expression childExpression;
        private ComprehensionClauseBase clause;
        
        #endregion
        
        #region Properties
        
        ///<summary>
        /// Gets the <see cref="AstNodeTypeKey"/> that identifies the type of the <see cref="IAstNode"/>.
        ///</summary>
        public override int Id {
            get {
                return 14012;
            }
        }
        
        ///<summary>
        /// Gets or sets the child <see cref="Expression"/>.
        ///</summary>
        public Expression ChildExpression {
            get {
                return this.childExpression;
            }
            set {
                this.childExpression = value;
            }
        }
        
        ///<summary>
        /// Gets or sets the <see cref="ComprehensionClauseBase"/>.
        ///</summary>
        public ComprehensionClauseBase Clause {
            get {
                return this.clause;
            }
            set {
                this.clause = value;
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
            if (this.ChildExpression != null) {
                yield return this.ChildExpression;
            }
            if (this.Clause != null) {
                yield return this.Clause;
            }
        }
        #endregion
    }
    #endregion
}

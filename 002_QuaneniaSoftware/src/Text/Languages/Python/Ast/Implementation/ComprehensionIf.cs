namespace QuaneniaSoftware.Text.Languages.Python.Ast.Implementation {
    using System.CodeDom.Compiler;
    using System.Collections;
    using System.Collections.Generic;
    using QuaneniaSoftware.Text;
    using QuaneniaSoftware.Text.Implementation;
    using QuaneniaSoftware.Text.Parsing;
    using QuaneniaSoftware.Text.Parsing.Implementation;
    
    #region ComprehensionIf

    ///<summary>
    /// Represents an if comprehension clause.
    ///</summary>
    [GeneratedCode("LanguageDesigner", "14.2.610.0")]
    public class ComprehensionIf : ComprehensionClauseBase {
        
        #region Fields
        
        private Expression conditionExpression;
        #endregion
        
        #region Properties
        
        ///<summary>
        /// Gets the <see cref="AstNodeTypeKey"/> that identifies the type of the <see cref="IAstNode"/>.
        ///</summary>
        public override int Id {
            get {
                return 14014;
            }
        }
        
        ///<summary>
        /// Gets or sets the condition.
        ///</summary>
        public Expression ConditionExpression {
            get {
                return this.conditionExpression;
            }
            set {
                this.conditionExpression = value;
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
        }
        #endregion
    }
    #endregion
}

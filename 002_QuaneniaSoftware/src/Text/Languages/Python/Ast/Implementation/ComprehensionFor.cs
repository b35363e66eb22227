namespace QuaneniaSoftware.Text.Languages.Python.Ast.Implementation {
    using System.CodeDom.Compiler;
    using System.Collections;
    using System.Collections.Generic;
    using QuaneniaSoftware.Text;
    using QuaneniaSoftware.Text.Implementation;
    using QuaneniaSoftware.Text.Parsing;
    using QuaneniaSoftware.Text.Parsing.Implementation;
    
    
    #region ComprehensionFor

    ///<summary>
    /// Represents a for comprehension clause.
    ///</summary>
    [GeneratedCode("LanguageDesigner", "21.1.2.0")]
    public class ComprehensionFor : ComprehensionClauseBase {
        
        #region Fields
        
        private Expression elementExpression;
        private Expression enumerableExpression;
        private bool isAsync;
        #endregion
        
        #region Properties
        
        ///<summary>
        /// Gets the <see cref="AstNodeTypeKey"/> that identifies the type of the <see cref="IAstNode"/>.
        ///</summary>
        public override int Id {
            get {
                return 14013;
            }
        }

        ///<summary>
        /// Gets or sets the element.
        ///</summary>
        public Expression ElementExpression {
            get {
                return this.elementExpression;
            }
            set {
                this.elementExpression = value;
            }
        }
        
        ///<summary>
        /// Gets or sets the enumerable.
        ///</summary>
        public Expression EnumerableExpression {
            get {
                return this.enumerableExpression;
            }
            set {
                this.enumerableExpression = value;
            }
        }
        
        ///<summary>
        /// Gets or sets a flag indicating whether this expression is part of an asynchronous expression.
        ///</summary>
        public bool IsAsync {
            get {
                return this.isAsync;
            }

            set {
                this.isAsync = value;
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
            if (this.ElementExpression != null) {
                yield return this.ElementExpression;
            }
            if (this.EnumerableExpression != null) {
                yield return this.EnumerableExpression;
            }
        }
        #endregion
    }
    #endregion
}

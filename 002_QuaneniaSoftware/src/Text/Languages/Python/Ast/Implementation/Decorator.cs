namespace QuaneniaSoftware.Text.Languages.Python.Ast.Implementation {
    using System.CodeDom.Compiler;
    using System.Collections;
    using System.Collections.Generic;
    using QuaneniaSoftware.Text;
    using QuaneniaSoftware.Text.Implementation;
    using QuaneniaSoftware.Text.Parsing;
    using QuaneniaSoftware.Text.Parsing.Implementation;
    
    #region Decorator

    ///<summary>
    /// Represents a decorator.
    ///</summary>
    [GeneratedCode("LanguageDesigner", "21.1.2.0")]
    public class Decorator : AstNodeBase {
        
        #region Fields
        
        private Expression expression;
        #endregion
        
        #region Properties
        
        ///<summary>
        /// Gets the <see cref="AstNodeTypeKey"/> that identifies the type of the <see cref="IAstNode"/>.
        ///</summary>
        public override int Id {
            get {
                return 14018;
            }
        }
        
        ///<summary>
        /// Gets or sets the <see cref="Expression"/> that represents the decorator expression.
        ///</summary>
        public Expression Expression {
            get {
                return this.expression;
            }
            set {
                this.expression = value;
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
            if (this.Expression != null) {
                yield return this.Expression;
            }
        }
        #endregion
    }
    #endregion
}

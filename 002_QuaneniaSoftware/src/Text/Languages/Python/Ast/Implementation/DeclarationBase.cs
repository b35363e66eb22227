namespace QuaneniaSoftware.Text.Languages.Python.Ast.Implementation {
    using System.CodeDom.Compiler;
    using System.Collections;
    using System.Collections.Generic;
    using QuaneniaSoftware.Text;
    using QuaneniaSoftware.Text.Implementation;
    using QuaneniaSoftware.Text.Parsing;
    using QuaneniaSoftware.Text.Parsing.Implementation;
    
    
    #region DeclarationBase

    ///<summary>
    /// Represents a Python declaration.
    ///</summary>
    [GeneratedCode("LanguageDesigner", "14.2.610.0")]
    public class DeclarationBase : Statement {
        
        #region Fields
        
        private BlockStatement body;
        private IList<Decorator> decorators;
        private SimpleName name;
        #endregion
        
        #region Properties
        
        ///<summary>
        /// Gets the <see cref="AstNodeTypeKey"/> that identifies the type of the <see cref="IAstNode"/>.
        ///</summary>
        public override int Id {
            get {
                return 14017;
            }
        }
        
        ///<summary>
        /// Gets or sets the body of the class.
        ///</summary>
        public BlockStatement Body {
            get {
                return this.body;
            }
            set {
                this.body = value;
            }
        }
        
        ///<summary>
        /// Gets the decorators for the class.
        ///</summary>
        public IList<Decorator> Decorators {
            get {
                if (this.decorators == null) {
                    this.decorators = new List<Decorator>();
                }
                return this.decorators;
            }
        }
        
        ///<summary>
        /// Gets a value indicating whether this instance has decorators.
        ///</summary>
        ///<value>
        ///   <see langword="true"/> if this instance has decorators; otherwise, <see langword="false"/>.
        ///</value>
        public bool HasDecorators {
            get {
                return (this.decorators != null) && (this.decorators.Count > 0);
            }
        }
        
        ///<summary>
        /// Gets or sets the name.
        ///</summary>
        public SimpleName Name {
            get {
                return this.name;
            }
            set {
                this.name = value;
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
            if (this.Name != null) {
                yield return this.Name;
            }
            if (this.decorators != null) {
                foreach (IAstNode decorator in this.decorators) {
                    if (decorator != null) {
                        yield return decorator;
                    }
                }
            }
            if (this.Body != null) {
                yield return this.Body;
            }
        }
        #endregion
    }
    #endregion
}

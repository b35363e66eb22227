namespace QuaneniaSoftware.Text.Languages.Python.Ast.Implementation {
    using System.CodeDom.Compiler;
    using QuaneniaSoftware.Text;
    using QuaneniaSoftware.Text.Implementation;
    using QuaneniaSoftware.Text.Parsing;
    using QuaneniaSoftware.Text.Parsing.Implementation;
    
    #region ContinueStatement

    ///<summary>
    /// Represents a continue statement.
    ///</summary>
    [GeneratedCode("LanguageDesigner", "14.2.610.0")]
    public class ContinueStatement : Statement {
        #region Properties
        
        ///<summary>
        /// Gets the <see cref="AstNodeTypeKey"/> that identifies the type of the <see cref="IAstNode"/>.
        ///</summary>
        public override int Id {
            get {
                return 14016;
            }
        }
        #endregion
    }
    #endregion
}

using QuaneniaSoftware.Text.Parsing;
using QuaneniaSoftware.Text.Parsing.Implementation;
using System.CodeDom.Compiler;
namespace QuaneniaSoftware.Text.Languages.Python.Ast.Implementation
{
    [GeneratedCode("LanguageDesigner", "14.2.610.0")]
    public class Statement : AstNodeBase
    {

        public override int Id
        {
            get { return 14050; }
        }
    }
}

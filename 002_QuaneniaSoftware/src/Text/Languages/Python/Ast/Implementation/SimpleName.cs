using QuaneniaSoftware.Text.Parsing;
using QuaneniaSoftware.Text.Parsing.Implementation;
using System.CodeDom.Compiler;
namespace QuaneniaSoftware.Text.Languages.Python.Ast.Implementation
{
    [GeneratedCode("LanguageDesigner", "14.2.610.0")]
    public class SimpleName : Expression
    {
        private string text;

        public override int Id
        {
            get { return 14046; }
        }

        public string Text
        {
            get { return  text; }
            set { text = value; }
        }

        public override string ToString()
        {
            return this.Text;
        }

        public override string Value
        {
            get
            {
                return string.Format(System.Globalization.CultureInfo.CurrentCulture, @"{0} ({1})", this.GetType().Name, this.ToString());
            }
        }
    }

}

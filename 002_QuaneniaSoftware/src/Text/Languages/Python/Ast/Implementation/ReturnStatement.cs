using QuaneniaSoftware.Text.Parsing;
using QuaneniaSoftware.Text.Parsing.Implementation;
using System.Collections.Generic;
using System.CodeDom.Compiler;
namespace QuaneniaSoftware.Text.Languages.Python.Ast.Implementation
{
    [GeneratedCode("LanguageDesigner", "14.2.610.0")]
    public class ReturnStatement : Statement
    {
        private Expression expression;

        public override int Id
        {
            get { return 14044; }
        }

        public Expression Expression
        {
            get { return expression; }
            set { expression = value; }
        }

        protected override IEnumerator<IAstNode> GetChildrenEnumerator()
        {
            IEnumerator<IAstNode> baseEnumerator = base.GetChildrenEnumerator();
            while (baseEnumerator.MoveNext())
                yield return baseEnumerator.Current;

            if (Expression != null)
                yield return Expression;
        }
    }
}

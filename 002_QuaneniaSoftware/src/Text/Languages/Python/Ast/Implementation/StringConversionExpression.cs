using QuaneniaSoftware.Text.Parsing;
using QuaneniaSoftware.Text.Parsing.Implementation;
using System.Collections.Generic;
using System.CodeDom.Compiler;
namespace QuaneniaSoftware.Text.Languages.Python.Ast.Implementation
{
    [GeneratedCode("LanguageDesigner", "14.2.610.0")]
    public class StringConversionExpression : Expression
    {
        private Expression childExpression;

        public override int Id
        {
            get { return 14051; }
        }

        public Expression ChildExpression
        {
            get { return childExpression; }
            set { childExpression = value; }
        }

        protected override IEnumerator<IAstNode> GetChildrenEnumerator()
        {
            IEnumerator<IAstNode> baseChildren = base.GetChildrenEnumerator();
            while (baseChildren.MoveNext())
                yield return baseChildren.Current;

            if (ChildExpression != null)
                yield return ChildExpression;
        }
    }
}

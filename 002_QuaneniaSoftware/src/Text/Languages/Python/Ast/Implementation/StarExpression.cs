using QuaneniaSoftware.Text.Parsing;
using QuaneniaSoftware.Text.Parsing.Implementation;
using System.Collections.Generic;
using System.CodeDom.Compiler;
namespace QuaneniaSoftware.Text.Languages.Python.Ast.Implementation
{
    [GeneratedCode("LanguageDesigner", "21.1.2.0")]
    public class StarExpression : Expression
    {
        private Expression childExpression;
        private int level;

        public override int Id
        {
            get { return 14049; }
        }

        public Expression ChildExpression
        {
            get { return childExpression; }
            set { childExpression = value; }
        }

        public int Level
        {
            get { return level; }
            set { level = value; }
        }

        protected override IEnumerator<IAstNode> GetChildrenEnumerator()
        {
            IEnumerator<IAstNode> baseEnumerator = base.GetChildrenEnumerator();
            while (baseEnumerator.MoveNext())
                yield return baseEnumerator.Current;

            if (ChildExpression != null)
                yield return ChildExpression;
        }

        public StarExpression()
        {
            this.Level = 1;
        }
    }
}

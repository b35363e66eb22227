using QuaneniaSoftware.Text.Parsing;
using QuaneniaSoftware.Text.Parsing.Implementation;
using System.Collections.Generic;
using System.CodeDom.Compiler;
namespace QuaneniaSoftware.Text.Languages.Python.Ast.Implementation
{
    [GeneratedCode("LanguageDesigner", "14.2.610.0")]
    public class SetExpression : Expression
    {
        private IList<Expression> items;

        public override int Id
        {
            get { return 14045; }
        }

        public IList<Expression> Items
        {
            get
            {
                if (items == null)
                    items = new List<Expression>();

                return items;
            }
        }

        public bool HasItems
        {
            get
            {
                if ((items != null) && (items.Count > 0))
                    return true;

                return false;
            }
        }

        protected override IEnumerator<IAstNode> GetChildrenEnumerator()
        {
            IEnumerator<IAstNode> baseEnumerator = base.GetChildrenEnumerator();
            while (baseEnumerator.MoveNext())
                yield return baseEnumerator.Current;

            if (items != null)
                foreach (Expression item in items)
                    if (item != null)
                        yield return item;
        }
    }
}

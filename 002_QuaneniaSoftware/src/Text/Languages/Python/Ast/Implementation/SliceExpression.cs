using QuaneniaSoftware.Text.Parsing;
using QuaneniaSoftware.Text.Parsing.Implementation;
using System.Collections.Generic;
using System.CodeDom.Compiler;
namespace QuaneniaSoftware.Text.Languages.Python.Ast.Implementation
{
    [GeneratedCode("LanguageDesigner", "14.2.610.0")]
    public class SliceExpression : Expression
    {
        private IList<SliceItem> items;
        private Expression targetExpression;

        public override int Id
        {
            get { return 14047; }
        }

        public IList<SliceItem> Items
        {
            get
            {
                if (items == null)
                    items = new List<SliceItem>();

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

        public Expression TargetExpression
        {
            get { return targetExpression; }
            set { targetExpression = value; }
        }

        protected override IEnumerator<IAstNode> GetChildrenEnumerator()
        {
            IEnumerator<IAstNode> baseEnumerator = base.GetChildrenEnumerator();
            while (baseEnumerator.MoveNext())
                yield return baseEnumerator.Current;

            if (TargetExpression != null)
                yield return TargetExpression;

            if (items != null)
                foreach (SliceItem item in items)
                    if (item != null)
                        yield return item;
        }
    }
}

using QuaneniaSoftware.Text.Parsing;
using QuaneniaSoftware.Text.Parsing.Implementation;
using System.Collections.Generic;
using System.CodeDom.Compiler;
namespace QuaneniaSoftware.Text.Languages.Python.Ast.Implementation
{
    [GeneratedCode("LanguageDesigner", "14.2.610.0")]
    public class SliceItem : AstNodeBase
    {
        private bool hasFirstColon;
        private bool hasSecondColon;
        private Expression lowerBoundExpression;
        private Expression strideExpression;
        private Expression upperBoundExpression;

        public override int Id
        {
            get { return 14048; }
        }

        public bool HasFirstColon
        {
            get { return hasFirstColon; }
            set { hasFirstColon = value; }
        }

        public bool HasSecondColon
        {
            get { return hasSecondColon; }
            set { hasSecondColon = value; }
        }

        public Expression LowerBoundExpression
        {
            get { return lowerBoundExpression; }
            set { lowerBoundExpression = value; }
        }

        public Expression StrideExpression
        {
            get { return strideExpression; }
            set { strideExpression = value; }
        }

        public Expression UpperBoundExpression
        {
            get { return upperBoundExpression; }
            set { upperBoundExpression = value; }
        }

        protected override IEnumerator<IAstNode> GetChildrenEnumerator()
        {
            using (IEnumerator<IAstNode> baseEnumerator = base.GetChildrenEnumerator())
                while (baseEnumerator.MoveNext())
                    yield return baseEnumerator.Current;

            if (LowerBoundExpression != null)
                yield return LowerBoundExpression;

            if (UpperBoundExpression != null)
                yield return UpperBoundExpression;

            if (StrideExpression != null)
                yield return StrideExpression;
        }
    }
}

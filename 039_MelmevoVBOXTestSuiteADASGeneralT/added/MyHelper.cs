using System.Linq.Expressions;

namespace Melmevo.VBOXTestSuite.ADASGeneralTest
{
    /// <summary>
    /// The name of a property picked by a lambda (a => a.Time gives "Time"), for change
    /// notifications that stay right when the property is renamed.
    /// </summary>
    internal static class MyHelper
    {
        public static string GetPropertyName<T>(Expression<Func<T, object>> property)
        {
            Expression body = property.Body;

            // a value-type property is boxed to object: the member is inside the conversion
            if (body is UnaryExpression unary && unary.NodeType == ExpressionType.Convert)
            {
                body = unary.Operand;
            }

            if (body is MemberExpression member)
            {
                return member.Member.Name;
            }

            throw new ArgumentException("The expression does not pick a property.", nameof(property));
        }
    }
}

using System;
using System.ComponentModel;
using System.Linq.Expressions;

namespace Melmevo.Utilities
{
    /// <summary>
    /// Raising PropertyChanged for a property named by a lambda (<c>() => this.Name</c>), so that a
    /// renamed property can't leave a stale name behind.
    /// </summary>
    public static class PropertyChangedExpressionExtensions
    {
        /// <summary>Raises the event for the property the lambda reads, from <paramref name="sender"/>.</summary>
        public static void Raise<T>(this PropertyChangedEventHandler handler, object sender, Expression<Func<T>> property)
        {
            handler?.Invoke(sender, new PropertyChangedEventArgs(Member(property).Member.Name));
        }

        /// <summary>Raises the event for the property the lambda reads, from the object it reads it of.</summary>
        public static void Raise<T>(this PropertyChangedEventHandler handler, Expression<Func<T>> property)
        {
            if (handler == null)
            {
                return;
            }

            MemberExpression member = Member(property);
            object sender = member.Expression == null ? null : Expression.Lambda(member.Expression).Compile().DynamicInvoke();
            handler(sender, new PropertyChangedEventArgs(member.Member.Name));
        }

        private static MemberExpression Member<T>(Expression<Func<T>> property)
        {
            Expression body = property.Body is UnaryExpression unary ? unary.Operand : property.Body;
            return body as MemberExpression ?? throw new ArgumentException("The lambda must read a property.", nameof(property));
        }
    }
}

using System;

namespace Melmevo.WPF.Controls
{
    /// <summary>
    /// Places a property in a property grid: lower orders are listed first within their category.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = false)]
    public sealed class PropertyOrderAttribute : Attribute
    {
        public PropertyOrderAttribute(int order)
        {
            this.Order = order;
        }

        public int Order { get; }
    }
}

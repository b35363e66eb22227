using System;

namespace Melmevo.WPF.Controls
{
    /// <summary>
    /// Shows a property's own properties beneath it in a property grid, rather than one value.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = false)]
    public sealed class ExpandableObjectAttribute : Attribute
    {
    }
}

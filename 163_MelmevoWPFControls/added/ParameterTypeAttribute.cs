using System;

namespace Melmevo.WPF.Controls
{
    /// <summary>
    /// Ties a dashboard mode to the gauge interface that shows it.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class ParameterTypeAttribute : Attribute
    {
        public ParameterTypeAttribute(Type type)
        {
            Type = type;
        }

        public Type Type { get; }
    }
}

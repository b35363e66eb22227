using System;

namespace Melmevo.WPF.Utilities
{
    /// <summary>
    /// Names the window that DialogService opens for a view model.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = true, AllowMultiple = false)]
    public sealed class DialogViewAttribute : Attribute
    {
        public DialogViewAttribute(Type viewType)
        {
            ViewType = viewType;
        }

        public Type ViewType { get; }
    }
}

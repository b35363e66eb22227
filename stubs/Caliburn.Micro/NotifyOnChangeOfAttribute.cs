// Stands in for Caliburn.Micro's attribute naming the properties whose change also changes the marked one.
using System;

namespace Caliburn.Micro
{
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = true)]
    public class NotifyOnChangeOfAttribute : Attribute
    {
        public NotifyOnChangeOfAttribute(params string[] propertyNames)
        {
            PropertyNames = propertyNames;
        }

        public string[] PropertyNames { get; }
    }
}

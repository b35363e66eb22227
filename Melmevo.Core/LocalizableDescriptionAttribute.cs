using System;
using System.ComponentModel;
using System.Reflection;
using System.Resources;

namespace Melmevo.Core
{
    /// <summary>
    /// A description read from a resource table: the resource type's static ResourceManager gives the
    /// text under the key in the current UI culture; a key without an entry describes itself.
    /// The text is kept once read until <see cref="ClearCache"/> (after a language change).
    /// </summary>
    [AttributeUsage(AttributeTargets.All)]
    public class LocalizableDescriptionAttribute : DescriptionAttribute
    {
        private readonly string resourceKey;
        private readonly Type resourceType;
        private string cached;

        public LocalizableDescriptionAttribute(string resourceKey, Type resourceType) : base(resourceKey)
        {
            this.resourceKey = resourceKey;
            this.resourceType = resourceType;
        }

        public override string Description
        {
            get
            {
                if (cached == null)
                {
                    PropertyInfo property = resourceType?.GetProperty("ResourceManager", BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
                    ResourceManager manager = property?.GetValue(null, null) as ResourceManager;
                    cached = manager?.GetString(resourceKey) ?? resourceKey;
                }
                return cached;
            }
        }

        public void ClearCache()
        {
            cached = null;
        }
    }
}

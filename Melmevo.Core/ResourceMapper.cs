using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Resources;

namespace Melmevo.Core
{
    /// <summary>
    /// A caption: either a key of a resource table, read in the current UI culture each time the text is
    /// asked for, or a fixed text that is never translated.
    /// </summary>
    public class ResourceMapper
    {
        private readonly Type resourceType;
        private readonly string key;
        private readonly object[] formatArguments;
        private readonly List<ResourceMapper> parts;

        public ResourceMapper(Type resourceType, string key)
        {
            this.resourceType = resourceType;
            this.key = key;
        }

        /// <summary>A resource text with values filled into its placeholders ({0}, ...).</summary>
        public ResourceMapper(Type resourceType, string key, params object[] formatArguments)
            : this(resourceType, key)
        {
            this.formatArguments = formatArguments;
        }

        public ResourceMapper(string fixedText)
        {
            key = fixedText;
            FixedText = true;
        }

        /// <summary>A caption made of several, one after the other (a resource text and a fixed unit, say).</summary>
        public ResourceMapper(List<ResourceMapper> parts)
        {
            this.parts = parts;
        }

        /// <summary>True when the text is not taken from a resource table.</summary>
        public bool FixedText { get; }

        /// <summary>The text; a key without an entry gives the key itself.</summary>
        public string Text
        {
            get
            {
                if (FixedText)
                {
                    return key;
                }
                if (parts != null)
                {
                    return string.Concat(parts.Select(p => p?.Text));
                }
                PropertyInfo property = resourceType?.GetProperty("ResourceManager", BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
                ResourceManager manager = property?.GetValue(null, null) as ResourceManager;
                string text = manager?.GetString(key) ?? key;
                return formatArguments == null || formatArguments.Length == 0 ? text : string.Format(text, formatArguments);
            }
        }

        public override string ToString() => Text;
    }
}

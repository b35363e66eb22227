// Stand-in for the QuaneniaSoftware text framework's ClassificationType: a named kind of text.
using System;
using System.Collections.Generic;

namespace QuaneniaSoftware.Text.Implementation
{
    public class ClassificationType : IClassificationType
    {
        public ClassificationType(string key, string description)
        {
            if (key == null)
                throw new ArgumentNullException("key");
            this.Key = key;
            this.Description = description;
        }

        public ClassificationType(string key) : this(key, key) { }

        public string Key { get; private set; }
        public string Description { get; private set; }
        public override string ToString() { return this.Key; }
    }
}

// Stand-in for the GStreamer .NET binding (gstreamer-sharp): a named set of fields of one format.
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Gst
{
    public class Structure
    {
        private readonly Dictionary<string, object> fields = new Dictionary<string, object>();

        public Structure(string name)
        {
            Name = name;
        }

        public string Name { get; }

        internal bool IsFixed
        {
            get { return !fields.Values.Any(v => v is IList); }
        }

        public void Set(string fieldName, object value)
        {
            fields[fieldName] = value;
        }

        public bool HasField(string fieldName)
        {
            return fields.ContainsKey(fieldName);
        }

        public GLib.Value GetValue(string fieldName)
        {
            return new GLib.Value(fields[fieldName]);
        }
    }
}

// Stand-in for Microsoft.Toolkit.Uwp.Notifications' ToastArguments: the key/value pairs of a toast's launch
// argument, written "key=value;key2=value2" (a key alone has no value).
using System.Collections.Generic;

namespace Microsoft.Toolkit.Uwp.Notifications
{
    public sealed class ToastArguments : Dictionary<string, string>
    {
        public static ToastArguments Parse(string toParse)
        {
            var arguments = new ToastArguments();
            if (string.IsNullOrWhiteSpace(toParse))
            {
                return arguments;
            }

            foreach (string pair in toParse.Split(';'))
            {
                int equals = pair.IndexOf('=');
                string key = Unescape(equals < 0 ? pair : pair.Substring(0, equals));
                arguments[key] = equals < 0 ? null : Unescape(pair.Substring(equals + 1));
            }

            return arguments;
        }

        private static string Unescape(string value) =>
            value.Replace("%3B", ";").Replace("%3D", "=").Replace("%25", "%");
    }
}

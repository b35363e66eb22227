// Stand-in for the QuaneniaSoftware text framework's string resource base of the editor add-ons: custom strings set at run time, else the assembly's resources.
using System;
using System.Collections.Generic;

namespace QuaneniaSoftware.Properties
{
    public abstract class SRBase
    {
        private readonly Dictionary<string, string> customStrings = new Dictionary<string, string>();

        public abstract System.Resources.ResourceManager ResourceManager { get; }

        protected void ClearCustomStringsCore() { lock (this.customStrings) this.customStrings.Clear(); }

        protected bool ContainsCustomStringCore(string name) { lock (this.customStrings) return this.customStrings.ContainsKey(name); }

        protected string GetCustomStringCore(string name)
        {
            string value;
            lock (this.customStrings)
                return this.customStrings.TryGetValue(name, out value) ? value : null;
        }

        protected void RemoveCustomStringCore(string name) { lock (this.customStrings) this.customStrings.Remove(name); }

        protected void SetCustomStringCore(string name, string value) { lock (this.customStrings) this.customStrings[name] = value; }

        /// <summary>The custom string of that name, else the resource string; formatted with the arguments when there are any.</summary>
        protected string GetStringCore(string name, object[] args)
        {
            string text = this.GetCustomStringCore(name) ?? this.ResourceManager.GetString(name, System.Globalization.CultureInfo.CurrentUICulture);
            if (text != null && args != null && args.Length > 0)
                text = string.Format(System.Globalization.CultureInfo.CurrentCulture, text, args);
            return text;
        }
    }
}

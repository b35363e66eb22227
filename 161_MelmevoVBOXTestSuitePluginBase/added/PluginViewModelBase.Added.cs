using System;

namespace Melmevo.VBOXTestSuite.PluginBase
{
    public abstract partial class PluginViewModelBase
    {
        /// <summary>No error on the plug-in as a whole; its settings report their own.</summary>
        public virtual string Error => null;

        /// <summary>No error on a single property of the plug-in.</summary>
        public virtual string this[string columnName] => null;

        /// <summary>The version of the plug-in: that of its assembly.</summary>
        public virtual Version Version => GetType().Assembly.GetName().Version;

        /// <summary>Whether the graph is drawn again each time a session has been loaded.</summary>
        protected internal virtual bool RequiresGraphRefreshingOnSessionLoading => true;
    }
}

using System.Linq;

namespace Melmevo.VBOXTestSuite.PluginBase
{
    /// <summary>
    /// What the host (015) reads of each plug-in and the plug-ins override: its identifier (the product
    /// identifier it is exported under), whether several of it may be open, whether it ships with the host.
    /// </summary>
    public abstract partial class PluginViewModelBase
    {
        public override string PluginID =>
            GetType().GetCustomAttributes(typeof(PluginViewModelAttribute), true).OfType<PluginViewModelAttribute>().FirstOrDefault()?.ProductIdentifier;

        /// <summary>Whether more than one of this plug-in may be added to the workspace.</summary>
        public virtual bool AllowsMultipleGraphs => false;

        /// <summary>Whether the plug-in ships with the host (the host offers no installation of it).</summary>
        protected internal virtual bool IsDefaultPlugin => false;
    }
}

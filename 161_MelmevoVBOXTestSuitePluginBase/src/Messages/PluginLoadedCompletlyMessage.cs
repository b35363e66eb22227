namespace Melmevo.VBOXTestSuite.PluginBase.Messages
{
    /// <summary>
    /// To communicate to backstage plugins that a plugin has loaded completly so that they can
    /// put a backstage item in.
    /// </summary>
    public class PluginLoadedCompletlyMessage
    {
        /// <summary>
        /// Gets the loaded plugin
        /// </summary>
        public PluginViewModelBase Plugin { get; internal set; }
    }
}

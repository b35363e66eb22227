namespace Melmevo.VBOXTestSuite.PluginBase
{
    public abstract partial class PluginViewModelBase
    {
        /// <summary>True while a session is being loaded into the plug-in (IsSessionLoading).</summary>
        public bool HasSessionsLoading => IsSessionLoading;
    }
}

namespace Melmevo.VBOXTestSuite.PluginBase
{
    public abstract partial class TestServiceBase<PluginType, TestResultType, LineResultType>
    {
        /// <summary>A session's scan starts: the plug-in's view of that session (its results, data), for the plug-in to reset its state.</summary>
        protected virtual void OnSessionScanInitiated(PluginType plugin, PluginLevelSessionInfo sessionInfo)
        {
        }
    }
}

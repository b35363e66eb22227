namespace Melmevo.VBOXTestSuite.PluginBase
{
    public abstract partial class PluginViewModelBase
    {
        /// <summary>True for the plug-ins whose results take the channels of their pass conditions as columns without the user adding them; none by default.</summary>
        protected virtual bool IncludePassConditionChannelsAutomaticallyToTestResult => false;
    }
}

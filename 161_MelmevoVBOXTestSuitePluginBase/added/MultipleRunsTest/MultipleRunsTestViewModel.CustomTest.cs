namespace Melmevo.VBOXTestSuite.PluginBase.MultipleRunsTest
{
    public abstract partial class MultipleRunsTestViewModel
    {
        /// <summary>Whether the channels of the pass conditions are included in the runs' results as well; not by default.</summary>
        protected virtual bool IncludePassConditionChannelsAutomaticallyToTestResult => false;
    }
}

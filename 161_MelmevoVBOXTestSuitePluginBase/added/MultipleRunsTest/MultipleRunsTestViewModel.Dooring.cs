namespace Melmevo.VBOXTestSuite.PluginBase.MultipleRunsTest
{
    public abstract partial class MultipleRunsTestViewModel
    {
        /// <summary>True from a run's start until the plug-in's service ends it (set by the plug-in).</summary>
        public bool TestInProgress { get; set; }
    }
}

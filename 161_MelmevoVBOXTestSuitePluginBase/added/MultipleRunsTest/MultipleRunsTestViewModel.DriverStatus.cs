namespace Melmevo.VBOXTestSuite.PluginBase.MultipleRunsTest
{
    public abstract partial class MultipleRunsTestViewModel
    {
        /// <summary>Whether the line result grid leaves out the description column (it can still be added); shown unless the plug-in says.</summary>
        protected virtual bool HideDescriptionColumnInLineResultGrid => false;
    }
}

namespace Melmevo.VBOXTestSuite.PluginBase.MultipleRunsTest
{
    public abstract partial class MultipleRunsTestViewModel
    {
        /// <summary>True for the tests whose runs grid ends with a row of the statistical accuracy of the runs; none by default.</summary>
        protected virtual bool HasAccuracyAggregateRow => false;
    }
}

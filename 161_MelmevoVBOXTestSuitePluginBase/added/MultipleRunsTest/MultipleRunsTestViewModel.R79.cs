namespace Melmevo.VBOXTestSuite.PluginBase.MultipleRunsTest
{
    public abstract partial class MultipleRunsTestViewModel<TestRunResultClass, TestRunLineResultClass>
    {
        /// <summary>
        /// Whether the plug-in's line results may be exported; the newer plug-ins' option (the R79
        /// CSF test says no). This base has no export of line results, so nothing reads it.
        /// </summary>
        public virtual bool ShowExportLineResults => true;
    }
}

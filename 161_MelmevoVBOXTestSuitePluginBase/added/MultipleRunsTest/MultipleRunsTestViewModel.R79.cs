namespace Melmevo.VBOXTestSuite.PluginBase.MultipleRunsTest
{
    public abstract partial class MultipleRunsTestViewModel<TestRunResultClass, TestRunLineResultClass>
    {
        /// <summary>
        /// The line result grid leaves out the lines' description column (the R79 CSF test, whose
        /// lines are told apart by their own columns).
        /// </summary>
        protected virtual bool HideDescriptionColumnInLineResultGrid => false;

        /// <summary>
        /// Whether the plug-in's line results may be exported; the newer plug-ins' option (the R79
        /// CSF test says no). This base has no export of line results, so nothing reads it.
        /// </summary>
        public virtual bool ShowExportLineResults => true;
    }
}

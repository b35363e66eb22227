namespace Melmevo.VBOXTestSuite.PluginBase.MultipleRunsTest
{
    public abstract partial class MultipleRunsTestViewModel
    {
        /// <summary>True while the shown session has a run that has started and not yet completed.</summary>
        public bool IsTestRunInProgress => this.SelectedGridSession?.ResultItems?.Exists(r => !r.RunComplete) ?? false;
    }
}

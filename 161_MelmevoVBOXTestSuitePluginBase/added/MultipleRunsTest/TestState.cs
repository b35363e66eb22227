namespace Melmevo.VBOXTestSuite.PluginBase.MultipleRunsTest
{
    /// <summary>
    /// The state of a test run that an aggregate mode stands for (AggregateMode.TestState).
    /// </summary>
    public enum TestState
    {
    }
}

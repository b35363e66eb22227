namespace Melmevo.VBOXTestSuite.PluginBase.MultipleRunsTest
{
    /// <summary>
    /// The session data of a multiple-runs test, whose members the R79 lane keep view model (016)
    /// imports statically; it uses none of them, so none are declared.
    /// </summary>
    public static class MultipleRunsTestSessionData
    {
    }
}

namespace Melmevo.VBOXTestSuite.CoastDownABNT_NBRTest
{
    using PluginBase.MultipleRunsTest;

    /// <summary>
    /// Coastdown analysis results for the lines (i.e. one run).
    /// </summary>
    public class CoastDownABNT_NBRLineResult : TestRunLineResultBase
    {
    }
}

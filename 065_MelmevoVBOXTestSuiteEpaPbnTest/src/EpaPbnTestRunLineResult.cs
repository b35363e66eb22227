namespace Melmevo.VBOXTestSuite.EpaPbnTest
{
    using Melmevo.VBOXTestSuite.PluginBase.MultipleRunsTest;

    /// <summary>
    /// Class EpaPbnTestRunLineResult.
    /// </summary>
    public class EpaPbnTestRunLineResult : TestRunLineResultBase
    {
    }
}

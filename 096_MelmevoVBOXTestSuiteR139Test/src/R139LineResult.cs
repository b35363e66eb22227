using Melmevo.VBOXTestSuite.PluginBase.MultipleRunsTest;

namespace Melmevo.VBOXTestSuite.R139Test
{
    /// <summary>
    /// Defines the <see cref="R139LineResult" />
    /// </summary>
    public class R139LineResult : TestRunLineResultBase
    {

    }
}

using Melmevo.VBOXTestSuite.PluginBase.MultipleRunsTest;

namespace Melmevo.VBOXTestSuite.R51Test
{
    /// <summary>
    /// A line of an R51 run (the microphone line PP'); it adds nothing to the base and gives the
    /// test its own line result type.
    /// </summary>
    public class R51LineResult : TestRunLineResultBase
    {
    }
}

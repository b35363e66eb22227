/*
 * Adds nothing to TestRunLineResultBase; it only gives dooring runs their own line-result type.
 */
using Melmevo.VBOXTestSuite.PluginBase.MultipleRunsTest;

namespace Melmevo.VBOXTestSuite.DooringTest
{
    public class DooringLineResult : TestRunLineResultBase
    {
    }
}

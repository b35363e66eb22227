/*
 * Adds no members to the line-result base it extends.
 */
using Melmevo.Maths.Graphing;
using Melmevo.VBOXTestSuite.PluginBase.MultipleRunsTest;

namespace Melmevo.VBOXTestSuite.CoastdownUSTest
{
    public class CoastDownLineResult : TestRunLineResultBase
    {
    }

}

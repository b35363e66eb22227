/*
 * Declares the R117 per-line result type, adding nothing to its base class.
 */
using Melmevo.Core;
using Melmevo.DataSource;
using Melmevo.TestConditions;
using Melmevo.VBOXTestSuite.PluginBase.MultipleRunsTest;

namespace Melmevo.VBOXTestSuite.R117Test
{
    public class R117LineResult : TestRunLineResultBase
    {
    }
}

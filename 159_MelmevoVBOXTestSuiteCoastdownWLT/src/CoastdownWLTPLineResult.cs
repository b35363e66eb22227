/*
 * Declares a coastdown line-result type that adds no members to TestRunLineResultBase.
 */
using Melmevo.Core;
using Melmevo.DataSource;
using Melmevo.VBOXTestSuite.PluginBase;
using Melmevo.VBOXTestSuite.PluginBase.MultipleRunsTest;

namespace Melmevo.VBOXTestSuite.CoastdownWLTPTest;

    public class CoastdownWLTPLineResult : TestRunLineResultBase
    {
    }

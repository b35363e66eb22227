using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Melmevo.VBOXTestSuite.PluginBase.MultipleRunsTest
{
    /// <summary>
    /// The results of one session in a multiple-runs test: its test runs and their line results.
    /// </summary>
    public partial class ResultGridAreaViewModel<TestRunResultClass, TestRunLineResultClass> : ResultGridAreaViewModel
        where TestRunResultClass : TestRunResultBase
        where TestRunLineResultClass : TestRunLineResultBase
    {
    }
}

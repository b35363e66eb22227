using System;
using System.Collections.Generic;
using System.Linq;
using Melmevo.DataSource;
using Melmevo.SessionManager;
using Melmevo.TestConditions;
using Melmevo.VBOXTestSuite.PluginBase.MultipleRunsTest;

namespace Melmevo.VBOXTestSuite.PluginBase
{
    /// <summary>
    /// The service of a multiple-runs test plug-in: it passes each record of a session to the
    /// plug-in's test setups, which find the runs by their start and end conditions, and keeps
    /// the results in the session's result grid area.
    /// </summary>
    public abstract partial class TestServiceBase<PluginType, TestResultType, LineResultType> : PluginServiceBase
        where PluginType : MultipleRunsTestViewModel<TestResultType, LineResultType>
        where TestResultType : TestRunResultBase
        where LineResultType : TestRunLineResultBase
    {
    }
}

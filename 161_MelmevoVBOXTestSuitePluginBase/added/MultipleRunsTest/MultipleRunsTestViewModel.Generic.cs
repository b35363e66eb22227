using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.Serialization;

namespace Melmevo.VBOXTestSuite.PluginBase.MultipleRunsTest
{
    /// <summary>
    /// The view model of a test plug-in whose runs are found between a start and an end
    /// condition: it holds one result grid area per session, typed by the plug-in's run and line
    /// result classes.
    /// </summary>
    [DataContract]
    public abstract partial class MultipleRunsTestViewModel<TestRunResultClass, TestRunLineResultClass> : MultipleRunsTestViewModel
        where TestRunResultClass : TestRunResultBase
        where TestRunLineResultClass : TestRunLineResultBase
    {
    }
}

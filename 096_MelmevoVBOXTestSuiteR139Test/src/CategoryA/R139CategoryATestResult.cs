/*
 * Declares the Category A test result, an R139TestResult subclass that adds nothing of its own.
 */
using Melmevo.Core;
using Melmevo.DataSource;
using Melmevo.SessionManager;
using Melmevo.Utilities;
using Melmevo.VBOXTestSuite.PluginBase;
using Resources = Melmevo.VBOXTestSuite.R139Test.Properties.Resources;

namespace Melmevo.VBOXTestSuite.R139Test.CategoryA
{
    public class R139CategoryATestResult : R139TestResult
    {
    }
}

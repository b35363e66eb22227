/*
 * Closes the generic R139 test service over the Category A view model, test result and line result
 * types, and adds no overrides.
 */
using Melmevo.Core;
using Melmevo.DataSource;
using Melmevo.SessionManager;
using Melmevo.Utilities;
using Melmevo.VBOXTestSuite.PluginBase.MultipleRunsTest;
using Resources = Melmevo.VBOXTestSuite.PluginBase.Properties.Resources;

namespace Melmevo.VBOXTestSuite.R139Test.CategoryA
{
    public class R139CategoryATestService : R139TestService<R139CategoryATestViewModel, R139CategoryATestResult, R139CategoryALineResult>
    {
    }
}

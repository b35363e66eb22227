/*
 * Declares the Category A line result as a subclass of R139LineResult with no members of its own,
 * so all its behaviour is inherited.
 */
using Melmevo.Core;
using Melmevo.SessionManager;
using Melmevo.Utilities;
using Melmevo.VBOXTestSuite.PluginBase;
using Melmevo.VBOXTestSuite.PluginBase.Graph;
using Melmevo.VBOXTestSuite.PluginBase.MultipleRunsTest;
using Resources = Melmevo.VBOXTestSuite.R139Test.Properties.Resources;
namespace Melmevo.VBOXTestSuite.R139Test.CategoryA
{
    public class R139CategoryALineResult : R139LineResult
    {
    }
}

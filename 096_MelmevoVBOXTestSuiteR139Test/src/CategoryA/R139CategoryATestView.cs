/*
 * Declares the Category A view, tagged with product identifier BBA, and its view model. The view
 * model closes the generic R139 view model over Category A results and sets its title and a plugin
 * order of 5.
 */
using Melmevo.Core;
using Melmevo.Utilities;
using Melmevo.VBOXTestSuite.PluginBase;
using Resources = Melmevo.VBOXTestSuite.R139Test.Properties.Resources;
using Melmevo.VBOXTestSuite.PluginBase.Settings;
using Melmevo.VBOXTestSuite.PluginBase.MultipleRunsTest;

namespace Melmevo.VBOXTestSuite.R139Test.CategoryA
{
    [PluginView(ProductIdentifier = "BBA")]
    public class R139CategoryATestView : R139TestView
    {
    }

    public class R139CategoryATestViewModel : R139TestViewModel<R139CategoryATestResult, R139CategoryALineResult>
    {
        public override string Title => Resources.BASCategortATitle;
        public override int? PluginOrder => 5;
    }
   

}

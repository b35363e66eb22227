/*
 * Declares the Category B view, tagged with product identifier BBB, which takes all of its
 * behaviour from R139TestView.
 */
using Melmevo.Core;
using Melmevo.Utilities;
using Melmevo.VBOXTestSuite.PluginBase;
using Resources = Melmevo.VBOXTestSuite.R139Test.Properties.Resources;
using Melmevo.VBOXTestSuite.PluginBase.Settings;
using Melmevo.VBOXTestSuite.PluginBase.MultipleRunsTest;
namespace Melmevo.VBOXTestSuite.R139Test.CategoryB
{
    [PluginViewAttribute(ProductIdentifier = "BBB")]
    public class R139CategoryBTestView : R139TestView
    {
    }
}

/*
 * Declares the Category B view model, registered under product identifier BBB in the R139 plugin
 * group and marked as a data contract. It sets its own title and a plugin order of 6.
 */
using System.Runtime.Serialization;
using Melmevo.Core;
using Melmevo.Utilities;
using Melmevo.VBOXTestSuite.PluginBase;
using Resources = Melmevo.VBOXTestSuite.R139Test.Properties.Resources;
using Melmevo.VBOXTestSuite.PluginBase.Settings;
using Melmevo.VBOXTestSuite.PluginBase.MultipleRunsTest;
namespace Melmevo.VBOXTestSuite.R139Test.CategoryB
{
    [PluginViewModel(ProductIdentifier = "BBB", GroupIdentifier = PluginGroups.R139)]
    [DataContract]
    public class R139CategoryBTestViewModel : R139TestViewModel<R139CategoryBTestResult, R139CategoryBLineResult> 
    {
        public override string Title => Resources.BASCategortBTitle;
        public override int? PluginOrder => 6;

        
    }
}

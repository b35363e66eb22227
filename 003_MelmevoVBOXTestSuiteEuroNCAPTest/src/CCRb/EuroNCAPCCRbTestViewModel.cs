using System.Runtime.Serialization;
using Melmevo.VBOXTestSuite.EuroNCAPTest.Properties;
using Melmevo.VBOXTestSuite.PluginBase;
using Melmevo.VBOXTestSuite.PluginBase.MultipleRunsTest;

namespace Melmevo.VBOXTestSuite.EuroNCAPTest.CCRb
{
    /// <summary>
    /// The view model for the CCRb EuroNCAP test.
    /// </summary>
    [DataContract]
    [PluginViewModel(GroupIdentifier = PluginGroups.EuroNCAP, ProductIdentifier = "BAO")]
    public class EuroNCAPCCRbTestViewModel : EuroNCAPTestBase<EuroNCAPCCRbTestResult, EuroNCAPCCRbLineResult>
    {
        /// <summary>
        /// Gets the title.
        /// </summary>
        public override string Title
        {
            // The title and the description both come from localized resources, so the text
            // changes with the UI culture.
            get { return Resources.CCRbTitle; }
        }

        /// <summary>
        /// Gets the description.
        /// </summary>
        public override string Description
        {
            get { return Resources.CCRbDescription; }
        }

        /// <summary>
        /// Gets the plugin category.
        /// </summary>
        public override PluginViewModelBase.Category PluginCategory
        {
            // This test is listed under the UNECE category, even though its title resources are
            // CCRb.
            get { return PluginViewModelBase.Category.ADAS; }
        }
    }
}

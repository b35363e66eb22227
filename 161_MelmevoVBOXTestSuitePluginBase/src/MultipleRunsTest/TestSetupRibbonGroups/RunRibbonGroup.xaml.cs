using System.Windows.Controls.Ribbon;
using static Melmevo.WPF.Controls.ResourceLoaderExtensions;

namespace Melmevo.VBOXTestSuite.PluginBase.MultipleRunsTest.TestSetupRibbonGroups
{
    /// <summary>
    /// Description for RunRibbonGroup.
    /// </summary>
    public partial class RunRibbonGroup : RibbonGroup
    {
        /// <summary>
        /// Initializes a new instance of the RunRibbonGroup class.
        /// </summary>
        public RunRibbonGroup()
        {
            // Loads the view by pack URI instead of InitializeComponent; the path must match the
            // XAML's compiled resource location.
            this.LoadViewFromUri("/Melmevo.VBOXTestSuite.PluginBase;component/multiplerunstest/testsetupribbongroups/runribbongroup.xaml");
        }
    }
}

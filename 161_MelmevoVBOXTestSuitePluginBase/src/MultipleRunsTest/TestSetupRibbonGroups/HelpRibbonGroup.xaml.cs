/*
 * Code-behind for a ribbon group built entirely in XAML; construction only runs
 * InitializeComponent to load it.
 */
using System.Windows.Controls.Ribbon;

namespace Melmevo.VBOXTestSuite.PluginBase.MultipleRunsTest.TestSetupRibbonGroups
{
    /// <summary>
    /// Interaction logic for HelpRibbonGroup.xaml
    /// </summary>
    public partial class HelpRibbonGroup : RibbonGroup
    {
        public HelpRibbonGroup()
        {
            InitializeComponent();
        }
    }
}

/*
 * Code-behind for a ribbon group whose layout lives in XAML; the constructor just loads it via
 * InitializeComponent.
 */
using System.Windows.Controls.Ribbon;

namespace Melmevo.VBOXTestSuite.PluginBase.MultipleRunsTest.TestSetupRibbonGroups
{
    /// <summary>
    /// Interaction logic for PluginSpecificRibbonGroup.xaml
    /// </summary>
    public partial class PluginSpecificRibbonGroup : RibbonGroup
    {
        public PluginSpecificRibbonGroup()
        {
            InitializeComponent();
        }
    }
}

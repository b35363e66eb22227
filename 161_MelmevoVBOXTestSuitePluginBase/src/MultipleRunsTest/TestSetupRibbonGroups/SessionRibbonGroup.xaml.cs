/*
 * Code-behind for a ribbon group defined in XAML; the constructor does nothing beyond
 * InitializeComponent.
 */
using System.Windows.Controls.Ribbon;

namespace Melmevo.VBOXTestSuite.PluginBase.MultipleRunsTest.TestSetupRibbonGroups
{
    /// <summary>
    /// Interaction logic for SessionRibbonGroup.xaml
    /// </summary>
    public partial class SessionRibbonGroup : RibbonGroup
    {
        public SessionRibbonGroup()
        {
            InitializeComponent();
        }
    }
}

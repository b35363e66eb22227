/*
 * Code-behind for a ribbon group defined wholly in XAML; the constructor only loads that markup
 * through InitializeComponent.
 */
using System.Windows.Controls.Ribbon;

namespace Melmevo.VBOXTestSuite.PluginBase.MultipleRunsTest.TestSetupRibbonGroups
{
    /// <summary>
    /// Interaction logic for FreqDistRibbonGroup.xaml
    /// </summary>
    public partial class FreqDistRibbonGroup : RibbonGroup
    {
        public FreqDistRibbonGroup()
        {
            InitializeComponent();
        }
    }
}

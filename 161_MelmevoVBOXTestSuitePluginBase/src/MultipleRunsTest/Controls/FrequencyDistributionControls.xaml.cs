/*
 * Code-behind for a WPF user control that only loads its XAML-defined content and adds no
 * behaviour of its own.
 */
using System.Windows.Controls;

namespace Melmevo.VBOXTestSuite.PluginBase.MultipleRunsTest.Controls
{
    /// <summary>
    /// Interaction logic for FrequencyDistributionConditions.xaml
    /// </summary>
    public partial class FrequencyDistributionConditions : UserControl
    {
        public FrequencyDistributionConditions()
        {
            this.InitializeComponent();
        }
    }
}

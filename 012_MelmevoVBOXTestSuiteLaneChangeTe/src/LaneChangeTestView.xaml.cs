/*
 * Code-behind for the lane change user control, tagged as a plugin view for product identifier
 * BAW; it only loads its XAML.
 */
using Melmevo.VBOXTestSuite.PluginBase;
using System.Windows.Controls;

namespace Melmevo.VBOXTestSuite.LaneChangeTest
{
    /// <summary>
    /// Interaction logic for LaneChangeTestView.xaml
    /// </summary>
    [PluginView(ProductIdentifier = "BAW")]
    public partial class LaneChangeTestView : UserControl
    {
        public LaneChangeTestView()
        {
            InitializeComponent();
        }
    }
}

/*
 * Code-behind for the speed range brake test view; its only logic loads the XAML layout, and the
 * attribute links the view to a product identifier.
 */
using System.Windows;
using System.Windows.Controls;
using Melmevo.VBOXTestSuite.PluginBase;
using Melmevo.WPF.Controls;

namespace Melmevo.VBOXTestSuite.BrakeTest.SpeedRange
{
    /// <summary>
    /// Interaction logic for SpeedRangeBrakeTest.xaml
    /// </summary>
    [PluginView(ProductIdentifier = "BAG")]
    public partial class SpeedRangeBrakeTest : UserControl
    {
        public SpeedRangeBrakeTest()
        {
            InitializeComponent();
        }
    }
}

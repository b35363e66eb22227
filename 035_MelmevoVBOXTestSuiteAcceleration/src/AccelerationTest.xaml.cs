/*
 * WPF code-behind for the acceleration test view; the PluginView attribute tags it with product
 * identifier "BAB", matching the view model, and the constructor loads the XAML.
 */
using Melmevo.VBOXTestSuite.PluginBase;
using System.Windows.Controls;

namespace Melmevo.VBOXTestSuite.AccelerationTest
{
    /// <summary>
    /// Interaction logic for AccelerationTest.xaml
    /// </summary>
    [PluginViewAttribute(ProductIdentifier = "BAB")]
    public partial class AccelerationTest : UserControl
    {
        public AccelerationTest()
        {
            this.InitializeComponent();
        }
    }
}

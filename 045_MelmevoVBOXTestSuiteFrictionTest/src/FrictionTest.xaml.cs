/*
 * Code-behind for the friction test view, registered as a plugin view for its product identifier;
 * it only loads its XAML.
 */
using Melmevo.VBOXTestSuite.PluginBase;
using System.Windows;
using System.Windows.Controls;

namespace Melmevo.VBOXTestSuite.FrictionTest
{
    [PluginView(ProductIdentifier = "BAE")]
    public partial class FrictionTest : UserControl
    {
        public FrictionTest()
        {
            this.InitializeComponent();
        }
    }
}

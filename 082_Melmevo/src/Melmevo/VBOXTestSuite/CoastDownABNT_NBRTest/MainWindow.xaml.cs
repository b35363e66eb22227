/*
 * Code-behind for the coast-down test view, marked as a plugin view for product identifier "BAT".
 * Its constructor only loads the XAML-defined component.
 */
using System.Windows.Controls;
using Melmevo.VBOXTestSuite.PluginBase;

namespace Melmevo.VBOXTestSuite.CoastDownABNT_NBRTest
{
    /// <summary>
    /// Interaction logic for CoastDownABNT_NBRTest.xaml
    /// </summary>
    [PluginView(ProductIdentifier = "BAT")]
    public partial class CoastDownABNT_NBRTest : UserControl
    {
        public CoastDownABNT_NBRTest()
        {
            InitializeComponent();
        }
    }
}

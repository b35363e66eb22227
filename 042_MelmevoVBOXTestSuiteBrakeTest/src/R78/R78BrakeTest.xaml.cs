/*
 * Code-behind for the R78 brake test view. It is registered as a plugin view under product
 * identifier "BAX", and its constructor only loads the XAML.
 */
using Melmevo.VBOXTestSuite.PluginBase;

namespace Melmevo.VBOXTestSuite.BrakeTest.R78
{
    /// <summary>
    /// Interaction logic for R78BrakeTest.xaml
    /// </summary>
    [PluginView(ProductIdentifier = "BAX")]
    public partial class R78BrakeTest
    {
        public R78BrakeTest()
        {
            InitializeComponent();
        }
    }
}

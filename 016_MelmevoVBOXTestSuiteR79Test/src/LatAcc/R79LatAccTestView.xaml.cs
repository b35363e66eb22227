/*
 * Code-behind for the lateral-acceleration WPF view, registered as a plugin view for product
 * "BXU". It only loads its XAML.
 */
using Melmevo.VBOXTestSuite.PluginBase;

namespace Melmevo.VBOXTestSuite.R79Test.LatAcc
{
    /// <summary>
    /// Interaction logic for R79LatAccTestView.xaml
    /// </summary>
    [PluginView(ProductIdentifier = "BXU")]
    public partial class R79LatAccTestView
    {
        public R79LatAccTestView()
        {
            InitializeComponent();
        }
    }
}

/*
 * A WPF user control offered as the plugin view for the "BAP" product.
 */
using Melmevo.VBOXTestSuite.PluginBase;
using System.Windows.Controls;

namespace Melmevo.VBOXTestSuite.TxPHTest
{
    [PluginView(ProductIdentifier = "BAP")]
    public partial class TxPHTestView : UserControl
    {
        public TxPHTestView()
        {
            // Builds the child controls from the paired XAML markup.
            this.InitializeComponent();
        }
    }
}

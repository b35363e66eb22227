/*
 * WPF user control, tagged by a PluginView attribute with a product identifier, that loads its
 * XAML layout when constructed.
 */
using System.Windows.Controls;
using Melmevo.VBOXTestSuite.PluginBase;

namespace Melmevo.VBOXTestSuite.IIHSFCPTest
{
    [PluginView(ProductIdentifier = "BBE")]
    public partial class IIHSFCPTestView : UserControl
    {
        public IIHSFCPTestView()
        {
            InitializeComponent();
        }
    }
}

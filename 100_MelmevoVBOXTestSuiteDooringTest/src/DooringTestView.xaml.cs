/*
 * WPF control shown as the plugin's view, tagged with the view model's product identifier.
 */
using Melmevo.VBOXTestSuite.PluginBase;
using System.Windows.Controls;

namespace Melmevo.VBOXTestSuite.DooringTest
{
    [PluginView(ProductIdentifier = "BBD")]
    public partial class DooringTestView : UserControl
    {
        public DooringTestView()
        {
            // Builds the XAML-defined content, so named elements exist only after this call.
            InitializeComponent();
        }
    }
}

/*
 * Code-behind for the plugin's WPF view, registered with the PluginView attribute and a product
 * identifier. The constructor only loads the XAML layout, and there is no other logic.
 */
using System.Windows;
using System.Windows.Controls;
using Melmevo.Core;
using Melmevo.DataSource;
using Melmevo.SessionManager;
using Melmevo.Utilities;
using Melmevo.VBOXTestSuite.PluginBase;

namespace Melmevo.VBOXTestSuite.LongitudinalAquaplaneTest
{
    /// <summary>
    /// Interaction logic for LongitudinalAquaplaneView.xaml
    /// </summary>
    [PluginView(ProductIdentifier = "BAJ")]
    public partial class LongitudinalAquaplaneView : UserControl
    {
        public LongitudinalAquaplaneView()
        {
            InitializeComponent();
        }
    }
}

/*
 * User control whose code-behind does nothing beyond loading the layout and bindings defined in
 * its XAML.
 */
using System.Windows.Controls;

namespace Melmevo.SetupUI.VBOX3iv2
{
    /// <summary>
    /// Interaction logic for ConfigurationSummaryControl.xaml
    /// </summary>
    public partial class ConfigurationSummaryControl : UserControl
    {
        public ConfigurationSummaryControl()
        {
            InitializeComponent();
        }
    }
}

/*
 * Code-behind for the serial proxy settings view; it only loads the XAML layout.
 */
namespace Melmevo.LabSat.Plugins.SerialProxy.Views
{
    using System.Windows.Controls;

    public partial class SerialProxyPluginSettingsView : UserControl
    {
        public SerialProxyPluginSettingsView()
        {
            this.InitializeComponent();
        }
    }
}

/*
 * Code-behind for the serial proxy status view; it only loads its XAML layout.
 */
namespace Melmevo.LabSat.Plugins.SerialProxy.Views
{
    using System.Windows.Controls;

    public partial class SerialProxyPluginView : UserControl
    {
        public SerialProxyPluginView()
        {
            this.InitializeComponent();
        }
    }
}

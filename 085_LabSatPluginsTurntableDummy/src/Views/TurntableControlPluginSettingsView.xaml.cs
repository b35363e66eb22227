/*
 * Code-behind for a WPF settings user control, whose constructor loads the XAML-defined layout
 * through InitializeComponent.
 */
namespace LabSat.Plugins.Turntable.Dummy.Views
{
    using System.Windows.Controls;

    public partial class TurntableControlPluginSettingsView : UserControl
    {
        public TurntableControlPluginSettingsView()
        {
            this.InitializeComponent();
        }
    }
}

/*
 * Code-behind for the video sync settings control; its constructor only loads the XAML through
 * InitializeComponent.
 */
using System.Windows.Controls;

namespace Melmevo.LabSat.Plugins.VideoSync.Views
{
    /// <summary>
    /// Interaction logic for VideoSyncPluginSettingsView
    /// </summary>
    public partial class VideoSyncPluginSettingsView : UserControl
    {
        public VideoSyncPluginSettingsView()
        {
            this.InitializeComponent();
        }
    }
}

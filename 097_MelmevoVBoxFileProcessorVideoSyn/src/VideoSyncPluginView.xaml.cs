/*
 * Code-behind for the Video Sync plugin view, carrying the same ProductIdentifier as its view
 * model; the constructor loads the XAML from the plugin assembly's component URI.
 */
using Melmevo.WPF.Controls;
using System.Windows.Controls;

namespace Melmevo.VBoxFileProcessor.VideoSyncPlugin
{
    [VBoxFileProcessorPluginUI(ProductIdentifier = "AAS")]
    public partial class VideoSyncPluginView : UserControl
    {
        public VideoSyncPluginView()
        {
            this.LoadViewFromUri("/Melmevo.VBoxFileProcessor.VideoSyncPlugin;component/videosyncpluginview.xaml");
        }
    }
}

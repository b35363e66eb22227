/*
 * Code-behind for the video sync view, whose VideoScreen the view model reads.
 */
using System.Windows.Controls;

namespace Melmevo.LabSat.Plugins.VideoSync.Views
{
    public partial class VideoSyncPluginView : UserControl
    {
        public VideoSyncPluginView()
        {
            this.InitializeComponent();
        }
    }
}

using System.Windows.Controls;

namespace Melmevo.WPF.Video
{
    /// <summary>The area a video channel is shown in; a plain stand-in that draws nothing.</summary>
    public class VideoScreen : ContentControl
    {
    }
}

// Stand-in for the WpfAnimatedGif library: the attached behaviour that animates a GIF shown in an
// Image. The stand-in holds no frames: the image stays on the picture it shows.
using System.Windows.Controls;

namespace WpfAnimatedGif
{
    public static class ImageBehavior
    {
        public static ImageAnimationController GetAnimationController(Image imageControl) => new ImageAnimationController();
    }
}

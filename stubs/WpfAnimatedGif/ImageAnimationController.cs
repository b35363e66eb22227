// Stand-in for the WpfAnimatedGif library: controls a GIF animation. The stand-in has no frames to
// go to or play.
namespace WpfAnimatedGif
{
    public class ImageAnimationController
    {
        public void GotoFrame(int index)
        {
        }

        public void Play()
        {
        }
    }
}

using Gst;
using Melmevo.WPF.Video;
using Xunit;

namespace Melmevo.Tests.WPF
{
    public class VideoPropsTests
    {
        private static Caps VideoCaps(bool withPixelAspect)
        {
            var s = new Structure("video/x-raw-yuv");
            s.Set("width", 720);
            s.Set("height", 576);
            s.Set("framerate", new Gst.Fraction(25, 1));
            if (withPixelAspect)
            {
                s.Set("pixel-aspect-ratio", new Gst.Fraction(16, 15));
            }
            return new Caps(s);
        }

        [Fact]
        public void PalCapsGiveDisplaySizeAndFramerate()
        {
            var props = new VideoProps(VideoCaps(true));

            Assert.Equal(768, props.DisplayWidth, 6);
            Assert.Equal(576, props.DisplayHeight);
            Assert.Equal(25.0, (double)props.Framerate);
            Assert.Equal(4.0 / 3.0, (double)props.DisplayAspectRatio, 6);
        }

        [Fact]
        public void MissingPixelAspectRatioMeansSquarePixels()
        {
            var props = new VideoProps(VideoCaps(false));

            Assert.Equal(720, props.DisplayWidth, 6);
            Assert.Equal(1.0, (double)props.PixelAspectRatio);
        }
    }
}

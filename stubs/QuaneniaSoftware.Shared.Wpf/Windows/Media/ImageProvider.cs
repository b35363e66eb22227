// Stand-in for the QuaneniaSoftware.Shared.Wpf library (QuaneniaSoftware.Windows.Media.ImageProvider): the store
// of the library's shared images, looked up by key. The stand-in has no images: every key gives none.
using System.Windows.Media;

namespace QuaneniaSoftware.Windows.Media
{
    public class ImageProvider
    {
        public static ImageProvider Default { get; } = new ImageProvider();

        public ImageSource GetImageSource(string key) => null;
    }
}

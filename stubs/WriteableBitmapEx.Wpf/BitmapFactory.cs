// Stand-in for WriteableBitmapEx (not served): makes the bitmaps the drawing extensions work on.
using System.Windows.Media;

namespace System.Windows.Media.Imaging
{
    public static class BitmapFactory
    {
        /// <summary>A transparent 96 dpi premultiplied-BGRA bitmap of the given size.</summary>
        public static WriteableBitmap New(int pixelWidth, int pixelHeight)
        {
            return new WriteableBitmap(pixelWidth, pixelHeight, 96, 96, PixelFormats.Pbgra32, null);
        }
    }
}

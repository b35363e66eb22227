using System.IO;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Melmevo.WPF.Utilities
{
    /// <summary>
    /// Pictures of an element as it is drawn on screen.
    /// </summary>
    public static partial class Extensions
    {
        /// <summary>
        /// The element drawn at 96 dpi into a bitmap of its rendered size.
        /// </summary>
        public static BitmapSource ExportToBitmapSource(this UIElement element)
        {
            var size = element.RenderSize;
            var bitmap = new RenderTargetBitmap((int)System.Math.Ceiling(size.Width), (int)System.Math.Ceiling(size.Height), 96, 96, PixelFormats.Pbgra32);
            var visual = new DrawingVisual();
            using (var context = visual.RenderOpen())
            {
                // Drawn through a brush so that the element's offset within its parent is not kept.
                context.DrawRectangle(new VisualBrush(element), null, new Rect(new Point(), size));
            }
            bitmap.Render(visual);
            return bitmap;
        }

        /// <summary>
        /// Saves the element's picture to <paramref name="fileName"/> (overwritten) in the given format,
        /// with the given JPEG quality (1 to 100) and TIFF compression.
        /// </summary>
        public static void ExportToImage(this UIElement element, string fileName, GraphicsFileFormat format, int jpegQuality = 75, TiffCompressOption tiffCompression = TiffCompressOption.Default)
        {
            BitmapEncoder encoder;
            switch (format)
            {
                case GraphicsFileFormat.BMP:
                    encoder = new BmpBitmapEncoder();
                    break;
                case GraphicsFileFormat.GIF:
                    encoder = new GifBitmapEncoder();
                    break;
                case GraphicsFileFormat.JPG:
                    encoder = new JpegBitmapEncoder { QualityLevel = jpegQuality };
                    break;
                case GraphicsFileFormat.TIF:
                    encoder = new TiffBitmapEncoder { Compression = tiffCompression };
                    break;
                default:
                    encoder = new PngBitmapEncoder();
                    break;
            }
            encoder.Frames.Add(BitmapFrame.Create(element.ExportToBitmapSource()));
            using (var stream = File.Create(fileName))
            {
                encoder.Save(stream);
            }
        }
    }
}

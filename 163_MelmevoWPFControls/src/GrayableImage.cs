/*
 * Draws an image that appears grayed out when its IsFullColor property is false, which by default
 * follows the control's IsEnabled state. In full-color mode the base Image renders normally at
 * full opacity. Otherwise the control drops to half opacity and, for bitmap sources, draws a gray
 * copy built at render time, either by a format conversion or by blending each pixel toward its
 * luminance tinted with BiasColor.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Melmevo.WPF.Controls
{
    public class GrayableImage : Image
    {
        static GrayableImage()
        {
            BiasColorProperty = DependencyProperty.Register(
                "BiasColor",
                typeof(Color),
                typeof(GrayableImage),
                new FrameworkPropertyMetadata(Colors.White, FrameworkPropertyMetadataOptions.AffectsRender));

            IsFullColorProperty = DependencyProperty.Register(
                "IsFullColor",
                typeof(bool),
                typeof(GrayableImage),
                new FrameworkPropertyMetadata(true, FrameworkPropertyMetadataOptions.AffectsRender));

            // The default style is based on the framework's default style, and its one setter
            // binds IsFullColor to the control's own IsEnabled, so a disabled image renders gray
            // unless a style or local value replaces the binding.
            var style = new Style(typeof(GrayableImage), (Style)StyleProperty.DefaultMetadata.DefaultValue);
            // enable GrayableImage type controls to framework widide "disabled style"
            var setter = new Setter(
                IsFullColorProperty,
                new System.Windows.Data.Binding("IsEnabled") { RelativeSource = System.Windows.Data.RelativeSource.Self });

            style.Setters.Add(setter);
            // The style is sealed here because it is then registered as this type's default Style
            // value.
            style.Seal();

            StyleProperty.OverrideMetadata(
                typeof(GrayableImage),
                new FrameworkPropertyMetadata(style));
        }

        protected override void OnRender(DrawingContext dc)
        {
            if (IsFullColor)
            {
                // Opacity is restored here because the gray path below lowers it, and the same
                // control can switch between the two modes.
                base.Opacity = 1;
                base.OnRender(dc);
                return;
            }

            Opacity = 0.5;
            var fullColorImage = Source as BitmapSource;

            // Sources that are not bitmaps, such as drawings, are not converted and only get the
            // half opacity.
            if (fullColorImage == null)
            {
                base.OnRender(dc);
                return;
            }

            BitmapSource grayableBitmap;
            var biasColor = BiasColor;

            // Color and Format conversion stuff copy from: http://msdn.microsoft.com/en-us/library/ms747436.aspx#overview
            if (fullColorImage.Format == PixelFormats.Bgra32)
            {
                grayableBitmap = ConvertToGrayableImage(fullColorImage, biasColor);
            }
            else if (biasColor == Colors.White)
            {
                // With a white bias the tint leaves the luminance unchanged, so a plain
                // Gray32Float format conversion replaces the per-pixel blend.
                var formatConvertedBitmap = new FormatConvertedBitmap();
                formatConvertedBitmap.BeginInit();
                formatConvertedBitmap.DestinationFormat = PixelFormats.Gray32Float;
                formatConvertedBitmap.Source = fullColorImage;
                formatConvertedBitmap.EndInit();

                grayableBitmap = formatConvertedBitmap;
            }
            else
            {
                // Other formats are first converted to Bgr32 because ConvertToGrayableImage
                // accepts only Bgra32 and Bgr32.
                var formatConvertedBitmap = new FormatConvertedBitmap();
                formatConvertedBitmap.BeginInit();
                formatConvertedBitmap.DestinationFormat = PixelFormats.Bgr32;
                formatConvertedBitmap.Source = fullColorImage;
                formatConvertedBitmap.EndInit();

                grayableBitmap = ConvertToGrayableImage(formatConvertedBitmap, biasColor);
            }

            // Freezing makes the bitmap read-only before it is drawn; bitmaps that cannot be
            // frozen are drawn as they are.
            if (grayableBitmap.CanFreeze)
            {
                grayableBitmap.Freeze();
            }

            // The gray bitmap fills the control's whole render size from its top-left corner.
            dc.DrawImage(grayableBitmap, new Rect(new Point(), RenderSize));
        }

        public Color BiasColor
        {
            get { return (Color)this.GetValue(BiasColorProperty); }
            set { this.SetValue(BiasColorProperty, value); }
        }

        public bool IsFullColor
        {
            get { return (bool)this.GetValue(IsFullColorProperty); }
            set { this.SetValue(IsFullColorProperty, value); }
        }

        public static readonly DependencyProperty BiasColorProperty;
        public static readonly DependencyProperty IsFullColorProperty;

        /// <summary>
        /// Converts a color Bgra32 image to Grayable image with bias
        /// and ignore the A(alpha) channel in the original image
        /// </summary>
        private static BitmapSource ConvertToGrayableImage(BitmapSource inputImage, Color biasColor)
        {
            // check parameter
            if (inputImage == null)
            {
                throw new ArgumentNullException("inputImage");
            }

            if (inputImage.Format != PixelFormats.Bgra32 && inputImage.Format != PixelFormats.Bgr32)
            {
                throw new ArgumentException("The image format is not the of expected type.", "inputImage");
            }

            // Both accepted formats use four bytes per pixel, so a row holds width times four
            // bytes and the buffer has no padding.
            var strideLength = inputImage.PixelWidth * 4;
            var byteArray = new byte[inputImage.PixelWidth * inputImage.PixelHeight * 4];
            inputImage.CopyPixels(byteArray, strideLength, 0);
            // BiasColor's alpha sets how far each pixel moves toward the tinted gray; an alpha of
            // 0 leaves the pixels unchanged, and 255 gives about 0.996.
            var alpha = biasColor.A / 256f;

            if (inputImage.Format == PixelFormats.Bgra32 || inputImage.Format == PixelFormats.Bgr32)
            {
                // Bytes come in blue, green, red, alpha order, and the alpha byte is never
                // changed.
                for (var i = 0; i + 3 < byteArray.Length; i += 4)
                {
                    // Formula Y = 0.299R + 0.587G + 0.114B
                    // But using following will be faster
                    var grayScale = byteArray[i] * 0.0004296875f
                                    + byteArray[i + 1] * 0.002304687f
                                    + byteArray[i + 2] * 0.001171875f;

                    // The weights are the luminance weights divided by 256, so grayScale runs from
                    // 0 to just under 1. Example with a pure red pixel (blue 0, red 255), a white
                    // bias and alpha 0.996: grayScale is about 0.299, and the blue byte becomes
                    // (0.299 × 255 − 0) × 0.996, about 75.
                    byteArray[i] += (byte)(((grayScale * biasColor.B) - byteArray[i]) * alpha);
                    byteArray[i + 1] += (byte)(((grayScale * biasColor.G) - byteArray[i + 1]) * alpha);
                    byteArray[i + 2] += (byte)(((grayScale * biasColor.R) - byteArray[i + 2]) * alpha);
                }
            }

            // create a new bitmap from what we calculated
            return BitmapSource.Create(
                inputImage.PixelWidth,
                inputImage.PixelHeight,
                inputImage.DpiX,
                inputImage.DpiY,
                inputImage.Format,
                inputImage.Palette,
                byteArray,
                strideLength);
        }
    }
}

/*
 * A Button whose content is a single Image. The image is switched between default, hot and
 * disabled bitmaps. Setting ImageSource to a name loads the three PNGs from pack URIs in this
 * assembly: Images/{name}.png, Images/Hot/{name}.png and Images/Disabled/{name}.png. A hot or
 * disabled image that fails to load falls back to the default one. Mouse enter and leave swap
 * between hot and default while enabled. IsEnabled changes swap between default and disabled.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Melmevo.SetupUI.VBOX3iv2
{
    public class ImageButton : Button
    {
        /// <summary>
        /// picture of the button
        /// </summary>
        private BitmapFrame DefaultImage
        {
            get;
            set;
        }

        /// <summary>
        /// picture of the hot button
        /// </summary>
        private BitmapFrame HotImage
        {
            get;
            set;
        }

        /// <summary>
        /// Image for the disabled state
        /// </summary>
        private BitmapFrame DisabledImage
        {
            get;
            set;
        }

        /// <summary>
        /// The internal image of this button
        /// </summary>
        private Image Image = new Image() { Stretch = System.Windows.Media.Stretch.None, SnapsToDevicePixels = true };

        public ImageButton()
        {
            // Makes the image the button's content.
            AddChild(Image);
        }

        /// <summary>
        /// Destructor.
        /// </summary>
        ~ImageButton()
        {
            IsEnabledChanged -= HotDisabledImage_IsEnabledChanged;
        }

        private void HotDisabledImage_IsEnabledChanged(object sender, DependencyPropertyChangedEventArgs e)
        {

            // Ignores the event arguments and reads IsEnabled directly, so it can also be called
            // by hand.
            Image.Source = IsEnabled ? DefaultImage : DisabledImage;
        }

        public string ImageSource
        {
            get => (string)GetValue(ImageSourceProperty);
            set => SetValue(ImageSourceProperty, value);
        }

        public static readonly DependencyProperty ImageSourceProperty =
            DependencyProperty.Register("ImageSource", typeof(string), typeof(ImageButton),
            new FrameworkPropertyMetadata((string)"", new PropertyChangedCallback(OnImageSourcePropertyChanged)));

        private static void OnImageSourcePropertyChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e)
        {
            if (!(dependencyObject is ImageButton ctl))
                return;

            ctl.DefaultImage = BitmapFrame.Create(new Uri($"pack://application:,,,/{typeof(ImageButton).Assembly.GetName().Name};Component/Images/{ctl.ImageSource}.png"));

            try
            {
                ctl.HotImage = BitmapFrame.Create(new Uri($"pack://application:,,,/{typeof(ImageButton).Assembly.GetName().Name};Component/Images/Hot/{ctl.ImageSource}.png"));
            }
            catch
            {
                ctl.HotImage = ctl.DefaultImage;
            }

            try
            {
                ctl.DisabledImage = BitmapFrame.Create(new Uri($"pack://application:,,,/{typeof(ImageButton).Assembly.GetName().Name};Component/Images/Disabled/{ctl.ImageSource}.png"));
            }
            catch
            {
                ctl.DisabledImage = ctl.DefaultImage;
            }

            ctl.IsEnabledChanged += ctl.HotDisabledImage_IsEnabledChanged;
            // Shows the right image at once for the current enabled state. Empty event arguments
            // are enough because the handler does not read them.
            ctl.HotDisabledImage_IsEnabledChanged(ctl, new DependencyPropertyChangedEventArgs());
        }

        protected override void OnMouseEnter(MouseEventArgs e)
        {
            base.OnMouseEnter(e);

            // A disabled button keeps its disabled image while hovered.
            if (IsEnabled)
                Image.Source = HotImage;
        }

        protected override void OnMouseLeave(MouseEventArgs e)
        {
            base.OnMouseLeave(e);

            // Restores the default image. Hovering never replaces the disabled image, so no
            // disabled check is needed for it here.
            if (IsEnabled)
                Image.Source = DefaultImage;
        }
    }
}

/*
 * Button whose content is a single Image that swaps between normal, hover and disabled bitmaps.
 * Setting ImageSource to a name loads the matching PNGs from the assembly's Images folder and its
 * Hot and Disabled subfolders, falling back to the normal image when a variant cannot be loaded.
 * Mouse enter and leave switch between hover and normal only while enabled, and enabled-state
 * changes switch between normal and disabled.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;

namespace Melmevo.SetupUI.VBOX3i
{
    public class ImageButton : Button
    {
        private BitmapFrame DefaultImage { get; set; }

        private BitmapFrame HotImage { get; set; }

        private BitmapFrame DisabledImage { get; set; }

        private Image Image = new Image();

        public ImageButton()
        {
            AddChild(Image);
        }
        ~ImageButton()
        {
            IsEnabledChanged -= HotDisabledImage_IsEnabledChanged;
        }

        private void HotDisabledImage_IsEnabledChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Drops any hover image: re-enabling shows the default bitmap even if the pointer is
            // over the button.
            Image.Source = IsEnabled ? DefaultImage : DisabledImage;
        }

        public static readonly DependencyProperty ImageSourceProperty = DependencyProperty.Register("ImageSource", typeof(string), typeof(ImageButton),
            new FrameworkPropertyMetadata(string.Empty, new PropertyChangedCallback(OnImageSourcePropertyChanged)));

        public string ImageSource
        {
            get { return (string)GetValue(ImageSourceProperty); }
            set { SetValue(ImageSourceProperty, value); }
        }

        private static void OnImageSourcePropertyChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e)
        {
            ImageButton imageButton = dependencyObject as ImageButton;
            if (imageButton == null)
            {
                return;
            }

            // A name such as "save" resolves to Images/save.png; the normal image has no fallback,
            // and an exception here is not caught.
            imageButton.DefaultImage = BitmapFrame.Create(new Uri(@"pack://application:,,,/Melmevo.SetupUI.VBOX3i;Component/Images/" + imageButton.ImageSource + ".png"));

            try
            {
                imageButton.HotImage = BitmapFrame.Create(new Uri(@"pack://application:,,,/Melmevo.SetupUI.VBOX3i;Component/Images/Hot/" + imageButton.ImageSource + ".png"));
            }
            catch (Exception)
            {
                // A missing hover variant makes hovering show the normal image.
                imageButton.HotImage = imageButton.DefaultImage;
            }

            try
            {
                imageButton.DisabledImage = BitmapFrame.Create(new Uri(@"pack://application:,,,/Melmevo.SetupUI.VBOX3i;Component/Images/Disabled/" + imageButton.ImageSource + ".png"));
            }
            catch (Exception)
            {
                imageButton.DisabledImage = imageButton.DefaultImage;
            }

            imageButton.IsEnabledChanged += imageButton.HotDisabledImage_IsEnabledChanged;
            // Applies the current enabled state right away, since IsEnabledChanged fires only on
            // later changes.
            imageButton.HotDisabledImage_IsEnabledChanged(imageButton, new DependencyPropertyChangedEventArgs());
        }

        protected override void OnMouseEnter(MouseEventArgs e)
        {
            base.OnMouseEnter(e);

            // While disabled, hovering keeps the disabled bitmap.
            if (IsEnabled)
            {
                Image.Source = HotImage;
            }
        }

        protected override void OnMouseLeave(MouseEventArgs e)
        {
            base.OnMouseLeave(e);

            if (IsEnabled)
            {
                Image.Source = DefaultImage;
            }
        }
    }
}

namespace Melmevo.WPF.Controls
{
    using System;
    using System.Globalization;
    using System.Windows.Controls;
    using System.Windows.Data;

    /// <summary>
    /// Returns the correct image for the selected language.
    /// </summary>
    internal class CultureInfoToImageConverter : IMultiValueConverter
    {
        /// <summary>
        /// Gets an Image based on the given values, using the given key to look up the image in the control's resources.
        /// </summary>
        /// <param name="values">The values to use for the conversion.</param>
        /// <param name="targetType">The target type of the conversion.</param>
        /// <param name="parameter">The parameter of the converter.</param>
        /// <param name="culture">The culture information for the conversion.</param>
        /// <returns>An Image for the value, or null if none is found.</returns>
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            Image result = null;
            // The values must hold at least two entries, the LanguageControl first and then the
            // resource key as a string; any other types give null.
            LanguageControl control = values[0] as LanguageControl;
            if (control != null)
            {
                string key = values[1] as string;
                if (key != null)
                {
                    // Only the control's own Resources are searched, not those of ancestors or the
                    // application; a missing key or a resource that is not an Image gives null.
                    Image image = control.Resources[key] as Image;
                    if (image != null)
                    {
                        result = image;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Not Implemented.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="targetTypes">The target types.</param>
        /// <param name="parameter">The parameter.</param>
        /// <param name="culture">The culture.</param>
        /// <returns>The images in the converted types.</returns>
        /// <exception cref="System.NotImplementedException"></exception>
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            // One way only: a binding that writes back throws.
            throw new NotImplementedException();
        }
    }
}

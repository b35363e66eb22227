/*
 * Three WPF converters style CAN transmit channel entries by whether their name equals the
 * VBoxCan.Unused resource string. One blanks that name for display, one picks a gray foreground
 * unless the frame is enabled and named, and one supplies a crosshatch background brush loaded
 * once from a XAML resource dictionary. All are one-way, and ConvertBack throws
 * NotSupportedException.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;
using Melmevo.VBox.Setup.Properties;

namespace Melmevo.SetupUI.VBOX4
{
    /// <summary>
    /// This is to remove "(Unused)" string from Channel Name textbox
    /// </summary>
    internal class CanTxNameConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is string strValue && strValue == VBoxCan.Unused)
            {
                return string.Empty;
            }

            return value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    /// <summary>
    /// Makes some controls appear greyed out for Unused Channel Configs
    /// </summary>
    internal class CanTxForegroundConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // values[0] must be a true bool and values[1] a string other than Unused; a disabled
            // frame, or a null or non-string name, gives gray.
            if (values[0] is bool isFrameEnabled && isFrameEnabled
                && values[1] is string strValue && strValue != VBoxCan.Unused)
            {
                return SystemColors.WindowTextBrush;
            }

            return Brushes.Gray;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    /// <summary>
    /// Draws a crosshatch background when a Config is set to Unused
    /// </summary>
    internal class CanTxFillConverter : IValueConverter
    {
        static DrawingBrush UnusedBackground = null;

        /// <summary>
        /// The static constructor loads the dictionary from the pack URI once, before the class is
        /// first used. Freezing makes the brush read-only so every binding can share it, and the
        /// null-conditional call tolerates a missing key.
        /// </summary>
        static CanTxFillConverter()
        {
            ResourceDictionary rd = new ResourceDictionary()
            {
                Source = new Uri("pack://application:,,,/Melmevo.SetupUI.VBOX4;Component/Can/CanStyles.xaml")
            };

            UnusedBackground = (DrawingBrush)rd["CrossHatchBrush"];
            UnusedBackground?.Freeze();
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is string strValue && strValue.Equals(VBoxCan.Unused))
            {
                return UnusedBackground;
            }

            // Returning null leaves the background unset for any other name.
            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}

using System;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;
using Melmevo.VBox.Setup;

namespace Melmevo.SetupUI.VBOX3iv2
{
    /// <summary>
    /// The header is pink when ModuleHelper.ModuleHasError reports an error for the module and its
    /// channels, otherwise the shared light grey brush. Only a bool true in values[2] selects
    /// compact mode; anything else counts as false.
    /// </summary>
    class ChannelsExpanderHeaderBackgroundConverter : IMultiValueConverter
    {
        private static readonly SolidColorBrush DefaultBackground;
        /// <summary>
        /// Loaded once per process from the Melmevo.MVVM styles. If the dictionary fails to load,
        /// the type initializer throws and every use of the converter fails.
        /// </summary>
        static ChannelsExpanderHeaderBackgroundConverter()
        {
            var dict = new ResourceDictionary() { Source = new Uri("pack://application:,,,/Melmevo.MVVM;component/GenericEditor/GenericEditorStyles.xaml") };
            DefaultBackground = (SolidColorBrush)dict["LightGreyButtonBrush"];
        }


        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            if (values[0] is IVBoxApiModule module && values[1] is Collection<VBoxApiChannelBase> channels && ModuleHelper.ModuleHasError(module, channels, values[2] is bool compact && compact))
            {
                return Brushes.Pink;
            }
            return DefaultBackground;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture) => throw new NotImplementedException();
    }
}

/*
 * Two one-way WPF converters feed the live gyro display: one turns a calibratable module into its
 * description text, and the other picks one live channel out of a channel collection by name.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Data;
using Melmevo.VBox.Setup;

namespace Melmevo.SetupUI.VBOX3iv2
{
    class GyroHeaderConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return (value as IGyroCalibration)?.CalibrationDescription;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }

    class GyroLiveChannelConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string requiredChannel = parameter as string;
            // Matching is a case-insensitive substring test on the channel name, and the first hit
            // in collection order wins, so a parameter of "x" would match "Gyro X". A parameter
            // that is not a string, a value of another type, or no match gives null.
            return requiredChannel != null ? (value as System.Collections.ObjectModel.Collection<VBoxApiChannelBase>)?.FirstOrDefault(c => c.Name.ToLower().Contains(requiredChannel.ToLower())) : null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }

    /// <summary>
    /// Interaction logic for GyroLiveDataControl.xaml
    /// </summary>
    public partial class GyroLiveDataControl : UserControl
    {
        public GyroLiveDataControl()
        {
            InitializeComponent();
        }
    }
}

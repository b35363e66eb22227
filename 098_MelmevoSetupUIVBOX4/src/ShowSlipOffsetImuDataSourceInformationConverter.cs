/*
 * Sets the visibility of the IMU data source information for slip offsets from three values: dual
 * antenna enabled, IMU present and the data source record id. It is collapsed when dual antenna is
 * enabled, or when an IMU is present and the source is Gnss. Every other case is visible,
 * including values of unexpected types.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using Melmevo.FileRoutines.MelmevoDataFile;
using Melmevo.VBox.Setup;

namespace Melmevo.SetupUI.VBOX4
{
    internal class ShowSlipOffsetImuDataSourceInformationConverter : IMultiValueConverter
    {
        #region IMultiValueConverter

        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            if (values[0] is bool dualAntennaEnabled && values[1] is bool imuPresent && values[2] is VbbFile.RecordId slipOffsetDataSourceRecordId)
            {
                return dualAntennaEnabled || (imuPresent && (slipOffsetDataSourceRecordId == VbbFile.RecordId.Gnss)) ? Visibility.Collapsed : Visibility.Visible;
            }

            return Visibility.Visible;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        #endregion
    }
}

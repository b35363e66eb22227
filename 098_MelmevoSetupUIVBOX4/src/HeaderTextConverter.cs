/*
 * Builds the slip offsets header from three bound values: dual antenna enabled, IMU integration
 * enabled and the slip offset data source record id. IMU integration is checked first. It adds the
 * IMU suffix unless the source is Imu04, which keeps the plain title. If IMU integration is off,
 * an enabled dual antenna adds its own suffix.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using Melmevo.FileRoutines.MelmevoDataFile;
using Melmevo.SetupUI.VBOX4.Properties;

namespace Melmevo.SetupUI.VBOX4
{
    internal class HeaderTextConverter : IMultiValueConverter
    {
        #region IMultiValueConverter

        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            string result = Resources.SlipOffsets;

            // If any value has an unexpected type, the plain SlipOffsets title is returned.
            if (values[0] is bool dualAntennaEnabled && values[1] is bool imuIntegrationEnabled && values[2] is VbbFile.RecordId slipOffsetDataSourceRecordId)
            { 
                if (imuIntegrationEnabled)
                    result = slipOffsetDataSourceRecordId == VbbFile.RecordId.Imu04 ? result : $"{result} - {Resources.SlipOffsetsGeneratedByImu}";
                else if (dualAntennaEnabled)
                    result = $"{result} - {Resources.SlipOffsetsGeneratedByDualAntenna}";
            }

            return result;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        #endregion
    }
}

/*
 * Chooses the advisory text for the IMU slip offset data source from dual antenna enabled, IMU
 * present and the data source record id. A message is given only when dual antenna is off, an IMU
 * is present and the source is not Gnss. An Imu04 source gets the Imu04-plus-dual-antenna
 * recommendation, and any other source gets the text saying a serial IMU is required. In all other
 * cases, including unexpected value types, the result is null.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using Melmevo.FileRoutines.MelmevoDataFile;
using Melmevo.SetupUI.VBOX4.Properties;
using Melmevo.VBox.Setup;

namespace Melmevo.SetupUI.VBOX4
{
    internal class SlipOffsetImuDataSourceInformationConverter : IMultiValueConverter
    {
        #region IMultiValueConverter

        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            string slipOffsetDataSourceMessage = null;

            if (values[0] is bool dualAntennaEnabled && values[1] is bool imuPresent && values[2] is VbbFile.RecordId slipOffsetDataSourceRecordId)
            { 
                if (!dualAntennaEnabled && imuPresent && slipOffsetDataSourceRecordId != VbbFile.RecordId.Gnss)
                {
                    slipOffsetDataSourceMessage = slipOffsetDataSourceRecordId == VbbFile.RecordId.Imu04 ? Resources.Imu04PlusDualAntennaRecommendation : Resources.SerialImuRequiredForImuIntegration;
                }
            }
            
            return slipOffsetDataSourceMessage;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        #endregion
    }
}

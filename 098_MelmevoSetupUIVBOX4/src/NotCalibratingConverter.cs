/*
 * One-way WPF converter from a CalibrationType to a bool: true when not calibrating, or when the
 * current calibration shares any bit with the CalibrationType given as the converter parameter.
 */
using System;
using System.Windows.Data;
using Melmevo.VBox.Setup;

namespace Melmevo.SetupUI.VBOX4
{
    [ValueConversion(typeof(CalibrationType), typeof(Boolean))]
    class NotCalibratingConverter : IValueConverter
    {
        #region IValueConverter Members

        /// <summary>
        /// Converts value from CalibrationType to bool
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var returnVal = false;
            if (value is CalibrationType calType)
            {
                if (calType == CalibrationType.NotCalibrating)
                {
                    returnVal = true;
                }
                else
                {
                    // Without a CalibrationType parameter, any state other than NotCalibrating
                    // stays false. With underlying values 2 and 6, the AND is 2, which is nonzero,
                    // so the result is true.
                    if (parameter is CalibrationType comparisonCalType)
                        if ((System.Convert.ToUInt32(calType) & System.Convert.ToUInt32(comparisonCalType)) != default)
                        {
                            returnVal = true;
                        }
                }
            }
            return returnVal;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        #endregion
    }
}

/*
 * Two multi-value converters drive the calibration UI: one decides whether the pitch and roll gyro
 * calibration section is shown, and the other builds the warning text for a module with
 * calibration.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using Melmevo.VBox.Setup;

namespace Melmevo.SetupUI.VBOX3iv2
{
    /// <summary>
    /// Visible only when values[0] is true, values[1] is false and values[2] is a calibration type
    /// other than PitchRollGyroCalibration; a value of the wrong type collapses the section.
    /// </summary>
    class ShowPitchRollCalibrationConverter : IMultiValueConverter
    {
        #region UIGUIDELINE
        //This will collapse the pitch and roll gyro calibration routine when the IMU doesnt support it and when its doing another calibration.
        #endregion
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture) => values[0] is bool && (bool)values[0] && values[1] is bool && !(bool)values[1]
                && values[2] is CalibrationType && (CalibrationType)values[2] != CalibrationType.PitchRollGyroCalibration ? Visibility.Visible : Visibility.Collapsed;

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

    }

    class ModuleNotCalibratedTextConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            string text = null;
            // Returns null, meaning no message, unless both inputs have the expected types. A
            // module that was not found shows only the not-found text.
            if (values[0] is VboxApiModuleWithCalibration m && values[1] is CalibrationStatusType calStatus)
            {
                if (m.NotFound)
                    text = Properties.Resources.NotFound;
                else
                {
                    if (calStatus == CalibrationStatusType.Calibrating)
                        text = Properties.Resources.Calibrating;
                    else if (calStatus != CalibrationStatusType.Calibrated)
                        text = Properties.Resources.NotCalibrated;

                    // Channel warnings are appended to the status text with three spaces between
                    // them. For example, a not-calibrated module with one enabled channel gets the
                    // not-calibrated text followed by the not-all-rates text. A calibrated module
                    // with three or more enabled channels yields null.
                    if (m.CalibrationChannelsEnabledCount == 0)
                        text = text == null ? Properties.Resources.NoGyroRatesHaveBeenEnabled : text + "   " + Properties.Resources.NoGyroRatesHaveBeenEnabled;
                    else if (m.CalibrationChannelsEnabledCount < 3)
                        text = text == null ? Properties.Resources.NotAllGyroRatesHaveBeenEnabled : text + "   " + Properties.Resources.NotAllGyroRatesHaveBeenEnabled;
                }
            }
            return text;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture) => throw new NotImplementedException();
    }
}

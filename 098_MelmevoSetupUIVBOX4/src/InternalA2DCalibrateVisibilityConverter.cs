/*
 * Decides whether the internal A/D calibration control is shown. Visible requires the module's
 * VbbId to be RecordId.VBoxType and its internal A/D calibration to be enabled. Every other case,
 * including bound values of the wrong type, gives Collapsed.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

using Melmevo.VBox.Setup;

namespace Melmevo.SetupUI.VBOX4
{
    class InternalA2DCalibrateVisibilityConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // values[0] must be the API module and values[1] the object supporting internal A/D
            // calibration; both pattern matches must succeed.
            if ((values[0] is VBoxApiModuleBase vboxApiModuleBase) && (values[1] is ISupportsInternalA2DCalibration supportsInternalA2D))
            {
                return vboxApiModuleBase.VbbId == Melmevo.FileRoutines.MelmevoDataFile.VbbFile.RecordId.VBoxType && supportsInternalA2D.InternalAnalogueToDigitalCalibration.IsInternalA2DCalibrationEnabled
                    ? Visibility.Visible
                    : Visibility.Collapsed;
            }

            // Collapsed rather than Hidden, so a failed match takes up no layout space.
            return Visibility.Collapsed;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            // One-way only; writing back through this converter throws.
            throw new NotImplementedException();
        }
    }
}

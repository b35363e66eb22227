/*
 * Supplies a signal's tooltip text only when FD listening is off and the record is not one of the
 * two CAN FD setup ids; otherwise it returns null, which leaves no tooltip.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using Melmevo.FileRoutines.MelmevoDataFile;

namespace Melmevo.WPF.Controls.CAN.Converters
{
    internal class SignalTooltipConverter : IMultiValueConverter
    {
        private static bool IsCanFD(VbbFile.RecordId id) => id is VbbFile.RecordId.Can1_FD_Setup or VbbFile.RecordId.Can2_FD_Setup;

        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // The binding must supply the record id first, the listening flag second, and the
            // tooltip text as the converter parameter; any other shape gives null.
            if (values[0] is VbbFile.RecordId recordId
                && values[1] is bool isFdListening
                && parameter is string message)
            {
                // This groups as (isFdListening || IsCanFD) ? null : message, so Can1_FD_Setup
                // with listening off gives null.
                return isFdListening || IsCanFD(recordId) ? null : message;
            }

            return null;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}

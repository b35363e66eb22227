/*
 * Decides whether a send-over-serial option can be enabled from bindings [flag, required slots,
 * available slots, record id]. Global and GPS records always pass; otherwise the flag being true
 * or strictly fewer required than available slots is needed, so 4 required of 4 available gives
 * false.
 */
using static Melmevo.FileRoutines.MelmevoDataFile.VbbFile;
using System;
using System.Globalization;
using System.Windows.Data;

namespace Melmevo.SetupUI.VBOX4
{
    internal class SendOverSerialHasFreeSlotsConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // Matches the boxed RecordId against constants; a missing or differently typed value
            // falls through.
            switch(values[3])
            {
                case RecordId.GlobalRecord:
                case RecordId.GpsModule:
                    return true;
            }
            return (values[0] is bool b && b) || (values[1] is int requiredSlots && values[2] is int availableSlots && requiredSlots < availableSlots);
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}

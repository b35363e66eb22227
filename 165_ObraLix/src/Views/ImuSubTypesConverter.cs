/*
 * Supplies the Imu04 main PCB choices for a binding from the selected module and sub type. The Rtk
 * option is always first, then the enum values whose bits fall in the half that the sub type
 * selects; other inputs yield null.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using Melmevo.Core;
using System.Collections.Generic;
using System.Linq;
using ObraLix.ViewModels;

namespace ObraLix.Views
{
    /// <summary>
    /// Converter that supplies the main PCB options available for the selected IMU module and sub type.
    /// </summary>
    internal class ImuSubTypesConverter : IMultiValueConverter
    {
        #region IMultiValueConverter Members
        public object Convert(
            object[] values,
            Type targetType,
            object parameter,
            CultureInfo culture)
        {
            // Expects the module in values[0] and the sub type in values[1]; any other module type
            // or input returns null.
            if (values[0] is ModuleDefinition module && module.UnitType == (byte)UnitType.Imu04 && values[1] is SubTypeDefinition subType)
            {
                var pcbs = new List<Imu04MainPCB>() { Imu04MainPCB.Rtk };
                // 53 is '5', so a sub type below it selects enum values with low-byte bits and any
                // other sub type selects values with high-byte bits.
                var mask = subType.Value < (byte)53 ? 0x00FF : 0xFF00;
                // The enum values are cast to ushort for the mask test; for example, a value of
                // 0x0100 is kept under mask 0xFF00 but dropped under mask 0x00FF.
                Enum.GetValues(typeof(Imu04MainPCB)).Cast<ushort>().Where(x => ((ushort)x & mask) > 0).ToList().ForEach(x => pcbs.Add((Imu04MainPCB)x));
                return pcbs;
            }
            return null;
        }

        public object[] ConvertBack(
            object value,
            Type[] targetTypes,
            object parameter,
            CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        #endregion IMultiValueConverter Members
    }
}

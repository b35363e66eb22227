/*
 * Holds code-behind for a tab page, plus a converter that turns an IMU record id and a list of
 * modules into a label. The label is the matching module's unit-type-specific description followed
 * by its serial number.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Melmevo.FileRoutines;
using Melmevo.FileRoutines.MelmevoDataFile;
using Melmevo.VBox.Setup;

namespace Melmevo.SetupUI.VBOX4
{
    public partial class ImuCanTxIdentifiersTabPage
    {
        public ImuCanTxIdentifiersTabPage()
        {
            InitializeComponent();
        }
    }

    internal class ImuCanDescriptionConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            IList<IVBoxApiModule> allModules = null;
            // The id must not be RecordId.None, and the list must be a non-empty IList of
            // IVBoxApiModule; otherwise the label is "N/A".
            if (values[0] is VbbFile.RecordId imuId && imuId != VbbFile.RecordId.None
                && (allModules = values[1] as IList<IVBoxApiModule>) is not null
                && allModules?.Count > 0)
            {
                // When no module in the list has this id, the result is "N/A".
                IVBoxApiModule mod = allModules.FirstOrDefault(m => m.VbbId == imuId);
                if (mod is not null)
                    return $"{imuId.GetDescription(mod.UnitType)}{FormatSerialSuffix(mod)}";
            }
            return "N/A";
        }

        /// <summary>
        /// The two RIGMini record ids get no suffix. Any other id gets three spaces, '#' and the
        /// serial, so serial 1234 gives "   #1234".
        /// </summary>
        internal static string FormatSerialSuffix(IVBoxApiModule imu)
            => imu.VbbId is VbbFile.RecordId.RIGMini_Engine or VbbFile.RecordId.RIGMini_MkII ? "" : $"   #{imu.SerialNumber}";

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter,
          CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}

using Melmevo.Utilities;
using Melmevo.VBox.Setup;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows.Data;

namespace Melmevo.SetupUI.VBOX4
{
    /// <summary>
    /// Converter used for the overview ADAS Live data control.
    /// </summary>
    internal class AdasOverviewLiveChannelsConverter : System.Windows.Data.IValueConverter
    {
        /// <summary>
        /// Converts an <see cref="IVBoxApiModule"/> object into a collection of <see cref="VBoxApiChannelBase"/> objects.
        /// </summary>
        /// <param name="value">The <see cref="IVBoxApiModule"/> to convert.</param>
        /// <param name="targetType">This parameter is sent from WPF but is not used in this converter.</param>
        /// <param name="parameter">This parameter is sent from WPF but is not used in this converter.</param>
        /// <param name="culture">This parameter is sent from WPF but is not used in this converter.</param>
        /// <returns>The collection of <see cref="VBoxApiChannelBase"/> objects.</returns>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var channels = new List<VBoxApiChannelBase> { };

            // Only DefaultVBoxApiModule instances are handled. Other IVBoxApiModule
            // implementations, or null, return null.
            if (value is DefaultVBoxApiModule module)
            {
                // Only these ADAS ids produce channels. Any other id falls through and returns
                // null.
                switch (module.VbbId)
                {
                    case Melmevo.FileRoutines.MelmevoDataFile.VbbFile.RecordId.AdasConfigLdw:
                    case Melmevo.FileRoutines.MelmevoDataFile.VbbFile.RecordId.AdsVibration:
                    case Melmevo.FileRoutines.MelmevoDataFile.VbbFile.RecordId.AdsDistDepth:
                    case Melmevo.FileRoutines.MelmevoDataFile.VbbFile.RecordId.AdsPowerBPM:
                    case Melmevo.FileRoutines.MelmevoDataFile.VbbFile.RecordId.AdasConfig:
                    case Melmevo.FileRoutines.MelmevoDataFile.VbbFile.RecordId.AdasConfigPowerBpm:
                        // Channels are picked by name prefix, keeping module order. StartsWith
                        // here is case-sensitive and uses the current culture.
                        module.Channels.Where(c => c.Name.StartsWith("LngRsv") 
                        || c.Name.StartsWith("LatRsv")
                        || c.Name.StartsWith("Yawdif")).ForEach(c => channels.Add(c));
                        break;
                }
            }

            // Returns null instead of an empty list when no channel matches.
            return channels.Count > 0 ? channels : null;
        }

        /// <summary>
        /// Not used.
        /// </summary>
        /// <returns>Throws a <see cref="System.NotImplementedException"/>.</returns>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}

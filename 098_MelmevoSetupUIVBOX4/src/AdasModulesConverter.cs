using Melmevo.FileRoutines;
using static Melmevo.FileRoutines.MelmevoDataFile.VbbFile;
using Melmevo.VBox.Setup;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows.Data;

namespace Melmevo.SetupUI.VBOX4
{
    /// <summary>
    /// ObservableCollection converter used to remove modules that should not be processed like the output modules.
    /// </summary>
    internal class AdasModulesConverter : System.Windows.Data.IValueConverter
    {
        /// <summary>
        /// Converts a collection of <see cref="IVBoxApiModule"/> objects to only include the ADAS modules that should be processed.
        /// </summary>
        /// <param name="value">The <see cref="IEnumerable{IVBoxApiModule}"/> to process.</param>
        /// <param name="targetType">Type.</param>
        /// <param name="parameter">Parameter.</param>
        /// <param name="culture">Cuture.</param>
        /// <returns>A valid collection if filtered. Null if no valid modules.</returns>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var modules = new List<IVBoxApiModule>();

            if (value is IEnumerable<IVBoxApiModule> modulesIn)
            {
                // Modules are grouped by the first group of their id, and only the ADAS group is
                // kept. An id whose first group is not ADAS is dropped.
                foreach (var f in modulesIn.GroupBy(m => m.VbbId.GetGroups().First())
                    .Where(g => g.Key == UIChannelGroup.ADAS))
                {
                    foreach (var m in f)
                    {
                        // Within the ADAS group only these ids pass, in input order. Any other
                        // ADAS id is excluded.
                        if (m.VbbId == RecordId.AdasConfigLdw
                            || m.VbbId == RecordId.AdsVibration
                            || m.VbbId == RecordId.AdsDistDepth
                            || m.VbbId == RecordId.AdsPowerBPM
                            || m.VbbId == RecordId.AdasConfig
                            || m.VbbId == RecordId.AdasConfigLdw
                            || m.VbbId == RecordId.AdasConfigPowerBpm)

                            modules.Add(m);
                    }
                }
            }

            // Returns null rather than an empty list when nothing matches, including when the
            // value is not a module sequence.
            return modules.Count > 0 ? modules : null;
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

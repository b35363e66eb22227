/*
 * Decides whether a channel edit button is enabled from a notify flag, the channel's module and
 * the module setup. It returns false unless all three are present with the right types and the
 * module was found.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows.Data;
using Melmevo.FileRoutines;
using static Melmevo.FileRoutines.MelmevoDataFile.VbbFile;
using Melmevo.VBox.Setup;

namespace Melmevo.SetupUI.VBOX3iv2
{
    internal class ChannelEditButtonEnabledConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            if (values[0] is bool notifyUser && 
                values[1] is VBoxApiModuleBase module && 
                values[2] is ModuleSetup ms && ms.Module is IVBoxApi api && 
                !module.NotFound)
            {
                // Enabled when notifyUser is true or the module is neither Inet nor an external
                // module for either code. Otherwise it is enabled only while the number of channel
                // pairs sent over CAN stays below the DSP03 limit. That count is summed over all
                // modules, and a null PairedChannels counts as 0. With a limit of 4, three pairs
                // allow editing and four do not.
                return !(!notifyUser && (module.VbbId == RecordId.Inet || module.VbbId.IsExternalModule(module.UnitType, 11) || module.VbbId.IsExternalModule(module.UnitType, 35))) || api.Modules.Sum(m => m.PairedChannels?.Sum(pc => pc.IsBeingSentOverCan ? 1 : 0) ?? 0) < api.MaximumNumberOfChannelPairsThatCanBeSentToDsp03;
            }

            return false;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture) => throw new NotImplementedException();
    }
}

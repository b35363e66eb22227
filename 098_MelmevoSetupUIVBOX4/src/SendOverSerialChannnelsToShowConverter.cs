/*
 * Filters one module's channels down to those offered for send-over-serial, from bindings [view
 * model, module, channels]. The result is a deferred query, so each enumeration re-checks the
 * channels' current state.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows.Data;
using Melmevo.Core;
using static Melmevo.FileRoutines.MelmevoDataFile.VbbFile;
using Melmevo.VBox.Setup;
using Melmevo.VBox.Setup.Controls;

namespace Melmevo.SetupUI.VBOX4
{
    //Convert ViewModel to list of channels available to sent via serial
    internal class SendOverSerialChannnelsToShowConverter : IMultiValueConverter
    {
        /// <summary>
        /// Checks run in order: unusable and always-sent channels are excluded; a channel already
        /// being sent stays listed regardless of later checks; any module with this id marked not
        /// found hides the rest; the GPS module shows all channels not hidden from the UI, other
        /// modules only logged and correctly configured ones.
        /// </summary>
        internal bool IsSendOverSerialEnabled(IList<IVBoxApiModule> modules, RecordId id, VBoxApiChannelBase channel)
        {
            if (!channel.IsUsable)
            {
                return false;
            }
            if (VBoxApiChannelBase.AlwaysSendOverSerial(id, channel.Index))
            {
                return false;
            }
            if (channel.IsBeingSentOverSerial)
            {
                return true;
            }
            foreach (var module in modules.Where(m => m.VbbId == id))
            {
                if (module.NotFound)
                {
                    return false;
                }
            }
            return id == RecordId.GpsModule ? !VBoxApiChannelBase.HideFromUi(id, channel.Index) : channel.IsBeingLogged && channel.IsConfiguredOk;
        }

        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            IVBoxApi api = values[0] as ViewModel;
            var module = values[1] as IVBoxApiModule;
            var channels = values[2] as IEnumerable<VBoxApiChannelBase>;

            // values[0] must be a ViewModel, not just any IVBoxApi; if any input has the wrong
            // type the result is null.
            return api != null && module != null && channels != null ? channels.Where(c => IsSendOverSerialEnabled(api.Modules, module.VbbId, c)) : null;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}

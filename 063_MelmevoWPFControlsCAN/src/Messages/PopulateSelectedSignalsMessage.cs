/*
 * Sends the selected-signal view models as a property stored under Key.
 */
using System.Collections.Generic;
using Melmevo.WPF.Controls.CAN.Controls.SignalSelection;

namespace Melmevo.WPF.Controls.CAN.Messages
{
    public class PopulateSelectedSignalsMessage : MessagePropertiesBase
    {
        /// <summary>
        /// Reading the list back needs
        /// GetProperty&lt;IEnumerable&lt;SelectedSignalViewModel&gt;&gt; with this same key; the
        /// field is not readonly, so reassigning it changes the key for later stores and lookups.
        /// </summary>
        public static string Key = "SelectedSignals";

        private PopulateSelectedSignalsMessage(IEnumerable<SelectedSignalViewModel> selectedSignals)
        {
            SetProperty(Key, selectedSignals);
        }

        public static PopulateSelectedSignalsMessage
            Create(IEnumerable<SelectedSignalViewModel> selectedSignals)
            => new(selectedSignals);
    }
}
